// The Xamarin.Forms Android platform without drawing: Device.PlatformServices (main thread, timers, named sizes,
// OpenUri), Device.Info, the system styles, the modal navigation of the activity, DisplayAlert/DisplayActionSheet as
// open dialogs, the back key, and Appearing/Disappearing of the pages as they become or stop being visible.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Headless
{
    public static class Display
    {
        static readonly object subscriber = new object();
        static readonly ModalNavigation modals = new ModalNavigation();
        static List<Page> visible = new List<Page>();
        static bool subscribed;
        static bool syncing;

        /// <summary>The Application the activity loaded (LoadApplication), or null.</summary>
        public static Application App { get; private set; }

        /// <summary>Modal pages pushed over the main page; the last is in front.</summary>
        public static IReadOnlyList<Page> ModalStack => modals.Modals;

        /// <summary>The pages that are on screen now, outermost first (popups not included).</summary>
        public static IReadOnlyList<Page> VisiblePages => visible;

        /// <summary>The page in front (top modal, else the main page), or null; popups not included.</summary>
        public static Page Root => modals.Modals.Count > 0 ? modals.Modals[modals.Modals.Count - 1] : App?.MainPage;

        /// <summary>Width and height of the window in dp, less the status bar.</summary>
        public static Size Size => new Size(Math.Round(Phone.Metrics.WidthPixels / Phone.Metrics.Density), Math.Round(Phone.Metrics.HeightPixels / Phone.Metrics.Density) - 24);

        internal static void InitForms()
        {
            Device.PlatformServices = new PlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            // The idiom is Phone whatever the display size, whereas Forms on Android picks Tablet
            // when the smallest screen width is 600 dp or more.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            if (!subscribed)
            {
                subscribed = true;
                MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, OnAlert);
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, OnActionSheet);
            }
        }

        internal static void Load(Application application)
        {
            App = application;
            modals.Modals.Clear();
            application.NavigationProxy.Inner = modals;
        }

        /// <summary>Forgets the loaded application (the process ended or the device was reset); no page events are sent.</summary>
        internal static void Reset()
        {
            App = null;
            modals.Modals.Clear();
            visible = new List<Page>();
            Views.Focused = null;
            if (Application.Current != null)
            {
                Application.ClearCurrent();
            }
        }

        // ---------------- what is visible ----------------

        static void AddVisible(Page page, List<Page> into)
        {
            if (page == null) return;
            into.Add(page);
            switch (page)
            {
                case NavigationPage navigation:
                    AddVisible(navigation.CurrentPage, into);
                    break;
                case FlyoutPage flyout:
                    if (flyout.IsPresented) AddVisible(flyout.Flyout, into);
                    AddVisible(flyout.Detail, into);
                    break;
            }
        }

        /// <summary>
        /// Brings Appearing/Disappearing up to date with what is on screen, as the renderers do on a phone: called by the
        /// main loop after each piece of work. Pages leaving the screen get SendDisappearing (innermost first), pages
        /// coming on screen get IsPlatformEnabled, a layout at the window size and SendAppearing (outermost first).
        /// </summary>
        internal static void Sync()
        {
            if (syncing) return;
            syncing = true;
            try
            {
                for (int round = 0; round < 10; round++)
                {
                    var now = new List<Page>();
                    if (App != null && Phone.IsStarted)
                    {
                        AddVisible(Root, now);
                    }
                    var gone = visible.Where(p => !now.Contains(p)).Reverse().ToList();
                    var come = now.Where(p => !visible.Contains(p)).ToList();
                    if (gone.Count == 0 && come.Count == 0) break;
                    visible = now;
                    foreach (var page in gone)
                    {
                        page.SendDisappearing();
                    }
                    if (come.Count > 0)
                    {
                        Relayout();
                    }
                    foreach (var page in come)
                    {
                        page.IsPlatformEnabled = true;
                        page.SendAppearing();
                    }
                }
                Views.Render();
            }
            finally
            {
                syncing = false;
            }
        }

        /// <summary>Lays out the page in front at the window size (after a rotation, or when a page comes on screen).</summary>
        internal static void Relayout()
        {
            var root = Root;
            if (root == null) return;
            var size = Size;
            Views.Attach(root, false);
            foreach (var flyout in visible.OfType<FlyoutPage>())
            {
                var controller = (IFlyoutPageController)flyout;
                controller.FlyoutBounds = new Rectangle(0, 0, Math.Min(size.Width - 56, 320), size.Height);
                controller.DetailBounds = new Rectangle(0, 0, size.Width, size.Height);
            }
            root.Layout(new Rectangle(0, 0, size.Width, size.Height));
            foreach (var popup in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack)
            {
                Views.Attach(popup, false);
                popup.Layout(new Rectangle(0, 0, size.Width, size.Height));
            }
        }

        // ---------------- back ----------------

        /// <summary>The back key inside the Forms pages: the top popup, then a modal page, then the main page (navigation pop, closing the menu).</summary>
        internal static bool SendBackButtonPressed()
        {
            if (Rg.Plugins.Popup.Popup.SendBackPressed())
            {
                return true;
            }
            if (modals.Modals.Count > 0)
            {
                var top = modals.Modals[modals.Modals.Count - 1];
                if (!top.SendBackButtonPressed())
                {
                    modals.PopModalAsync();
                }
                return true;
            }
            return App?.MainPage?.SendBackButtonPressed() == true;
        }

        // ---------------- alerts ----------------

        /// <summary>Only a page that is on screen in this app (or was, and still belongs to it) can show an alert, as on Android.</summary>
        static bool Shown(Page sender)
        {
            if (!sender.IsPlatformEnabled) return false;
            Element element = sender;
            while (element.Parent != null) element = element.Parent;
            return element == App || modals.Modals.Contains(element);
        }

        static void OnAlert(Page sender, AlertArguments arguments)
        {
            if (!Shown(sender))
            {
                Phone.Log("alert from a page not on screen is not shown: " + arguments.Title);
                return;
            }
            var buttons = new List<string>();
            if (arguments.Cancel != null) buttons.Add(arguments.Cancel);
            if (arguments.Accept != null) buttons.Add(arguments.Accept);
            Phone.ShowDialog(new Dialog
            {
                Title = arguments.Title,
                Message = arguments.Message,
                Buttons = buttons,
                Cancelable = true,
                OnAnswer = answer => arguments.SetResult(answer != null && answer == arguments.Accept),
            });
        }

        static void OnActionSheet(Page sender, ActionSheetArguments arguments)
        {
            if (!Shown(sender))
            {
                Phone.Log("action sheet from a page not on screen is not shown: " + arguments.Title);
                return;
            }
            var buttons = new List<string>();
            if (arguments.Destruction != null) buttons.Add(arguments.Destruction);
            if (arguments.Cancel != null) buttons.Add(arguments.Cancel);
            Phone.ShowDialog(new Dialog
            {
                Title = arguments.Title,
                Items = (arguments.Buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToList(),
                Buttons = buttons,
                Cancelable = true,
                OnAnswer = answer => arguments.SetResult(answer),
            });
        }

        // ---------------- modal navigation of the activity ----------------

        sealed class ModalNavigation : INavigation
        {
            internal readonly List<Page> Modals = new List<Page>();

            public IReadOnlyList<Page> ModalStack => Modals.ToList();

            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);

            public Task PushModalAsync(Page page, bool animated)
            {
                if (Modals.Contains(page))
                {
                    throw new InvalidOperationException("The page is already on the modal stack.");
                }
                page.Parent = page.Parent ?? App;
                Modals.Add(page);
                // The animated argument is ignored and the task completes at once, unlike the
                // Android platform, which animates the push when asked. The page gets Appearing
                // only when Sync next runs.
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            public Task<Page> PopModalAsync(bool animated)
            {
                if (Modals.Count == 0)
                {
                    throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
                }
                var page = Modals[Modals.Count - 1];
                Modals.RemoveAt(Modals.Count - 1);
                return Task.FromResult(page);
            }

            public Task PushAsync(Page page) => PushAsync(page, true);

            public Task PushAsync(Page page, bool animated) => throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

            public Task<Page> PopAsync() => PopAsync(true);

            public Task<Page> PopAsync(bool animated) => throw new InvalidOperationException("PopAsync is not supported globally on Android, please use a NavigationPage.");

            public Task PopToRootAsync() => PopToRootAsync(true);

            public Task PopToRootAsync(bool animated) => throw new InvalidOperationException("PopToRootAsync is not supported globally on Android, please use a NavigationPage.");

            public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException("InsertPageBefore is not supported globally on Android, please use a NavigationPage.");

            public void RemovePage(Page page) => throw new InvalidOperationException("RemovePage is not supported globally on Android, please use a NavigationPage.");
        }

        // ---------------- platform services ----------------

        sealed class PlatformServices : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();

            public bool IsInvokeRequired => !Phone.IsMainThread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// Always Light here, whereas the Android platform reports Dark when the device is in
            /// night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Phone.Post(action);

            public Ticker CreateTicker() => new HeadlessTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
                return string.Concat(bytes.Select(b => b.ToString("x2")));
            }

            /// <summary>The sizes of Android's text appearances, in sp (= dp here).</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return useOldSizes ? 17 : 18;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Title: return 24;
                    default: return typeof(Button).IsAssignableFrom(targetElementType) ? 14 : 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage();

            /// <summary>Device.OpenUri: an ACTION_VIEW intent for the URI (Phone.Opened).</summary>
            public void OpenUriAction(Uri uri)
            {
                var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(uri.OriginalString));
                intent.AddFlags(Android.Content.ActivityFlags.ClearTop | Android.Content.ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
            }

            /// <summary>Calls back on the main thread after each interval while the callback returns true.</summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Phone.Post(() =>
                {
                    if (!callback())
                    {
                        timer.Dispose();
                    }
                    else
                    {
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    }
                }), null, interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication()
            {
                Phone.CurrentActivity?.Finish();
            }

            /// <summary>A rough text size: the text's characters at about half the font size wide, one line high.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                string text = null;
                double fontSize = 14;
                switch (view)
                {
                    case Label label: text = label.Text ?? label.FormattedText?.ToString(); fontSize = label.FontSize; break;
                    case Button button: text = button.Text; fontSize = button.FontSize; break;
                    case Entry entry: text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text; fontSize = entry.FontSize; break;
                    case Editor editor: text = editor.Text; fontSize = editor.FontSize; break;
                }
                if (fontSize <= 0) fontSize = 14;
                var width = (text?.Length ?? 4) * fontSize * 0.55 + (view is Button ? 32 : 0);
                var lines = 1.0;
                if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
                {
                    lines = Math.Ceiling(width / widthConstraint);
                    width = widthConstraint;
                }
                var height = lines * fontSize * 1.4 + (view is Button || view is Entry || view is Picker || view is DatePicker ? 20 : 0);
                if (view is Switch || view is CheckBox) { width = 48; height = 40; }
                return new SizeRequest(new Size(width, height));
            }
        }

        sealed class HeadlessTicker : Ticker
        {
            Timer timer;

            /// <summary>Animations are off on this device: they jump to their end.</summary>
            public override bool SystemEnabled => false;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => Phone.Post(() => SendSignals(16)), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        sealed class HeadlessDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(Phone.Metrics.WidthPixels, Phone.Metrics.HeightPixels);

            public override Size ScaledScreenSize => new Size(Phone.Metrics.WidthPixels / Phone.Metrics.Density, Phone.Metrics.HeightPixels / Phone.Metrics.Density);

            public override double ScalingFactor => Phone.Metrics.Density;
        }

        sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                Style Text(double size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
                return new ResourceDictionary
                {
                    [Device.Styles.TitleStyleKey] = Text(24),
                    [Device.Styles.SubtitleStyleKey] = Text(16),
                    [Device.Styles.BodyStyleKey] = Text(14),
                    [Device.Styles.CaptionStyleKey] = Text(12),
                    [Device.Styles.ListItemTextStyleKey] = Text(16),
                    [Device.Styles.ListItemDetailTextStyleKey] = Text(14),
                };
            }
        }

        /// <summary>The app's private files (Application.Properties), in the device folder.</summary>
        sealed class IsolatedStorage : IIsolatedStorageFile
        {
            static string Full(string path) => Path.Combine(Phone.Folder, "files", path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }
    }
}
