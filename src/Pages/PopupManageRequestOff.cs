/*
 * Builds a popup for approving or rejecting several request-off dates at once. The constructor
 * copies the given models into a MassRequestOffListView and sizes the list from its item count. It
 * then gives the list a two-column header whose second column is titled with the action word.
 * Finally it places the list between an instruction label and an OK/Cancel row, in a white card
 * over a half-transparent black backdrop. Tapping a row only clears the ListView's selection here,
 * and OK and Cancel get no handlers in this class.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;
using System.Collections.Generic;

namespace DalviTec.Pages
{
    public class PopupManageRequestOff : PopupPage
    {
        /// <summary>
        /// Public, like the two buttons below, which get no Clicked handlers in this class; code
        /// holding the page wires their responses.
        /// </summary>
        public MassRequestOffListView lvRequestOff;
        public Button btnOK;
        public Button btnCancel;

        public PopupManageRequestOff(IEnumerable<ManagerRequestOffModel> inputList, string inputAction)
        {
            btnOK = new Button()
            {
                Text = "OK",
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            btnCancel = new Button()
            {
                Text = "Cancel",
                BackgroundColor = Color.LightGray,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The list starts with no selection. Separators are hidden only when
            // Device.RuntimePlatform is "iOS"; every other platform keeps the default.
            lvRequestOff = new MassRequestOffListView
            {
                SelectedItem = null,
                SeparatorVisibility =Device.RuntimePlatform=="iOS"? SeparatorVisibility.None : SeparatorVisibility.Default,
                VerticalOptions = LayoutOptions.Start
            };

            // Clearing SelectedItem on every tap keeps a tapped row from staying highlighted.
            lvRequestOff.ItemTapped += LvRequestOff_ItemTapped;

            // Items are appended in input order. An empty sequence leaves the list empty, and a
            // null inputList throws when enumerated.
            foreach (ManagerRequestOffModel item in inputList)
            {
                lvRequestOff.listRequestOff.Add(item);
            }

            // Height is a fixed 50 units per row, so 4 dates give 200 and an empty list gets 0.
            // The height is set once here, so items added later do not resize the list.
            lvRequestOff.HeightRequest = lvRequestOff.listRequestOff.Count * 50;

            // The header's two equal star columns label the rows: "Date" on the left and the
            // action text, exactly as passed in, on the right.
            lvRequestOff.Header = new Grid
            {
                HorizontalOptions=LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Auto)
                    }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                },
                Children =
                {
                    {new Label{
                        HorizontalOptions=LayoutOptions.StartAndExpand,
                        VerticalOptions=LayoutOptions.CenterAndExpand,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        LineBreakMode=LineBreakMode.TailTruncation,
                        Text="Date"
                    }, 0,0 },
                    {new Label{
                        HorizontalOptions=LayoutOptions.CenterAndExpand,
                        VerticalOptions=LayoutOptions.CenterAndExpand,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        LineBreakMode=LineBreakMode.TailTruncation,
                        Text=inputAction
                    }, 1,0 }
                }
            };

            Content = new StackLayout
            {
                BackgroundColor = Color.Black.MultiplyAlpha(0.5),
                Children =
                {
                    new StackLayout
                    {
                        // Width, padding and spacing follow the pattern shared by the other
                        // popups: 0.7, 0.9 or 0.75 of App.DeviceWidth for iOS tablets, other iOS
                        // devices and everything else.
                        WidthRequest =  App.DeviceWidth* ( (Device.OS==TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet)? 0.7 : (Device.OS==TargetPlatform.iOS? 0.9:0.75) ),
                        Padding = (Device.OS==TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet)? 40 : (Device.OS==TargetPlatform.iOS?10:20),
                        Spacing = (Device.OS==TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet)?40:10,
                        BackgroundColor = Color.White,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Children =
                        {
                            new Label
                            {
                                // The past tense is built by suffix: a lowercased action equal to
                                // "approve" gets "d", and anything else gets "ed". With "Reject"
                                // the text reads "...not yet been rejected. Select the dates to
                                // reject"; with "Approve" it reads "approved" and "approve".
                                // inputAction must be non-null, since ToLower is called on it.
                                Text="This request off includes other dates that have not yet been "+inputAction.ToLower()+(inputAction.ToLower()=="approve"?"d":"ed")+". Select the dates to "+inputAction.ToLower(),
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                TextColor = Color.Black
                            },
                            new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = CustomColor.bluegray_100.ToFormsColor(),
                                HeightRequest=1
                            },
                            lvRequestOff,
                            new Grid
                            {
                                VerticalOptions = LayoutOptions.Start,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                RowDefinitions =
                                {
                                    new RowDefinition
                                    {
                                        Height = new GridLength(1, GridUnitType.Auto)
                                    }
                                },
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition
                                    {
                                        Width = new GridLength(1, GridUnitType.Star)
                                    }
                                },
                                Children =
                                {
                                    {btnOK, 0, 0 },
                                    {btnCancel, 1, 0 }
                                }
                            }
                        }
                    }
                }
            };
        }

        private void LvRequestOff_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }
    }

}
