/*
 * Shows a list of request-off entries, each as a row with its time text on the left and a
 * selection checkbox on the right. The list reads from an observable collection that the control
 * creates itself, so callers fill or clear that collection rather than setting ItemsSource.
 */
using System.Collections.ObjectModel;
using DalviTec.Models;
using Xamarin.Forms;
using Messier16.Forms.Controls;

namespace DalviTec.Controls
{
    public class MassRequestOffListView : ListView
    {
        /// <summary>
        /// Created in the constructor and used as ItemsSource. Adding or removing items changes the
        /// rows shown, but assigning a new collection to this field would leave the list bound to
        /// the old one.
        /// </summary>
        public ObservableCollection<ManagerRequestOffModel> listRequestOff;

        public MassRequestOffListView()
        {
            listRequestOff = new ObservableCollection<ManagerRequestOffModel>();
            ItemsSource = listRequestOff;
            // The factory runs for each cell the list builds, so every row gets its own label and
            // checkbox bound to that row's item.
            ItemTemplate = new DataTemplate(() =>
            {
                var shiftTime = new Label()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // Binds by property name, so the item type needs a DisplayTime property; a
                // misspelt or missing name leaves the label blank without an error.
                shiftTime.SetBinding(Label.TextProperty, "DisplayTime");

                var isSelectedCheckbox = new Checkbox
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 30,
                    WidthRequest = 30

                };
                // The checkbox state comes from the item's IsSelected property, so callers can
                // find the chosen entries by reading IsSelected on the collection's items.
                isSelectedCheckbox.SetBinding(Checkbox.CheckedProperty, "IsSelected");
                // The two equal star columns split the row in half, for example 150 and 150 on a
                // 300-wide row, with the time on the left and the checkbox on the right.
                return new ViewCell
                {
                    View = new Grid
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                        },
                        Children =
                        {
                            { shiftTime, 0, 0 },
                            { isSelectedCheckbox,1,0}
                        }
                    }
                };
            });



        }
    }
}
