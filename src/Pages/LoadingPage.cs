/*
 * Provides a placeholder page titled "Loading" whose only content is a running, visible activity
 * indicator centred horizontally and vertically, with no data loading or navigation of its own.
 */
using DalviTec.Controls;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    public class LoadingPage : ContentPage
    {
        public LoadingPage()
        {
            Title = "Loading";

            Content = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new CustomActivityIndicator()
                    {
                        IsRunning = true,
                        IsVisible = true
                    }
                }
            };
        }
    }
}
