/*
 * Builds a menu of report buttons, and each tap pushes a ReportPage for that report with the day
 * before today as its date. The constructor creates the controls, puts the three report buttons in
 * a one-column grid, attaches the click handlers and sets the page content. Each time the page
 * appears, it asks the service for a setting that decides whether the no-clock-out button is
 * shown. When chat is allowed, it also refreshes the menu icon. A separate button tries to launch
 * an external reporting app and shows a notice if the launch reports failure.
 */
using System;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Services;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    public class ReportListPage : ContentPage
    {
        StackLayout layoutReportingApp;
        /// <summary>
        /// The button text also becomes the pushed ReportPage's title and part of its shared file
        /// name, so changing a label changes both.
        /// </summary>
        CustomButton btnCICOReport,btnEOReport,btnNoCOReport;
        Button btnReportingApp;
        public ReportListPage()
        {
            btnCICOReport = new CustomButton()
            {
                Text = "Clock In Clock Out Exceptions Report",
                TextColor = Color.White,
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            btnEOReport = new CustomButton()
            {
                Text = "Employee Overtime Report",
                TextColor = Color.White,
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Hidden until OnAppearing gets a successful setting result of true, so it stays
            // hidden on the first appearance if that call fails.
            btnNoCOReport = new CustomButton()
            {
                Text = "No Clock Out Report",
                TextColor = Color.White,
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
            };


            btnReportingApp = new Button()
            {
                Text = "FenviLia Reporting app",
                TextColor = Color.White,
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };


            Title = "Reports";
            Padding= App.PagePadding;
           var layoutReports = new StackLayout {  HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Spacing = 10  };
            // Three rows of equal star weight, one for each report button in column 0.
            var gridButtons = new Grid()
            {
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnDefinitions ={ new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }},
                RowSpacing= 20,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            gridButtons.Children.Add(btnCICOReport, 0, 0);
            gridButtons.Children.Add(btnEOReport, 0, 1);
            gridButtons.Children.Add(btnNoCOReport, 0, 2);

            layoutReports.Children.Add(gridButtons);


            // Starts hidden and sits below the report grid in the outer stack; EndAndExpand pushes
            // it toward the bottom.
            layoutReportingApp = new StackLayout {  HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.EndAndExpand, IsVisible = false };
            layoutReportingApp.Children.Add(new Label
            {
                Text = "To get more reports, go to FenviLia Reporting app:"
            });
            layoutReportingApp.Children.Add(btnReportingApp);

            // Handlers are attached once, in the constructor, so repeated appearances of the page
            // do not add duplicate subscriptions.
            btnCICOReport.Clicked += BtnCICOReport_Clicked;
            btnEOReport.Clicked += BtnEOReport_Clicked;
            btnNoCOReport.Clicked += BtnNoCOReport_Clicked;
            btnReportingApp.Clicked += BtnReportingApp_Clicked;

            StackLayout stack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Spacing =  30};
            stack.Children.Add(layoutReports);
            stack.Children.Add(layoutReportingApp);
            Content = stack;
        }

        /// <summary>
        /// Runs on every appearance, including a return from a ReportPage, so the no-clock-out
        /// button follows the latest setting the service returns.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            var result = await ServiceController.GetNoCOReportSetting<bool>(this);
            // A failed call leaves the visibility unchanged rather than hiding a button that an
            // earlier call showed.
            if (result.IsOK)
            {
                btnNoCOReport.IsVisible =  result.Result;
            }

            // The menu icon is refreshed only when chat is enabled, and only after the setting
            // call has finished.
            if (App.AllowChat)
            {
                await App.UpdateMenuIcon();
            }
        }

        private async void BtnReportingApp_Clicked(object sender, EventArgs e)
        {
            // Launch returns false when the app with this package name cannot be started, and only
            // then does the one-button notice appear.
            if (!await DependencyService.Get<IOpenAppService>().Launch("com.fenvilia.qsrmobilereporting"))
            {
                CustomDisplayAlert customDisplayAlert = new CustomDisplayAlert(this, "Notice", "Your device doesn't have this FenviLia Reporting app", "OK", null, "", null);
                customDisplayAlert.Show();
            }
        }


        private void BtnNoCOReport_Clicked(object sender, EventArgs e)
        {
            // The date is yesterday as two-digit month, two-digit day and four-digit year, joined
            // by hyphens. AddDays handles month and year boundaries, so on the first of a month it
            // gives the last day of the previous month.
            Navigation.PushAsync(new ReportPage(btnNoCOReport.Text, "40", DateTime.Today.AddDays(-1).ToString("MM-dd-yyyy")));
        }

        private void BtnEOReport_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ReportPage(btnEOReport.Text, "37", DateTime.Today.AddDays(-1).ToString("MM-dd-yyyy")));
        }

        private void BtnCICOReport_Clicked(object sender, EventArgs e)
        {
            // Same pattern as the other report buttons; only the identifier string differs.
            Navigation.PushAsync(new ReportPage(btnCICOReport.Text, "36", DateTime.Today.AddDays(-1).ToString("MM-dd-yyyy")));
        }
    }
}
