/*
 * Lists the current unit's pending shift trades, grouped by the calendar day each shift starts.
 * Opening the page shows a loading indicator, loads the unit list if no unit is selected, then
 * calls getShiftTradeList. That method fetches the trades, adjusts their posted and requested
 * times, builds one group per start date and binds the groups to the list. A RelativeLayout lays
 * the main content, the loading indicator and a "no trades" label over one another, and tapping a
 * trade pushes an approval page for it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    /// <summary>
    /// One list group: an observable collection of trades sharing a start date. TradeDate is the
    /// key shown by the group header template.
    /// </summary>
    public class ShiftTradeListViewModel : ObservableCollection<ShiftTradeModel>
    {
        public DateTime TradeDate { get; private set; }
        public ShiftTradeListViewModel(DateTime tradeDate)
        {
            TradeDate = tradeDate;
        }
    }

    public class ShiftTradePage : ContentPage
    {
        /// <summary>
        /// Keeps the last successful service result, so it is replaced on every successful load.
        /// </summary>
        List<ShiftTradeModel> listShift = null;
        /// <summary>
        /// Bound as the list's ItemsSource after each successful load and replaced with a new
        /// collection each time.
        /// </summary>
        private ObservableCollection<ShiftTradeListViewModel> groupedShiftTrade = null;
        private ShiftTradeListView shiftListView;
        private RelativeLayout layoutRelativeContent = null;
        private StackLayout layoutMain;
        /// <summary>
        /// Hidden until a successful load returns zero trades.
        /// </summary>
        private Label lblNoShiftTrade = new Label { TextColor = Color.Black, Text = "No Pending Shift Trades", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), IsVisible = false };
        private CustomActivityIndicator loadingIndicator = new CustomActivityIndicator { IsVisible = false, IsRunning = true, Color = CustomColor.blue_400.ToFormsColor() };

        public ShiftTradePage()
        {
            Title = "Shift Trades";
            groupedShiftTrade = new ObservableCollection<ShiftTradeListViewModel>();
            layoutRelativeContent = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            layoutMain = new StackLayout
            {
                Padding = App.PagePadding,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10
            };
            shiftListView = new ShiftTradeListView
            {
                SelectedItem = null,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsGroupingEnabled = true,
                GroupHeaderTemplate = new DataTemplate(() =>
                {
                    BoxView line = new BoxView
                    {
                        Color = CustomColor.bluegray_100.ToFormsColor(),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 1
                    };
                    ContentView cvDate = new ContentView { HorizontalOptions = LayoutOptions.StartAndExpand, Padding = new Thickness(0, 10, 0, 0) };
                    Label lblDate = new Label { TextColor = CustomColor.blue_800.ToFormsColor(), FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center };
                    lblDate.SetBinding(Label.TextProperty, new Binding(nameof(ShiftTradeListViewModel.TradeDate), stringFormat: "{0:ddd, MMM dd, yyyy}"));
                    cvDate.Content = lblDate;

                    StackLayout mainLayout = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = CustomColor.gray_200.ToFormsColor(),
                        Spacing = 0,
                        Children = {
                            line,
                            new StackLayout {
                                Padding = new Thickness(12,0,16,5),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Orientation = StackOrientation.Horizontal, Children = { cvDate }
                            }
                        }
                    };
                    return new ViewCell { View = mainLayout };
                })
            };
            shiftListView.ItemTapped += ShiftListView_ItemTapped;
            layoutMain.Children.Add(new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new StackLayout
                    {
                        Children =
                        {
                            new ContentView
                            {
                                Padding = new Thickness(0,5,0,10),
                                Content = new Label { Text = "Pending Shift Trades:",
                                    FontSize =  18,
                                    FontAttributes = FontAttributes.Bold,
                                    TextColor = CustomColor.lime_500.ToFormsColor(),
                                    VerticalTextAlignment = TextAlignment.Center,
                                    VerticalOptions = LayoutOptions.Center }
                            }

                        }
                    },
                    shiftListView
                }
            });
            // First child, sized to the whole RelativeLayout; the indicator and the label below
            // are added later, so they draw on top of it.
            layoutRelativeContent.Children.Add(layoutMain,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));
            Func<RelativeLayout, double> getAIWidth = parent => loadingIndicator.Measure(parent.Width, parent.Height).Request.Width;
            // Centres the indicator horizontally on the device width and puts its centre at one
            // third of the device height, using its measured width for both offsets. For example,
            // a 400×900 device with a 40-wide indicator gives x = 200 − 20 = 180 and y = 300 − 20
            // = 280.
            layoutRelativeContent.Children.Add(loadingIndicator,
                Constraint.RelativeToParent((parent) => { return App.DeviceWidth / 2 - getAIWidth(parent) / 2; }),
                Constraint.RelativeToParent((parent) => { return App.DeviceHeight / 3 - getAIWidth(parent) / 2; }),
                null, null);

            Func<RelativeLayout, double> getLabelWidth = parent => lblNoShiftTrade.Measure(parent.Width, parent.Height).Request.Width;
            Func<RelativeLayout, double> getLabelHeight = parent => lblNoShiftTrade.Measure(parent.Width, parent.Height).Request.Height;
            // Centres the empty-list label over the main content's first child: its X is that
            // child's width over two minus the label's width over two, and its Y uses the child's
            // Y and height the same way.
            layoutRelativeContent.Children.Add(lblNoShiftTrade,
                Constraint.RelativeToView(layoutMain, (parent, view) => { return view.X + layoutMain.Children[0].Width / 2 - getLabelWidth(parent) / 2; }),
                Constraint.RelativeToView(layoutMain, (parent, view) => { return view.Y + layoutMain.Children[0].Y + layoutMain.Children[0].Height / 2 - getLabelHeight(parent) / 2; }),
                null, null);

            Content = layoutRelativeContent;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // The indicator stays visible until every await below has finished, including the unit
            // and menu updates.
            loadingIndicator.IsVisible = IsBusy = true;
            if (App.CurrentUnit == null)
            {
                // When no unit is selected, the unit list is refreshed once. If the unit is still
                // null afterwards, the title stays unchanged and no trades are loaded.
                await App.UpdateUnitList();
            }
            if (App.CurrentUnit != null)
            {
                Title = "Shift Trades - " + App.CurrentUnit.MemberName;
                await getShiftTradeList();
            }

            if (App.AllowChat) await App.UpdateMenuIcon();
            loadingIndicator.IsVisible = IsBusy = false;
        }

        /// <summary>
        /// Items in the grouped source are ShiftTradeModel instances, so the cast yields the tapped
        /// trade; headers are not items and do not raise this event.
        /// </summary>
        private void ShiftListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ShiftTradeModel shiftTrade = e.Item as ShiftTradeModel;
            Navigation.PushAsync(new ApproveShiftTradePage(shiftTrade));
        }

        /// <summary>
        /// Needs a non-null App.CurrentUnit, because its MemberID is read both for the request and
        /// in the error report. When the result is not OK, only IsBusy is cleared, and the list and
        /// the empty label keep their previous state.
        /// </summary>
        private async Task getShiftTradeList()
        {
            try
            {
                var result = await ServiceController.GetPendingShiftTrade<List<ShiftTradeModel>>(this, App.CurrentUnit.MemberID);
                if (result.IsOK)
                {
                    // Empties the collection that may still be bound from an earlier load before a
                    // fresh one is built and bound at the end.
                    groupedShiftTrade.Clear();
                    groupedShiftTrade = new ObservableCollection<ShiftTradeListViewModel>();
                    listShift = result.Result;
                    if (listShift.Count > 0)
                    {
                        List<DateTime> listDate = new List<DateTime>();

                        foreach (var s in listShift)
                        {
                            var localZone = TimeZoneInfo.FindSystemTimeZoneById(TimeZoneInfo.Local.Id);

                            // The zone found by the local zone's id is the local zone. Each date is
                            // taken to UTC by the zone's offset on that date itself (half-hour zones
                            // included), then converted from UTC to local time with the same offset.
                            s.DatePosted = TimeZone.CurrentTimeZone.ToLocalTime(s.DatePosted - localZone.GetUtcOffset(s.DatePosted));

                            s.DateRequested = TimeZone.CurrentTimeZone.ToLocalTime(s.DateRequested - localZone.GetUtcOffset(s.DateRequested));

                            // Collects each distinct calendar day on which a shift starts; its
                            // time of day is dropped by .Date, so several shifts on one day yield
                            // one entry.
                            if (!listDate.Contains(s.StartTime.Date))
                            {
                                listDate.Add(s.StartTime.Date);
                            }
                        }

                        // Groups are ordered by day and, within a group, trades are ordered by
                        // start time and then by request time. For example, shifts at 09:00 on day
                        // B, 14:00 on day A and 07:00 on day B give group A [14:00] followed by
                        // group B [07:00, 09:00].
                        IOrderedEnumerable<DateTime> listDateSorted = listDate.OrderBy(s => s.Date);
                        foreach (DateTime date in listDateSorted)
                        {
                            ShiftTradeListViewModel trade = new ShiftTradeListViewModel(date);
                            var tradeList = listShift.Where(s => s.StartTime.Date == date)
                                .ToList()
                                .OrderBy(s => s.StartTime)
                                .ThenBy(s => s.DateRequested)
                                .ToList();
                            foreach (var s in tradeList)
                            {
                                trade.Add(s);
                            }
                            groupedShiftTrade.Add(trade);
                        }
                        lblNoShiftTrade.IsVisible = false;
                    }
                    else
                    {
                        lblNoShiftTrade.IsVisible = true;
                    }
                    // Assigned in both branches, so an empty result binds an empty collection and
                    // shows the label in its place.
                    shiftListView.ItemsSource = groupedShiftTrade;
                }
                else { IsBusy = false; }
            }
            catch (Exception ex)
            {
                // Any exception from the request or the grouping is reported with the user, unit
                // and device details, then swallowed, leaving the page as it was.
                Dictionary<string, string> errors = new Dictionary<string, string>
                {
                    { "Location", "getShiftTradeList in ShiftTrade page" },
                    { "Username", Settings.Username },
                    { "UnitID", App.CurrentUnit.MemberID.ToString() },
                    { "DeviceID", App.DeviceID },
                    { "Device model", App.DeviceModel }
                };
                Crashes.TrackError(ex, errors);
            }
        }

        private double measureAI(RelativeLayout parent)
        {
            return loadingIndicator.Measure(parent.Width, parent.Height).Request.Height;
        }
    }
}
