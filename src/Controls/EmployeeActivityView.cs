/*
 * Shows a titled list of employee shift-trade activity, filtered through a hidden picker. The
 * constructor binds the title, list, empty-state text and button visibility to the binding
 * context. OnBindingContextChanged then keeps the full list in mainList. A visible button opens
 * the picker, and each picker change rebuilds the list's source from mainList. Every filter
 * therefore starts from the full data rather than from the last filtered result.
 */
using Plugin.CurrentActivity;
using Plugin.Settings;
using DalviTec.Helpers;
using DalviTec.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace DalviTec.Controls
{
    public class EmployeeActivityView : ContentView
    {
        //components
        CustomPicker pickerTrade;
        Button btnPicker;
        EmployeeActivityListView lvActivity;

        //Main data source
        List<EmployeeActivityModel> mainList;
        public EmployeeActivityView()
        {
            #region [component instance]
            Label lblTitle = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
            };
            lblTitle.SetBinding(Label.TextProperty, "Title");

            // Sized 1x1 so it is effectively invisible; the button below stands in for it and
            // shows its current choice.
            pickerTrade = new CustomPicker
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 1,
                WidthRequest = 1,
            };
            pickerTrade.Items.Add("All shift trades");
            pickerTrade.Items.Add("Employee gave up shift");
            pickerTrade.Items.Add("Employee picked up shift");
            // The index is set before the handler is attached, so this initial choice does not run
            // the filter.
            pickerTrade.SelectedIndex = 0;
            pickerTrade.SelectedIndexChanged += PickerTrade_SelectedIndexChanged;

            btnPicker = new Button
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                Text = pickerTrade.Items[pickerTrade.SelectedIndex],
            };
            btnPicker.Clicked += BtnPicker_Clicked;
            // Binding IsVisible to HasPicker lets the binding context hide the filter button.
            btnPicker.SetBinding(IsVisibleProperty, "HasPicker");

            lvActivity = new EmployeeActivityListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                SelectedItem = null,
                HasUnevenRows = true,
                SeparatorVisibility = Device.RuntimePlatform == "iOS" ? SeparatorVisibility.None : SeparatorVisibility.Default
            };
            lvActivity.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "List");

            Label lblNoItem = new Label
            {
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };
            lblNoItem.SetBinding(Label.TextProperty, "NoItem");
            #endregion

            StackLayout layoutMain = new StackLayout
            {
                Children =
                {
                    lblTitle,
                    pickerTrade,
                    btnPicker,
                    lvActivity,
                },
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            RelativeLayout mainLayout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            mainLayout.Children.Add(layoutMain,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => parent.Width),
                Constraint.RelativeToParent((parent) => parent.Height));

            Func<RelativeLayout, double> getLabelWidth = (parent) => { return lblNoItem.Measure(parent.Width, parent.Height).Request.Width; };
            Func<RelativeLayout, double> getLabelHeight = (parent) => { return lblNoItem.Measure(parent.Width, parent.Height).Request.Height; };
            // Centers the empty-state label over the list (Children[3]). For example, with the
            // list at X 0, width 300, and a label width of 100, X = 0 + 150 - 50 = 100. With the
            // list at Y 80, height 400, and a label height of 20, Y = 0 + 80 + 200 - 10 = 270. The
            // label is added after layoutMain, so it draws on top of it.
            mainLayout.Children.Add(lblNoItem,
                Constraint.RelativeToView(layoutMain, (parent, view) => view.X + (layoutMain.Children[3].Width / 2) - (getLabelWidth(parent) / 2)),
                Constraint.RelativeToView(layoutMain, (parent, view) => view.Y + layoutMain.Children[3].Y + (layoutMain.Children[3].Height / 2) - (getLabelHeight(parent) / 2))
                );

            this.Content = mainLayout;
        }

        private void BtnPicker_Clicked(object sender, EventArgs e)
        {
            // Focusing the picker opens its selection UI.
            pickerTrade.Focus();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Read after the base call, so the ItemsSource binding already reflects the new
            // context; a source that is not a List<EmployeeActivityModel> leaves mainList null.
            mainList = lvActivity.ItemsSource as List<EmployeeActivityModel>;
        }

        private void PickerTrade_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnPicker.Text = pickerTrade.Items[pickerTrade.SelectedIndex];
            // Index 1 keeps rows whose EmployeeName equals MainEmployeeName, and index 2 keeps
            // rows whose RequestingEmployeeName does; any other index keeps rows matching either.
            if (pickerTrade.SelectedIndex == 1) // 1 Employee gave up shift 2 Employee picked up shift
            {
                var newList = mainList.FindAll(i => i.EmployeeName == i.MainEmployeeName);

                lvActivity.ItemsSource = null;
                lvActivity.ItemsSource = newList;
            }
            else if (pickerTrade.SelectedIndex == 2)
            {
                // Where returns a lazy sequence, so the comparison runs each time the list
                // enumerates it.
                var newList = mainList.Where(i => i.RequestingEmployeeName == i.MainEmployeeName);

                lvActivity.ItemsSource = null;
                lvActivity.ItemsSource = newList;
            }
            else
            {
                var newList = mainList.Where(i => i.RequestingEmployeeName == i.MainEmployeeName || i.EmployeeName == i.MainEmployeeName);

                lvActivity.ItemsSource = null;
                lvActivity.ItemsSource = newList;
            }
        }
    }
}
