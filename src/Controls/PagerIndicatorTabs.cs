/*
 * Rebuilds all the tabs each time ItemsSource is set, with one equal-width star column and one
 * Button for each item. The tabs are recoloured each time SelectedItem changes. tabItems holds the
 * items in the same order as the buttons in Children, so entry i of one matches entry i of the
 * other. A tab gets a title and an image only when its item implements ITabProvider; any other
 * item gets an empty button.
 */
using System.Collections;
using System.Collections.Generic;
using DalviTec.Helpers;
using Xamarin.Forms;

namespace DalviTec.Controls
{
    /// <summary>
    /// One tab per item of ItemsSource, showing its title; tapping a tab makes its item the
    /// SelectedItem. The selected tab is drawn in the app's blue.
    /// </summary>
    public class PagerIndicatorTabs : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(PagerIndicatorTabs), null,
                propertyChanged: (bindable, oldValue, newValue) => ((PagerIndicatorTabs)bindable).CreateTabs());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(PagerIndicatorTabs), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((PagerIndicatorTabs)bindable).MarkSelectedTab());

        List<object> tabItems = new List<object>();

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

        void CreateTabs()
        {
            Children.Clear();
            ColumnDefinitions.Clear();
            tabItems.Clear();
            if (ItemsSource == null)
            {
                return;
            }
            int column = 0;
            foreach (var item in ItemsSource)
            {
                var tabItem = item;
                var tab = new Button
                {
                    Text = (item as ITabProvider)?.Title,
                    ImageSource = (item as ITabProvider)?.ImageSource
                };
                // Each tab captures its own item. A click sets SelectedItem; its change handler
                // recolours the tabs, and the two-way default mode passes the item back to a bound
                // source.
                tab.Clicked += (sender, e) => SelectedItem = tabItem;
                tabItems.Add(item);
                ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                Children.Add(tab, column, 0);
                column++;
            }
            // Called here because a SelectedItem set before the items existed had no tabs to mark.
            MarkSelectedTab();
        }

        void MarkSelectedTab()
        {
            for (int i = 0; i < tabItems.Count; i++)
            {
                var tab = (Button)Children[i];
                // The comparison is by reference, because both sides are object, so the selected
                // item must be the same instance as one of the items; when none matches, no tab is
                // marked.
                bool selected = tabItems[i] == SelectedItem;
                tab.BackgroundColor = selected ? CustomColor.blue_400.ToFormsColor() : Color.Default;
                tab.TextColor = selected ? Color.White : Color.Black;
            }
        }
    }
}
