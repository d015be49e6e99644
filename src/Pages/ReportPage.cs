/*
 * Shows one report: it downloads the report's HTML with progress feedback, shows it in a WebView,
 * and lets the user share it as an HTML file through the Android share sheet. The constructor
 * builds a loading view and an Email toolbar item. OnAppearing starts the download with a new
 * cancellation source and a progress reporter. When the progress handler gets the finished report,
 * it stores the HTML in htmlSource and replaces the page content with the WebView. OnDisappearing
 * cancels the download, and the share handler works from htmlSource.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Java.IO;
using Plugin.CurrentActivity;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Services;
using System;
using System.IO;
using System.Text;
using System.Threading;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    public class ReportPage : ContentPage
    {
        StackLayout layout;
        ProgressBar progressBar;
        Label progressLabel;
        string reportName;
        string reportDate;
        string reportID;
        string htmlSource;
        /// <summary>
        /// Replaced on each appearance; OnDisappearing cancels whichever source was created last,
        /// and does nothing if the page never appeared.
        /// </summary>
        CancellationTokenSource cts;
        ToolbarItem tbiEmail;

        public ReportPage(string reportName, string reportID, string reportDate)
        {
            Title = reportName;
            this.reportID = reportID;
            this.reportName = reportName;
            this.reportDate = reportDate;

            tbiEmail = new ToolbarItem();
            tbiEmail.Icon = "share.png";
            tbiEmail.Text = "Email";
            tbiEmail.Clicked += TbiEmail_Clicked;
            ToolbarItems.Add(tbiEmail);
           
            progressBar = new ProgressBar()
            {
                WidthRequest = 300,
            };
            // Starts empty and is later animated to each reported fraction between 0 and 1.
            progressBar.Progress = 0;
            progressLabel = new Label();
            progressLabel.Text = "Loading...";
            progressLabel.HorizontalOptions = LayoutOptions.Center;
            layout = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
            layout.Children.Add(new CustomActivityIndicator { IsRunning = true, IsEnabled = true });
            layout.Children.Add(progressBar);
            layout.Children.Add(progressLabel);
            Content = layout;
        }

        /// <summary>
        /// The HTML is written to the app's own cache folder as "&lt;name&gt; &lt;date&gt;.html";
        /// the same report on the same day overwrites the earlier file. The receiving app reads it
        /// through a content URI that the share intent grants it. htmlSource is null before the
        /// download finishes, and then nothing is shared.
        /// </summary>
        private void TbiEmail_Clicked(object sender, EventArgs e)
        {
            if (htmlSource == null)
            {
                DisplayAlert("Notice", "Please wait until the report has finished loading.", "OK");
                return;
            }
            // The name is the report title, a space, the date string and ".html", for example "No
            // Clock Out Report " followed by the date; the title's characters go into the name
            // unchanged.
            var filepath = Path.Combine(CrossCurrentActivity.Current.Activity.CacheDir.AbsolutePath, $"{reportName} {reportDate}.html");

            System.IO.File.WriteAllText(filepath, htmlSource);
            Java.IO.File file = new Java.IO.File(filepath);
            // True as the second argument keeps the file readable by this app only; the receiving
            // email app gets it through the granted content URI.
            file.SetReadable(true, true);
            // GetUriForFile succeeds only if a FileProvider is registered under this authority
            // (the package name plus ".fileprovider") and its configured paths cover the cache
            // directory; otherwise it throws.
            var uri = Android.Support.V4.Content.FileProvider.GetUriForFile(CrossCurrentActivity.Current.Activity, CrossCurrentActivity.Current.Activity.PackageName + ".fileprovider", file);

            var intent = new Android.Content.Intent(Android.Content.Intent.ActionSend);
            intent.SetType("text/html");
            // Without this flag the chosen app could not open the content URI.
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            intent.PutExtra(Android.Content.Intent.ExtraSubject, "FenviLia Report");
            intent.PutExtra(Android.Content.Intent.ExtraStream, uri);

            // An empty builder enables no detections, so this replaces the process-wide VM policy
            // with one that checks nothing, for the rest of the process's life.
            StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());
            // The path is stored on the current activity's own intent, where it can still be read
            // after the chooser returns.
            CrossCurrentActivity.Current.Activity.Intent.PutExtra("filepath", filepath);
            // The chooser is started for a result under SHARE_REQUEST_CODE, so that result reaches
            // the current activity's result handling, not this page.
            CrossCurrentActivity.Current.Activity.StartActivityForResult(Intent.CreateChooser(intent, "Share via"), Constant.SHARE_REQUEST_CODE);
        }

        /// <summary>
        /// Starts the download each time the page appears; it is cancelled when the page
        /// disappears. If the service call fails, the page is popped and the user goes back to the
        /// list.
        /// </summary>
        protected override async void OnAppearing()
        {
            // The local copy ties the failure check below to this appearance's source, because the
            // field may already hold a newer one if the page appeared again.
            var cts = this.cts = new CancellationTokenSource();

            // Progress<T> captures the synchronization context when it is created, here the UI
            // thread, so the handler can update controls directly.
            var progress = new Progress<DownloadBytesProgress>();
            progress.ProgressChanged += progress_ProgressChanged;

            // On success nothing more happens here; the progress handler shows the content when it
            // gets the finished report.
            var response = await ServiceController.GetReportHtml<string>(this, reportID, reportDate, progress, cts.Token);

            if (!response.IsOK)
            {
                // Popping is skipped when the failure follows cancellation, because the page has
                // then already left the screen and popping would remove a different page.
                if (Navigation.NavigationStack.Count != 0 && !cts.IsCancellationRequested)
                {
                    await Navigation.PopAsync();
                }
                return;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            cts?.Cancel();
        }

        /// <summary>
        /// Each report awaits its 250 ms animation before IsFinished is checked, so the final
        /// report is handled only after its animation ends.
        /// </summary>
        private async void progress_ProgressChanged(object sender, DownloadBytesProgress args)
        {
            // PercentComplete is a fraction; 0.456 shows as "46 % completed" because N0 rounds to
            // no decimals.
            progressLabel.Text = $"{args.PercentComplete * 100:N0} % completed";
            await progressBar.ProgressTo(args.PercentComplete, 250, Easing.Linear);

            if (args.IsFinished)
            {             
                progressBar.IsVisible = false;
                progressLabel.IsVisible = false;
                htmlSource = System.Text.Encoding.Default.GetString(args.SourceBytes);

                // Content that is empty or only whitespace counts as a failure: the user gets an
                // alert, and the page is popped if the stack is not empty.
                if (htmlSource.Trim() == "")
                {
                    await DisplayAlert("Download Error", "An error occured while processing your request.", "OK");
                    if (Navigation.NavigationStack.Count != 0)
                    {
                        await Navigation.PopAsync();
                    }
                    return;
                }

                // Clearing removes the activity indicator, bar and label before Content is
                // replaced.
                layout.Children.Clear();
                RelativeLayout layoutWebview = new RelativeLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand, 
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                WebView webview = new WebView()
                {
                    Source = new HtmlWebViewSource
                    {
                        Html = htmlSource
                    }
                };
                // Placed at the origin with the parent's width and height, so the WebView fills
                // the whole page.
                layoutWebview.Children.Add(
                    webview,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; }));

                Content = layoutWebview;
            }
        }
    }
}
