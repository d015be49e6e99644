/*
 * Builds the app's main screen: a side menu and a detail area that shows one page at a time. The
 * constructor connects menu selection and unit picker changes to NavigateTo. It then either
 * rebuilds a page named in Settings.RedirectPage by reflection, using constructor arguments stored
 * as JSON, or selects the menu's second item. NavigateTo keeps the last chosen item in
 * previousItem and uses isRedirected to decide whether a repeated navigation may replace the page
 * on screen. PageForOption maps a menu title to a new page, and navigation errors are sent to App
 * Center Crashes with context values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using DalviTec.Helpers;
using DalviTec.Models;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    public class RootPage : MasterDetailPage
    {
        /// <summary>
        /// Last item navigated to; it is deselected when another item is chosen and rebuilt when
        /// the unit changes.
        /// </summary>
        OptionItem previousItem;

        /// <summary>
        /// True while the detail area shows a page built from the redirect settings rather than
        /// from a menu item.
        /// </summary>
        bool isRedirected = false;


        public RootPage()
        {
            NavigationPage.SetHasBackButton(this, false);
            var optionsPage = new MenuPage
            {
                Icon = (FileImageSource)"menu.png",
                Title = "MENU"
            };


            // OnAppearing runs first so the user message and menu items are reloaded before
            // navigating.
            optionsPage.ListViewMenu.ItemSelected += (sender, e) => {
                OnAppearing();
                var item = e.SelectedItem as OptionItem;
                if (item != null)
                {
                    NavigateTo(item);
                }
            };

            optionsPage.PickerUnit.SelectedIndexChanged += (sender, e) => {
                // Find returns null when no entry of member type "U" has that name, so
                // App.CurrentUnit can become null here.
                var unitName = optionsPage.PickerUnit.Items[optionsPage.PickerUnit.SelectedIndex].ToString();
                App.CurrentUnit = optionsPage.ListUnits.Find(u => u.MemberName == unitName && u.MemberType == "U");
                if (previousItem != null)
                {
                    // Passing the same item again takes NavigateTo's else branch, which rebuilds
                    // that page for the newly chosen unit.
                    NavigateTo(previousItem);
                }
            };

            Master = optionsPage;

            // The second menu item is the default, so the menu must have at least two items.
            var defaultOption = optionsPage.ListViewMenu.ItemsSource.Cast<OptionItem>().ElementAt(1);

            if (!string.IsNullOrEmpty(Settings.RedirectPage))
            {
                isRedirected = true;
                var pageTypeName = Settings.RedirectPage;
                var paramValue = Settings.RedirectParams;
                // The settings are cleared before the page is built, so a stored redirect is used
                // only once even if building it fails.
                Settings.RedirectPage = string.Empty;
                Settings.RedirectParams = string.Empty;

                // Type.GetType resolves a bare type name only within the calling assembly or
                // mscorlib; other types need an assembly-qualified name.
                var pageType = Type.GetType(pageTypeName);
                if (pageType != null)
                {
                    ConstructorInfo[] constructors = pageType.GetConstructors();
                    if (constructors != null && constructors.Length > 0)
                    {
                        List<object> listObject = new List<object>();
                        // Parameters are stored as a JSON object that maps constructor parameter
                        // names to values; the JSON text "null" gives a null dictionary, and then
                        // no arguments are passed.
                        Dictionary<string, object> dictParams = JsonConvert.DeserializeObject<Dictionary<string, object>>(paramValue);

                        if (dictParams != null)
                        {
                            // The constructor is chosen only by parameter count, so
                            // {"id":5,"name":"x"} picks the first public constructor with two
                            // parameters, whatever their types.
                            ConstructorInfo constructor = constructors.FirstOrDefault(ctor => ctor.GetParameters().Length == dictParams.Count);
                            if (constructor != null)
                            {
                                var paras = constructor.GetParameters();
                                if (paras != null && paras.Length > 0)
                                {
                                    foreach (var para in paras)
                                    {
                                        // Dictionary lookups use exact, case-sensitive names, and
                                        // arguments are collected in the constructor's parameter
                                        // order.
                                        if (dictParams.ContainsKey(para.Name))
                                        {
                                            try
                                            {
                                                object p = dictParams[para.Name];
                                                object obj;
                                                //if param is a primitive type, then use Convert, otherwise use Json
                                                if (Convert.GetTypeCode(p) != TypeCode.Object)
                                                {
                                                    // Json.NET reads whole numbers as long, so a value
                                                    // of 5 becomes 5L and is converted here to the
                                                    // parameter's type, for example int.
                                                    obj = Convert.ChangeType(p, para.ParameterType);
                                                }
                                                else
                                                {
                                                    // Nested JSON objects and arrays have
                                                    // TypeCode.Object; their ToString gives JSON text,
                                                    // which is then deserialized into the parameter
                                                    // type.
                                                    obj = JsonConvert.DeserializeObject(p.ToString(), para.ParameterType);
                                                }

                                                listObject.Add(obj);
                                            }
                                            catch (Exception e)
                                            {
                                                // Any conversion failure abandons the redirect and
                                                // shows the default menu item instead.
                                                Console.WriteLine(e.Message);
                                                NavigateTo(defaultOption);
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                NavigateTo(defaultOption);
                                return;
                            }
                        }

                        // The target type must derive from ContentPage for this cast to succeed.
                        ContentPage page = (ContentPage)Activator.CreateInstance(pageType, listObject.ToArray());

                        Detail = new NavigationPage(page)
                        {
                            BarTextColor = Color.White
                        };
                        // Returning here skips the fallback navigation below.
                        return;
                    }
                }
                // A type that is not found or has no public constructor opens the default item.
                NavigateTo(defaultOption);
            }
            else
            {
                // Setting SelectedItem raises ItemSelected, so the handler above performs the
                // first navigation.
                optionsPage.ListViewMenu.SelectedItem = defaultOption;
            }
        }

        /// <summary>
        /// Async void: the menu items are rebuilt only after the user message has loaded, and
        /// callers do not wait for either.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (Master is MenuPage menuPage)
            {
                await menuPage.LoadUserMessage();
                menuPage.LoadMenuItem();
            }
        }

        /// <summary>
        /// Shows the page for an item. A newly chosen item always replaces the detail page. A
        /// repeated or null item rebuilds the previous item's page unless a redirected page is
        /// showing, and the flag is cleared in both cases.
        /// </summary>
        void NavigateTo(OptionItem option)
        {
            try
            {
                if (previousItem != null && previousItem != option)
                {
                    // The old item is cleared when another item is chosen; the same item passed
                    // again stays selected.
                    previousItem.Selected = false;
                }
                if (option != null && previousItem != option)
                {
                    option.Selected = true;
                    previousItem = option;
                    // A new screen replaces any redirected page, so the next unit change rebuilds it.
                    isRedirected = false;
                    Detail = new NavigationPage(PageForOption(option))
                    {
                        BarTextColor = Color.White
                    };
                }
                else
                {
                    // After a redirect, previousItem may still be null, and skipping the rebuild
                    // also keeps PageForOption from receiving it.
                    if (!isRedirected)
                    {
                        Detail = new NavigationPage(PageForOption(previousItem))
                        {
                            BarTextColor = Color.White
                        };
                    }
                    isRedirected = false;
                }

                // Closes the menu flyout after navigation.
                IsPresented = false;
            }
            catch (Exception ex)
            {
                // Context sent with the error; the null-conditional reads record null for values
                // that are missing.
                var prop = new Dictionary<string, string>
                {
                    {"Location","NavigateTo in Root page"},
                    {"Username", Settings.Username },
                    { "UnitID",App.CurrentUnit?.MemberID.ToString() },
                    { "Option title",option?.Title },
                    { "Previous item",previousItem?.Title },
                    { "Is redirected?",isRedirected.ToString() },
                    { "DeviceID",App.DeviceID },
                    { "Device model",App.DeviceModel }
                };
                Crashes.TrackError(ex, prop);
            }
        }

        Page PageForOption(OptionItem option)
        {
            // Titles with no case below return this empty ContentPage, and so does "Logout" after
            // the logout call.
            Page page = new ContentPage();
            switch (option.Title)
            {
                case "Announcements":
                    page = new UserMessagePage();
                    break;
                case "Roster":
                    page = new RosterPage();
                    break;
                case "Chat":
                    page = new ChatPage();
                    break;
                case "Reports":
                    page = new ReportListPage();
                    break;
                case "LogBook":
                    page = new LogListPage();
                    break;
                case "Employees":
                    page = new EmployeesPage();
                    break;
                case "Employee Availability":
                    page = new EmployeeAvailabilityPage();
                    break;
                case "Broadcast Message":
                    page = new BroadcastListPage();
                    break;
                case "Shift Trades":
                    page = new ShiftTradePage();
                    break;
                case "Requests Off":
                    page = new RequestOffPage();
                    break;
                case "About":
                    page = new AboutPage();
                    break;
                case "Logout":
                    App.LoginManager.Logout(false);
                    break;
            }
            return page;
        }
    }
}
