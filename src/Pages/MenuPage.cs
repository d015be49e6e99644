using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    /// <summary>
    /// The side menu of RootPage: the unit picker above the list of screens. Announcements is
    /// marked new while the user has a message not yet read.
    /// </summary>
    public class MenuPage : ContentPage
    {
        public ListView ListViewMenu;
        public Picker PickerUnit;
        public List<UnitModel> ListUnits = new List<UnitModel>();
        public List<UserMessageModel> ListUserMessages = new List<UserMessageModel>();
        /// <summary>
        /// Set by App.UpdateMenuIcon: a group chat of the user has unread messages.
        /// </summary>
        public bool HasUnreadChat;

        public MenuPage()
        {
            Title = "MENU";
            BackgroundColor = CustomColor.blue_400.ToFormsColor();

            PickerUnit = new Picker
            {
                Title = "Unit",
                TextColor = Color.White
            };
            // The employees cached for the old unit are dropped when another unit is picked.
            PickerUnit.SelectedIndexChanged += (sender, e) => App.listEmployee = null;
            // A new menu has no units yet: the first page then loads them (App.UpdateUnitList) into
            // this picker, even when a unit is left from an earlier main page.
            App.CurrentUnit = null;

            ListViewMenu = new ListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    var lblTitle = new Label
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        VerticalOptions = LayoutOptions.Center
                    };
                    lblTitle.SetBinding(Label.TextProperty, "Title");
                    lblTitle.SetBinding(Label.TextColorProperty, "TextColor");

                    var lblNew = new Label
                    {
                        Text = "new",
                        TextColor = Color.Yellow,
                        FontAttributes = FontAttributes.Bold,
                        VerticalOptions = LayoutOptions.Center
                    };
                    lblNew.SetBinding(IsVisibleProperty, "IsNew");

                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Padding = new Thickness(10, 5),
                            Children = { lblTitle, lblNew }
                        }
                    };
                })
            };

            // RootPage picks its default screen from the items while it is being built.
            LoadMenuItem();

            Content = new StackLayout
            {
                Padding = new Thickness(10),
                Children = { PickerUnit, ListViewMenu }
            };
        }

        /// <summary>
        /// Fetches the user's announcements. On a failed call the ones already loaded stay.
        /// </summary>
        public async Task LoadUserMessage()
        {
            var result = await ServiceController.GetUserMessage<List<UserMessageModel>>(this);
            if (result.IsOK && result.Result != null)
            {
                ListUserMessages = result.Result;
            }
        }

        /// <summary>
        /// Builds the menu. RootPage opens its pages by these titles, and UserMessagePage takes the
        /// first item for Announcements and the second for the default screen.
        /// </summary>
        public void LoadMenuItem()
        {
            ListViewMenu.ItemsSource = new List<OptionItem>
            {
                new UserMessageOptionItem
                {
                    Title = "Announcements",
                    IsNew = ListUserMessages.Any(m => !App.listMessageRead.Contains(m.UserMessageID))
                },
                new RosterOptionItem { Title = "Roster" },
                new ChatOptionItem { Title = "Chat", IsNew = HasUnreadChat },
                new ReportOptionItem { Title = "Reports" },
                new LogListOptionItem { Title = "LogBook" },
                new EmployeesOptionItem { Title = "Employees" },
                new EmployeeAvailabilityOptionItem { Title = "Employee Availability" },
                new BroadcastOptionItem { Title = "Broadcast Message" },
                new ShiftTradesOptionItem { Title = "Shift Trades" },
                new RequestsOffOptionItem { Title = "Requests Off" },
                new AboutOptionItem { Title = "About" },
                new LogoutOptionItem { Title = "Logout" }
            };
        }
    }
}
