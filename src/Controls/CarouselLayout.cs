/*
 * Keeps one view per item in a cache keyed by the item itself and sets Content to the cached view
 * of SelectedItem. Setting ItemsSource empties the cache and redraws; setting SelectedItem only
 * redraws. Selecting an item again shows the same view object built the first time, with whatever
 * state it has kept.
 */
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DalviTec.Controls
{
    /// <summary>
    /// Shows one item of ItemsSource at a time, the SelectedItem, through ItemTemplate. Each item's
    /// view is built once and kept while the items stay the same.
    /// </summary>
    public class CarouselLayout : ContentView
    {
        public enum IndicatorStyleEnum
        {
            None,
            Tabs
        }

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselLayout), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CarouselLayout)bindable).OnItemsSourceChanged());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CarouselLayout), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((CarouselLayout)bindable).ShowSelectedItem());

        /// <summary>
        /// Keyed by the item's own equality, so two items that compare equal share one view; it is
        /// emptied only when ItemsSource changes.
        /// </summary>
        Dictionary<object, View> itemViews = new Dictionary<object, View>();

        public IndicatorStyleEnum IndicatorStyle { get; set; }

        /// <summary>
        /// A plain property with no change handler: setting it redraws nothing, and it is first
        /// used at the next change of SelectedItem or ItemsSource.
        /// </summary>
        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        void OnItemsSourceChanged()
        {
            itemViews.Clear();
            ShowSelectedItem();
        }

        void ShowSelectedItem()
        {
            var item = SelectedItem;
            // With no selected item or no template, the carousel shows nothing.
            if (item == null || ItemTemplate == null)
            {
                Content = null;
                return;
            }
            View view;
            if (!itemViews.TryGetValue(item, out view))
            {
                // The template's root must be a View or the cast throws; the item becomes its
                // binding context once, when the view is built.
                view = (View)ItemTemplate.CreateContent();
                view.BindingContext = item;
                itemViews[item] = view;
            }
            Content = view;
        }
    }
}
