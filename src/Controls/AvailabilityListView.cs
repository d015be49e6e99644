using Xamarin.Forms;
using DalviTec.Models;

namespace DalviTec.Controls
{
    /// <summary>
    /// One row per availability range: the day, an availability picker, the time and a "+" button
    /// that adds a range to the day. The columns match the header AvailablePage gives the list.
    /// </summary>
    public class AvailabilityListView : ListView
    {
        public delegate void AvailabilityHandler(EmployeeAvailabilityModel model);
        /// <summary>
        /// Raised by a row's "+" button with that row.
        /// </summary>
        public event AvailabilityHandler ItemAdded;
        /// <summary>
        /// Raised after the user picks another availability in a row, once the row holds it.
        /// </summary>
        public event AvailabilityHandler PickerIndexChanged;

        public AvailabilityListView()
        {
            ItemTemplate = new DataTemplate(() =>
            {
                var lblDay = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                lblDay.SetBinding(Label.TextProperty, "DOW");

                // Item order follows EmployeeAvailabilityModel.SelectedIndex.
                var picker = new Picker
                {
                    Title = "Availability",
                    VerticalOptions = LayoutOptions.Center
                };
                picker.Items.Add("Available between...");
                picker.Items.Add("Available all day");
                picker.Items.Add("Unavailable between...");
                picker.Items.Add("Unavailable all day");
                picker.SetBinding(Picker.SelectedIndexProperty, "SelectedIndex", BindingMode.OneWay);
                picker.SetBinding(VisualElement.BackgroundColorProperty, "SelectedColor");
                picker.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");
                picker.SelectedIndexChanged += (sender, e) =>
                {
                    // The binding setting the row's own index is no change by the user.
                    var model = picker.BindingContext as EmployeeAvailabilityModel;
                    if (model != null && picker.SelectedIndex >= 0 && model.SelectedIndex != picker.SelectedIndex)
                    {
                        model.SelectedIndex = picker.SelectedIndex;
                        picker.BackgroundColor = model.SelectedColor;
                        PickerIndexChanged?.Invoke(model);
                    }
                };

                // DisplayTime also decides IsPlusIconDisplayed, so the time is bound before the
                // button.
                var lblTime = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                lblTime.SetBinding(Label.TextProperty, "DisplayTime");

                var btnAdd = new Button
                {
                    Text = "+",
                    VerticalOptions = LayoutOptions.Center
                };
                btnAdd.SetBinding(VisualElement.IsVisibleProperty, "IsPlusIconDisplayed");
                btnAdd.Clicked += (sender, e) => ItemAdded?.Invoke(btnAdd.BindingContext as EmployeeAvailabilityModel);

                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition() { Width = new GridLength(2.5, GridUnitType.Star) },
                        new ColumnDefinition() { Width = new GridLength(4.5, GridUnitType.Star) },
                        new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }
                    }
                };
                grid.Children.Add(lblDay, 0, 0);
                grid.Children.Add(picker, 1, 0);
                grid.Children.Add(lblTime, 2, 0);
                grid.Children.Add(btnAdd, 3, 0);

                return new ViewCell { View = grid };
            });
        }
    }
}
