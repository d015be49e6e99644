/*
 * Shows user announcements one at a time, with a title label and a web view above an OK button. On
 * appearing, it takes the message list from the menu page, loading it first when it is absent or
 * empty. It then clears the new flag on the first menu entry and shows the message at
 * currentIndex. Each OK click moves to the next message until the last one, then selects the
 * second menu entry. Each message id shown is added once to App.listMessageRead, which is written
 * to secure storage when the page disappears.
 */
using Newtonsoft.Json;
using DalviTec.Helpers;
using DalviTec.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    public class UserMessagePage : ContentPage
    {
        public UserMessagePage()
        {
            lblTitle = new Label()
            {
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            btnOK = new Button()
            {
                Text = "OK",
                TextColor = Color.White,
                WidthRequest = 100,
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            this.Title = "Announcements";
            listMessages = new List<UserMessageModel>();

            RelativeLayout layoutRelativeContent = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            StackLayout layoutStack = new StackLayout()
            {
                Padding = App.PagePadding,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10
            };

            layoutStack.Children.Add(lblTitle);

            wvMessage = new WebView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            layoutStack.Children.Add(wvMessage);

            Func<RelativeLayout, double> getBtnWidth = parent => btnOK.Measure(parent.Width, parent.Height).Request.Width;
            Func<RelativeLayout, double> getBtnHeight = parent => btnOK.Measure(parent.Width, parent.Height).Request.Height;

            layoutRelativeContent.Children.Add(
                    layoutStack,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width;
                    }),

                    Constraint.RelativeToParent((parent) =>
                    {
                        // The stack takes the height above the button, so the web view never sits
                        // under it.
                        return parent.Height - getBtnHeight(parent) - App.PagePadding.Bottom;
                    })
                );

            layoutRelativeContent.Children.Add(
                    btnOK,
                    Constraint.RelativeToParent((parent) =>
                    {
                        // Right-aligned using App.DeviceWidth: with width 400, a button 100 wide
                        // and right padding 10, x is 290.
                        return App.DeviceWidth - getBtnWidth(parent) - App.PagePadding.Right;
                    }),
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height - getBtnHeight(parent) - App.PagePadding.Bottom;
                    })
                );

            btnOK.Clicked += BtnOK_Clicked;
            Content = layoutRelativeContent;

            
           
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            MasterDetailPage masterDetailPage = Application.Current.MainPage as MasterDetailPage;



            if (masterDetailPage != null)
            {
                MenuPage menuPage = masterDetailPage.Master as MenuPage;
                if (menuPage != null)
                {
                    // Loads through the menu page so that both pages share one list.
                    if(menuPage.ListUserMessages == null || menuPage.ListUserMessages.Count == 0)
                    {
                        await menuPage.LoadUserMessage();
                    }

                    var menuItems = menuPage.ListViewMenu.ItemsSource as List<OptionItem>;

                    if(menuItems != null)
                    {
                        // The first menu entry must exist; First throws on an empty list.
                        menuItems.First().IsNew = false;
                        // Setting ItemsSource to null and back makes the ListView rebuild its
                        // rows, so the cleared flag shows.
                        menuPage.ListViewMenu.ItemsSource = null;
                        menuPage.ListViewMenu.ItemsSource = menuItems;
                    }

                    // listMessages refers to the menu page's list itself, so later changes to that
                    // list are seen here.
                    listMessages = menuPage.ListUserMessages;

                    if (listMessages.Count > 0)
                    {
                        HtmlWebViewSource htmlSource = new HtmlWebViewSource();

                        // currentIndex lives as long as the page, so appearing again shows the
                        // message last reached rather than the first.
                        var currentMessage = listMessages[currentIndex];
                        // MessageURL takes priority over MessageText, and its content is used as
                        // HTML, not loaded as an address. With both empty, the source is set with
                        // no HTML.
                        if (!string.IsNullOrEmpty(currentMessage.MessageURL) )
                        {
                            htmlSource.Html = "<meta name=\"viewport\" content=\"initial-scale=1.0\" />" + currentMessage.MessageURL;
                        }
                        else if(!string.IsNullOrEmpty(currentMessage.MessageText))
                        {
                            htmlSource.Html = "<meta name=\"viewport\" content=\"initial-scale=1.0\" />" + currentMessage.MessageText;
                        }

                        lblTitle.Text = currentMessage.TitleText;
                        wvMessage.Source = htmlSource;

                        // The Contains check keeps each id in the list only once.
                        if (!App.listMessageRead.Contains(currentMessage.UserMessageID))
                        {
                            App.listMessageRead.Add(currentMessage.UserMessageID);
                        }
                    }
                }
            }

            
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // The same JSON list goes to two stores under one key; failures from the second store
            // are swallowed.
            Plugin.SecureStorage.CrossSecureStorage.Current.SetValue(@"listUserMessageID", JsonConvert.SerializeObject(App.listMessageRead));
            try
            {
                await SecureStorage.SetAsync(@"listUserMessageID", JsonConvert.SerializeObject(App.listMessageRead));
            }
            catch (Exception)
            {
            }
        }

        void BtnOK_Clicked(object sender, EventArgs e)
        {
            MasterDetailPage masterDetailPage = Application.Current.MainPage as MasterDetailPage;



            if (masterDetailPage != null)
            {
                MenuPage menuPage = masterDetailPage.Master as MenuPage;
                if (menuPage != null)
                {
                    // Clears the flag the same way as OnAppearing, again on each click.
                    var menuItems = menuPage.ListViewMenu.ItemsSource as List<OptionItem>;

                    if (menuItems != null)
                    {
                        menuItems.First().IsNew = false;
                        menuPage.ListViewMenu.ItemsSource = null;
                        menuPage.ListViewMenu.ItemsSource = menuItems;
                    }
                }
            }

            // With three messages the index goes 0, 1, 2, and the click at 2 selects the second
            // menu entry and leaves the index at 2. With no messages, -1 matches neither branch
            // and nothing happens.
            if (currentIndex == listMessages.Count - 1)
            {
                if (masterDetailPage != null)
                {
                    MenuPage menuPage = masterDetailPage.Master as MenuPage;
                    if (menuPage != null)
                    {
                        var menuItems = menuPage.ListViewMenu.ItemsSource.Cast<OptionItem>();
                        // ElementAt(1) needs at least two menu items.
                        var secondItem = menuItems.ElementAt(1);

                        menuPage.ListViewMenu.SelectedItem = secondItem;

                        return;
                    }
                }
            }
            else if (currentIndex < listMessages.Count - 1)
            {
                currentIndex += 1;

                HtmlWebViewSource htmlSource = new HtmlWebViewSource();

                var currentMessage = listMessages[currentIndex];
                // Unlike OnAppearing, no viewport meta tag is put before the HTML here.
                if (!string.IsNullOrEmpty(currentMessage.MessageURL) )
                {
                    htmlSource.Html = currentMessage.MessageURL;
                }
                else if (!string.IsNullOrEmpty(currentMessage.MessageText))
                {
                    htmlSource.Html = currentMessage.MessageText;
                }

                lblTitle.Text = currentMessage.TitleText;
                wvMessage.Source = htmlSource;

                if (!App.listMessageRead.Contains(currentMessage.UserMessageID))
                {
                    App.listMessageRead.Add(currentMessage.UserMessageID);
                }
            }
        }

        
        /// <summary>
        /// Index into listMessages of the message being shown; only BtnOK_Clicked moves it.
        /// </summary>
        int currentIndex = 0;
        List<UserMessageModel> listMessages;
        WebView wvMessage;
        Label lblTitle;
        Button btnOK;    
    }
}
