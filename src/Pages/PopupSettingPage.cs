/*
 * Builds a modal popup in which a manager chooses which scheduling-app actions one employee may
 * use, with each action shown as a row holding a label and a switch. The constructor builds the
 * rows, the "all" button, and the Save and Cancel buttons, and wires the Toggled handlers.
 * OnAppearing then loads the employee's privileges, hides the rows the unit has disabled and sets
 * each switch. Every toggle ends in checkAllSwitches, which keeps the "all" button's caption in
 * step with the switches, and that caption in turn decides what the button does. Create-new-chat
 * is tied to chat: it cannot stay on while chat is off.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using DalviTec.Services;
using DalviTec.Models;
using DalviTec.Helpers;

namespace DalviTec.Pages
{
    /// <summary>
    /// Shown as a popup over the current page; the switches and the Save and Cancel buttons are
    /// public, and this class gives Save and Cancel no Clicked handler.
    /// </summary>
    public class PopupSettingPage : PopupPage
    {
        /// <summary>
        /// Parameterless callback used by PopupSettingPageCancel.
        /// </summary>
        public delegate void PopupSettingPageHandler();
        /// <summary>
        /// Raised only from the OK action of the notice that OnAppearing shows when every
        /// unit-level setting is disabled.
        /// </summary>
        public event PopupSettingPageHandler PopupSettingPageCancel;

        /// <summary>
        /// Employee whose privileges are fetched in OnAppearing; it must be assigned before the
        /// header label reads EmployeeFullName in the constructor.
        /// </summary>
        ManagerEmployeeModel employeeModel;

        /// <summary>
        /// Each row grid holds a label in column 0 and its switch in column 1, and is hidden or
        /// shown by OnAppearing.
        /// </summary>
        Grid gridSettingShiftTrade;
        Grid gridSettingRequestOff;
        Grid gridSettingRequestToWork;
        Grid gridSettingViewSchedules;
        public Grid gridSettingEditAvailability;
        public Grid gridSettingChat;
        Grid gridSettingCreateNewChat;
        Grid gridSettingGroupChat;
        Grid gridSettingOneOnOneChat;

        Button btnSwitchAll;
        public Button btnSave;
        public Button btnCancel;

        public Switch switchRequestOff;
        public Switch switchShiftTrade; 
        public Switch switchRequestToWork;
        public Switch switchViewOtherSchedules;
        public Switch switchEditAvailability;
        public Switch switchChat;
        public Switch switchCreateNewChat;
        public Switch switchGroupChat;
        public Switch switchOneOnOneChat;

        public PopupSettingPage(ManagerEmployeeModel inputModel)
        {
            // One star row and columns sized 2:1, so on a 300-unit-wide row the label gets 200 and
            // the switch 100.
            gridSettingShiftTrade = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            gridSettingShiftTrade.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gridSettingShiftTrade.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            gridSettingShiftTrade.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            gridSettingRequestOff = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            gridSettingRequestOff.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gridSettingRequestOff.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            gridSettingRequestOff.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            gridSettingRequestToWork = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            gridSettingRequestToWork.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gridSettingRequestToWork.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            gridSettingRequestToWork.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            gridSettingViewSchedules = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            gridSettingViewSchedules.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gridSettingViewSchedules.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            gridSettingViewSchedules.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            gridSettingEditAvailability = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            gridSettingEditAvailability.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gridSettingEditAvailability.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            gridSettingEditAvailability.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            gridSettingChat = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            gridSettingChat.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gridSettingChat.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            gridSettingChat.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            gridSettingCreateNewChat = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            gridSettingCreateNewChat.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gridSettingCreateNewChat.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            gridSettingCreateNewChat.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            gridSettingGroupChat = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            gridSettingGroupChat.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gridSettingGroupChat.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            gridSettingGroupChat.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            gridSettingOneOnOneChat = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            gridSettingOneOnOneChat.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gridSettingOneOnOneChat.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            gridSettingOneOnOneChat.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

			// No Text is set here; the caption is written only by checkAllSwitches, and
			// BtnSwitchAll_Clicked decides its action by reading that caption.
			btnSwitchAll = new Button
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = CustomColor.lime_600.ToFormsColor(),
				TextColor = Color.White
			};

            btnSave = new Button { Text = "Save", HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = CustomColor.blue_400.ToFormsColor(), TextColor = Color.White };
            btnCancel = new Button { Text = "Cancel", BackgroundColor = Color.LightGray, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.Black };

            // All switches start off; their real values are set in OnAppearing after the
            // privileges arrive.
            switchRequestOff = new Switch { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            switchShiftTrade = new Switch { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            switchRequestToWork = new Switch { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            switchViewOtherSchedules = new Switch { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            switchEditAvailability = new Switch { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            switchChat = new Switch { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            switchCreateNewChat = new Switch { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            switchGroupChat = new Switch { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            switchOneOnOneChat = new Switch { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };

            // Stored before the layout below is built, because the header label interpolates the
            // employee's full name.
            employeeModel = inputModel;

            // Request off row; each row below follows the same pattern of a centred black label in
            // column 0 and the switch in column 1.
            gridSettingRequestOff.Children.Add(new Label { Text = "Request off", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)) }, 0, 0);
            gridSettingRequestOff.Children.Add(switchRequestOff, 1, 0);

            gridSettingShiftTrade.Children.Add(new Label { Text = "Trade shifts", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)) }, 0, 0);
            gridSettingShiftTrade.Children.Add(switchShiftTrade, 1, 0);

            gridSettingRequestToWork.Children.Add(new Label { Text = "Request to work", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)) }, 0, 0);
            gridSettingRequestToWork.Children.Add(switchRequestToWork, 1, 0);

            gridSettingViewSchedules.Children.Add(new Label { Text = "View others' schedules", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)) }, 0, 0);
            gridSettingViewSchedules.Children.Add(switchViewOtherSchedules, 1, 0);

            gridSettingEditAvailability.Children.Add(new Label { Text = "Request availability changes", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)) }, 0, 0);
            gridSettingEditAvailability.Children.Add(switchEditAvailability, 1, 0);

            // The chat row and the create-new-chat row are shown or hidden together by the same
            // DisableChat flag in OnAppearing.
            gridSettingChat.Children.Add(new Label { Text = "Chat", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)) }, 0, 0);
            gridSettingChat.Children.Add(switchChat, 1, 0);

            gridSettingCreateNewChat.Children.Add(new Label { Text = "Create new chat", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)) }, 0, 0);
            gridSettingCreateNewChat.Children.Add(switchCreateNewChat, 1, 0);

            // Toggled fires whenever IsToggled changes, including changes made from code, so
            // setAllSwitches and OnAppearing also run these handlers. The two chat handlers
            // enforce the chat coupling, while the others only refresh the caption.
            switchChat.Toggled += SwitchChat_Toggled;
            switchCreateNewChat.Toggled += SwitchCreateNewChat_Toggled;
            switchRequestOff.Toggled += SwitchRequestOff_Toggled;
            switchRequestToWork.Toggled += SwitchRequestToWork_Toggled;
            switchShiftTrade.Toggled += SwitchShiftTrade_Toggled;
            switchViewOtherSchedules.Toggled += SwitchViewOtherSchedules_Toggled;
            switchEditAvailability.Toggled += SwitchEditAvailability_Toggled;
            // Holds Save in column 0 and Cancel in column 1, placed below the "all" button.
            Grid btnGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            btnGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            btnGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            btnGrid.Children.Add(btnSave, 0, 0);
            btnGrid.Children.Add(btnCancel, 1, 0);

            btnSwitchAll.Clicked += BtnSwitchAll_Clicked;

            // Card width is a fraction of App.DeviceWidth: 0.7 on Android tablets, 0.9 on Android
            // phones and 0.75 elsewhere, so a 400-unit Android phone gets 360. Padding is 40, 10
            // or 20 in the same order, and spacing is 40 only on Android tablets and 10 everywhere
            // else.
            StackLayout stackLayout = new StackLayout
            {
                Children =
                {
                    // Headers
                    new Label
                    {
                        // The rows follow in this order: request off, request to work, trade
                        // shifts, view schedules, availability, chat, create new chat.
                        Text = "Scheduling App Settings", FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.CenterAndExpand, TextColor = Color.Black
                    },
                    new BoxView {HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = CustomColor.gray_300.ToFormsColor()},
                    new Label
                    {
                        Text = $"{employeeModel.EmployeeFullName} can:", FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.CenterAndExpand, TextColor = Color.Black
                    },
                    gridSettingRequestOff,
                    gridSettingRequestToWork,
                    gridSettingShiftTrade,
                    gridSettingViewSchedules,
                    gridSettingEditAvailability,
                    gridSettingChat,
                    gridSettingCreateNewChat,
                    btnSwitchAll,
                    btnGrid
                },
                WidthRequest = App.DeviceWidth * (Device.OS == TargetPlatform.Android ? (Device.Idiom == TargetIdiom.Tablet ? 0.7 : 0.9) : 0.75),
                Padding = Device.OS == TargetPlatform.Android ? (Device.Idiom == TargetIdiom.Tablet ? 40 : 10) : 20,
                Spacing = Device.OS == TargetPlatform.Android && Device.Idiom == TargetIdiom.Tablet ? 40 : 10,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };


            // Full-page backdrop at half-transparent black, with the white card centred on it.
            Content = new StackLayout
            {
                Children = { stackLayout },
                BackgroundColor = Color.Black.MultiplyAlpha(0.5)
             };
        }

        /// <summary>
        /// Like the other plain switches, this handler only refreshes the "all" caption.
        /// </summary>
        private void SwitchEditAvailability_Toggled(object sender, ToggledEventArgs e)
        {
            checkAllSwitches();
        }

        /// <summary>
        /// Refreshes the "all" caption.
        /// </summary>
        private void SwitchViewOtherSchedules_Toggled(object sender, ToggledEventArgs e)
        {
            checkAllSwitches();
        }

        /// <summary>
        /// Refreshes the "all" caption.
        /// </summary>
        private void SwitchShiftTrade_Toggled(object sender, ToggledEventArgs e)
        {
            checkAllSwitches();
        }

        /// <summary>
        /// Refreshes the "all" caption.
        /// </summary>
        private void SwitchRequestToWork_Toggled(object sender, ToggledEventArgs e)
        {
            checkAllSwitches();
            
        }

        /// <summary>
        /// Refreshes the "all" caption.
        /// </summary>
        private void SwitchRequestOff_Toggled(object sender, ToggledEventArgs e)
        {
            checkAllSwitches();
        }

        /// <summary>
        /// The caption reflects the current switches: "Enable All" means every switch is off, so
        /// the click turns them all on. Any other caption, including an empty one before the first
        /// checkAllSwitches, turns them all off.
        /// </summary>
        private void BtnSwitchAll_Clicked(object sender, EventArgs e)
        {
            // An exact, case-sensitive match on the caption text that checkAllSwitches writes.
            if (btnSwitchAll.Text == "Enable All")
            {
                setAllSwitches(true);
            }
            else
            {
                setAllSwitches(false);
            }
            
        }

        /// <summary>
        /// Reads switchChat directly rather than the event value, because the rule depends on the
        /// other switch.
        /// </summary>
        private void SwitchCreateNewChat_Toggled(object sender, ToggledEventArgs e)
        {
            // When chat is off, the switch is forced back to false and the caption is left as it
            // was. Setting it to false fires this handler once more, and that nested call finds
            // the value already false, so no further event follows.
            if(!switchChat.IsToggled)
            {
                switchCreateNewChat.IsToggled = false;
                return;
            }

            checkAllSwitches();
        }

        /// <summary>
        /// e.Value is the new state of the chat switch.
        /// </summary>
        private void SwitchChat_Toggled(object sender, ToggledEventArgs e)
        {
            // Turning chat off also turns create-new-chat off, which runs
            // SwitchCreateNewChat_Toggled. Turning chat on leaves create-new-chat unchanged.
            if (!e.Value)
            {
                switchCreateNewChat.IsToggled = false;
            }

            checkAllSwitches();
        }

        /// <summary>
        /// Sets the caption to "Enable All" only when all seven visible-row switches are off,
        /// whether or not their rows are hidden; otherwise it sets "Disable All". For example, with
        /// only chat on, the caption reads "Disable All".
        /// </summary>
        void checkAllSwitches()
        {
            if(!switchChat.IsToggled && !switchCreateNewChat.IsToggled && !switchEditAvailability.IsToggled &&
                    !switchRequestOff.IsToggled && !switchRequestToWork.IsToggled && !switchShiftTrade.IsToggled 
                    && !switchViewOtherSchedules.IsToggled)
            {
                btnSwitchAll.Text = "Enable All";
            }
            else
            {
                btnSwitchAll.Text = "Disable All";
            }
        }

        /// <summary>
        /// Assigns the value to hidden rows as well. Each assignment that changes a value fires
        /// that switch's Toggled handler, so the caption is refreshed along the way.
        /// </summary>
        void setAllSwitches(bool flag)
        {
            switchRequestOff.IsToggled = flag;
            switchShiftTrade.IsToggled = flag;
            switchRequestToWork.IsToggled = flag;
            switchViewOtherSchedules.IsToggled = flag;
            switchEditAvailability.IsToggled = flag;
            // Chat must be set before create-new-chat: when enabling, SwitchCreateNewChat_Toggled
            // sees chat already on and keeps the new value. In the reverse order it would push
            // create-new-chat back to off.
            switchChat.IsToggled = flag;
            switchCreateNewChat.IsToggled = flag;
        }

        /// <summary>
        /// Runs every time the popup appears and fetches the privileges asynchronously; the rows
        /// stay visible with all switches off until the call returns.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Queries with the current unit's MemberID and the employee's ID and first and last
            // names.
            var serviceResult = await ServiceController.GetEmployeePrivilege<EmployeePrivilegeModel>(
                this, App.CurrentUnit.MemberID, employeeModel.EmployeeID, employeeModel.FirstName, employeeModel.LastName);

            // When the result is not OK, nothing on the page is changed.
            if (serviceResult.IsOK)
            {
                EmployeePrivilegeModel employeePrivilegeModel = serviceResult.Result;
                // Six unit-level flags are checked here; create-new-chat has no flag of its own
                // and follows DisableChat.
                if(employeePrivilegeModel.DisableRequestOff && employeePrivilegeModel.DisableRequestToWork
                    && employeePrivilegeModel.DisableShiftTrade && employeePrivilegeModel.DisableViewOtherSchedules
                    && employeePrivilegeModel.DisableEditAvailability && employeePrivilegeModel.DisableChat)
                {
                    // Shows a notice with a single OK button, whose action raises
                    // PopupSettingPageCancel if anything is subscribed. No rows or switches are
                    // updated on this path.
                    new CustomDisplayAlert(this, "Notice", "All Scheduling app settings are disabled for the unit", "OK", new Func<Task>(async () =>
                    {
                        PopupSettingPageCancel?.Invoke();
                    }), "", null).Show();
                }
                else
                {
                    // A row is shown only when its unit-level flag does not disable it.
                    gridSettingRequestOff.IsVisible = !employeePrivilegeModel.DisableRequestOff;
                    gridSettingRequestToWork.IsVisible = !employeePrivilegeModel.DisableRequestToWork;
                    gridSettingShiftTrade.IsVisible = !employeePrivilegeModel.DisableShiftTrade;
                    gridSettingViewSchedules.IsVisible = !employeePrivilegeModel.DisableViewOtherSchedules;
                    gridSettingEditAvailability.IsVisible = !employeePrivilegeModel.DisableEditAvailability;
                    gridSettingChat.IsVisible = !employeePrivilegeModel.DisableChat;
                    // The same flag hides both chat rows.
                    gridSettingCreateNewChat.IsVisible = !employeePrivilegeModel.DisableChat;

                    // Each switch takes the employee's own permission; as the handlers fire, the
                    // caption is refreshed.
                    switchRequestOff.IsToggled = employeePrivilegeModel.AllowToRequestOff;
                    switchShiftTrade.IsToggled = employeePrivilegeModel.AllowToTradeShift;
                    switchRequestToWork.IsToggled = employeePrivilegeModel.AllowToRequestToWork;
                    switchViewOtherSchedules.IsToggled = employeePrivilegeModel.AllowToViewOtherSchedules;
                    switchEditAvailability.IsToggled = employeePrivilegeModel.AllowToEditAvailability;
                    // Set before create-new-chat, for the same ordering reason as in
                    // setAllSwitches.
                    switchChat.IsToggled = employeePrivilegeModel.AllowToChat;
                    // Forced off when chat is not allowed. For example, AllowToChat false with
                    // AllowToCreateNewChat true leaves the switch off.
                    switchCreateNewChat.IsToggled = employeePrivilegeModel.AllowToChat ? employeePrivilegeModel.AllowToCreateNewChat : false;

                    // Needed when no switch changed value, such as when every permission is false:
                    // no Toggled event fires then, and the caption would otherwise stay empty.
                    checkAllSwitches();
                }
            }            
        }
    }
}
