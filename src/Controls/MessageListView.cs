/*
 * Shows grouped messages, each row with the sender's first and last name, the subject, the sent
 * time and a recipient count with an icon. Every item is drawn by the item template, and every
 * group gets a heading from the group header template. With grouping turned on, ItemsSource must
 * hold groups whose items carry FirstName, LastName, MessageSubject, SentTime and
 * NumberOfEmployees, and each group must carry a Key. Rows are split 7 to 3 between the message
 * text and the time and recipient block, and headers are a thin line above a gray band holding the
 * key in bold blue.
 */
using CheckBox = Xamarin.Forms.CheckBox;
using Color = Xamarin.Forms.Color;
using Grid = Xamarin.Forms.Grid;
using Image = Xamarin.Forms.Image;
using Label = Xamarin.Forms.Label;
using ListView = Xamarin.Forms.ListView;
using StackLayout = Xamarin.Forms.StackLayout;
using DalviTec.Helpers;
using Xamarin.Forms;

namespace DalviTec.Controls
{
    public class MessageListView : ListView
    {
        public MessageListView()
        {
            // Builds a fresh set of labels, an image and layouts for each cell, bound to that
            // cell's message item.
            ItemTemplate = new Xamarin.Forms.DataTemplate(() =>
            {
                // The first and last name labels sit side by side in one horizontal row, in gray
                // italic text, and cut off at the end when space runs short.
                var messagefirstname = new Label
                {
                    TextColor = Color.Gray,
                    FontAttributes = Xamarin.Forms.FontAttributes.Italic,
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };

                messagefirstname.SetBinding(Label.TextProperty, "FirstName");

                var messagelastname = new Label
                {
                    TextColor = Color.Gray,
                    FontAttributes = Xamarin.Forms.FontAttributes.Italic,
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                messagelastname.SetBinding(Label.TextProperty, "LastName");
                // The subject wraps by word rather than truncating, so a long subject makes the
                // row taller instead of being cut off.
                var messagesubject = new Label
                {
                    TextColor =  Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                messagesubject.SetBinding(Label.TextProperty, "MessageSubject");
                var sendtime = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                };

                sendtime.SetBinding(Label.TextProperty, "SentTime");

                // The count text comes from NumberOfEmployees and sits next to the employees.png
                // icon, which is loaded by file name and scaled to fit without distortion.
                var numberrecipients = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                };

                numberrecipients.SetBinding(Label.TextProperty, "NumberOfEmployees");

                var recipientsicon = new Image
                {
                    Source = ImageSource.FromFile("employees.png"),
                    Aspect = Aspect.AspectFit
                };
                // The left block stacks the name row above the subject.
                var leftStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                messagefirstname,
                                messagelastname,
                            }
                        },
                        messagesubject
                    }
                };
                // Pushed to the end and bottom of its cell, so the recipient count and icon sit in
                // the lower right of the row.
                var rightStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    Children =
                    {
                        numberrecipients,
                        recipientsicon
                    }
                };
                // The 7 and 3 star columns split the width left after padding. For example, a
                // 315-wide row minus 15 of side padding leaves 300, giving 210 for the message
                // text and 90 for the time and recipients.
                var singleLayout = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }
                    },
                    Children =
                    {
                        { leftStackLayout, 0, 0 },
                        {
                            new Grid
                            {
                                // The inner grid has two equal rows, with the sent time in the top
                                // row and the recipient count and icon in the bottom row.
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                RowDefinitions =
                                {
                                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                                },
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                                },
                                Children =
                                {
                                    { sendtime, 0, 0 },
                                    { rightStackLayout, 0, 1 }
                                }
                            },
                            1, 0
                        }
                    }
                };

                // Padding is left 10, top 5, right 5 and bottom 5, so the text keeps a wider gap
                // from the left edge.
                singleLayout.Padding = new Thickness(10, 5, 5, 5);

                return new ViewCell
                {
                    View = singleLayout
                };
            });

            //Enable grouping:
            IsGroupingEnabled = true;

            //Customize the grouping header by creating a group header template:
            GroupHeaderTemplate = new Xamarin.Forms.DataTemplate(() =>
            {
                var boxView = new Xamarin.Forms.BoxView
                {
                    HeightRequest = 1,
                    Color = CustomColor.gray_300.ToFormsColor(),
                };
                var cellHeaderLabel = new Xamarin.Forms.Label
                {
                    TextColor = CustomColor.blue_400.ToFormsColor(),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };

                // Group headings show each group's Key, so the grouped source decides the heading
                // text.
                cellHeaderLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding("Key"));

                // The padding gives the label 10 units from the left and 8 above and below, with
                // no right padding.
                var contentView = new Xamarin.Forms.ContentView
                {
                    BackgroundColor = CustomColor.gray_300.ToFormsColor(),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Content = cellHeaderLabel,
                    Padding = new Thickness(10, 8, 0, 8)
                };
                // Spacing 0 keeps the line and the gray band touching with no gap between them.
                var stackLayout = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Children =
                    {
                        boxView,
                        contentView,
                    }
                };
                return new ViewCell
                {
                    View = stackLayout
                };
            });
        }
    }
}
