/*
 * Shows terms of service text from an embedded HTML resource in a web view, with an OK button
 * beneath it that leaves the page. The constructor wires up the button and the content, and
 * OnAppearing loads the HTML and adds both views to the relative layout. The button goes back to
 * the login page or pops navigation, depending on the page name given at construction.
 */
using Newtonsoft.Json;
using System;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    public class TermPage : ContentPage
    {
      public TermPage(string inputPage)
        {
            fromPage = inputPage;
            this.Title = "ZENMEREXOnline Terms of Service";
            btnBack.Clicked += BtnBack_Clicked;
            wvTerms = new WebView();
            // Field initializers have already built btnBack and layoutRelativeContent before this
            // body runs, so both exist here.
            Content = layoutRelativeContent;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
           
            using (var webClient = new System.Net.WebClient())
            {
                try
                {
                    var assembly = typeof(TermPage).GetTypeInfo().Assembly;
                    // The resource is looked up in this class's assembly. If no such resource
                    // exists, the stream is null, the StreamReader constructor throws, and only
                    // the message is written to the console.
                    var resourceName = "DalviTec.Droid.Assets.TOS.html";

                    using (var stream = new System.IO.StreamReader(assembly.GetManifestResourceStream(resourceName)))
                    {
                        htmlSource = stream.ReadToEnd();
                    }
                    wvTerms.Source = new HtmlWebViewSource { Html = htmlSource };

                    Func<RelativeLayout, double> getBtnWidth = parent => btnBack.Measure(parent.Width, parent.Height).Request.Width;
                    Func<RelativeLayout, double> getBtnHeight = parent => btnBack.Measure(parent.Width, parent.Height).Request.Height;

                    layoutRelativeContent.Children.Add(
                            wvTerms,
                            Constraint.Constant(0),
                            Constraint.Constant(0),
                            Constraint.RelativeToParent((parent) =>
                            {
                                return parent.Width;
                            }),

                            Constraint.RelativeToParent((parent) =>
                            {
                                // The web view fills the height left above the button, e.g. a
                                // parent of 800, a button of 40 and bottom padding of 10 give 750.
                                return parent.Height - getBtnHeight(parent) - App.PagePadding.Bottom;
                            })
                        );

                    layoutRelativeContent.Children.Add(
                            btnBack,
                             Constraint.RelativeToParent((parent) =>
                             {
                                 // Centred on App.DeviceWidth rather than on the layout's own
                                 // width.
                                 return App.DeviceWidth / 2 - getBtnWidth(parent) / 2;
                             }),
                            Constraint.RelativeToParent((parent) =>
                            {
                                return parent.Height - getBtnHeight(parent) - App.PagePadding.Bottom;
                            })
                        );
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.Message);
                }
            }  
        }

        
        async void BtnBack_Clicked(object sender, EventArgs e)
        {
            // Exact match on the name given to the constructor; any other value pops the stack
            // when it is not empty.
            if (fromPage == "LoginPage")
            {
                App.LoginManager.ShowLoginPage();
            }
            else if (Navigation.NavigationStack.Count > 0)
                await Navigation.PopAsync();
        }

        WebView wvTerms;

        string fromPage = "";
        string htmlSource = "";

        RelativeLayout layoutRelativeContent = new RelativeLayout()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };

        Button btnBack = new Button()
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Text = "OK",
            TextColor = Color.Black
        };
    }
}
