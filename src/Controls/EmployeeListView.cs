/*
 * Builds every row and every group header in code. Each row stacks the name over the job on the
 * left and puts the phone image on the right. Rows bind to EmployeeFullName, JobName and
 * IconSource of their item. Headers bind to Key, which a Grouping gives each group. Grouping is
 * switched on in the constructor, so each entry of ItemsSource is read as a group of rows.
 */
using Xamarin.Forms;
using DalviTec.Helpers;

namespace DalviTec.Controls
{
    /// <summary>
    /// Employees grouped under a letter heading; each row shows the full name, the job and the
    /// phone icon.
    /// </summary>
    public class EmployeeListView : ListView
    {
        public EmployeeListView()
        {
            ItemTemplate = new DataTemplate(() =>
            {
                // Tail truncation keeps a long name on one line, ending in an ellipsis, instead of
                // wrapping.
                var lblName = new Label
                {
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblName.SetBinding(Label.TextProperty, "EmployeeFullName");

                var lblJob = new Label
                {
                    TextColor = Color.Gray,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                lblJob.SetBinding(Label.TextProperty, "JobName");

                // The model names "nophone.png" when the employee has no phone number.
                var imgPhone = new Image
                {
                    HeightRequest = 24,
                    WidthRequest = 24,
                    VerticalOptions = LayoutOptions.Center
                };
                // The fixed 24 by 24 size keeps the icons lined up whatever image the binding
                // supplies.
                imgPhone.SetBinding(Image.SourceProperty, "IconSource");

                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(10, 5),
                        Children =
                        {
                            new StackLayout
                            {
                                // Zero spacing keeps the job right under the name, and
                                // FillAndExpand gives the texts all the width left of the icon.
                                Spacing = 0,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Children = { lblName, lblJob }
                            },
                            imgPhone
                        }
                    }
                };
            });

            // The page binds its groups before it ever sets IsGroupingEnabled.
            IsGroupingEnabled = true;
            GroupHeaderTemplate = new DataTemplate(() =>
            {
                // The left pad of 10 lines the letter up with the rows, which have a left padding
                // of 10; the small bottom pad keeps the letter close to its first row.
                var lblKey = new Label
                {
                    TextColor = CustomColor.lime_500.ToFormsColor(),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    Padding = new Thickness(10, 8, 0, 2)
                };
                lblKey.SetBinding(Label.TextProperty, "Key");
                return new ViewCell { View = lblKey };
            });
        }
    }
}
