using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DalviTec.Pages
{
	public class BroadcastMessageDetailPage : ContentPage
	{
		IPopupNavigation navEmployee;
		int currentIndex = 0;

		BroadcastMessageModel model;

		EmployeeMessageReadListView lvEmployee;
		System.Collections.ObjectModel.ObservableCollection<MessageModel> ocEmployee;
		List<MessageModel> listEmployee;

		StackLayout popupEmployeeList;
        CustomEditor editorMsg;
		Grid gridInfo;
		Button btnOK;
		Label lblEmployee;
		Button btnEmployeeList;
		Button btnFilter;
		CustomButton btnAll, btnRead, btnUnread;
		CustomPicker pickerRead;

		Grid gridBtn;

		public BroadcastMessageDetailPage(BroadcastMessageModel inputModel)
		{
			btnOK = new Button()
			{
				BackgroundColor = CustomColor.blue_400.ToFormsColor(),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Text = "OK",
				TextColor = Color.White
			};
			lblEmployee = new Label()
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				TextColor = CustomColor.blue_400.ToFormsColor()
			};
			btnEmployeeList = new Button()
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.FillAndExpand,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				TextColor = CustomColor.blue_400.ToFormsColor()
			};

			btnFilter = new Button()
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				BackgroundColor = CustomColor.blue_400.ToFormsColor()
			};
			btnAll = new CustomButton()
			{
				Text = "All",
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
			};
			btnRead = new CustomButton()
			{
				Text = "Read",
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
			};
			btnUnread = new CustomButton()
			{
				Text = "Unread",
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
			};

			pickerRead = new CustomPicker()
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				IsVisible = false
			};

			gridBtn = new Grid()
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Start,
				RowDefinitions =
				{
					new RowDefinition{ Height = new GridLength(50, GridUnitType.Absolute)}
				},
				ColumnDefinitions =
				{
					new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
					new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
					new ColumnDefinition{ Width = new GridLength(1.2, GridUnitType.Star)}
				}
			};
            // Title example: "Sent on Mon, March 04, 2019 3:07 PM".
            Title = $"Sent on {inputModel.SentDate.ToString("ddd, MMMM dd, yyyy h:mm tt")}";
            ocEmployee = new System.Collections.ObjectModel.ObservableCollection<MessageModel>();
			listEmployee = new List<MessageModel>();
			navEmployee = PopupNavigation.Instance;
            model = inputModel;
            lblEmployee.Text = $"{model.NumberOfEmployees} employees";

            TapGestureRecognizer lblEmployeeTap = new TapGestureRecognizer();
			lblEmployeeTap.Tapped += TapGesture_Tapped;
			lblEmployee.GestureRecognizers.Add(lblEmployeeTap);

			Frame messageFrame = new Frame
			{
				BackgroundColor = CustomColor.gray_200.ToFormsColor(),
				Padding = 10,
				HasShadow = false,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Content = lblEmployee,
			};

			gridBtn.Children.Add(btnAll, 0, 0);
			gridBtn.Children.Add(btnRead, 1, 0);
			gridBtn.Children.Add(btnUnread, 2, 0);

			btnAll.Clicked += BtnAll_Clicked;
			btnRead.Clicked += BtnRead_Clicked;
			btnUnread.Clicked += BtnUnread_Clicked;

			gridInfo = new Grid()
			{
				RowSpacing = -5,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions =
				{
					new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)},
					new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)},
					new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)}
				},
				ColumnDefinitions =
				{
					new ColumnDefinition{Width = new GridLength(3, GridUnitType.Star)},
					new ColumnDefinition{Width = new GridLength(7, GridUnitType.Star)}
				}
			};

			gridInfo.Children.Add(new Label {
				Text = "From: ",
				LineBreakMode = LineBreakMode.WordWrap,
				TextColor = Color.Black,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				VerticalOptions = LayoutOptions.CenterAndExpand
			}, 0, 0);

			gridInfo.Children.Add(new Label {
				Text = model.FirstName + " " + model.LastName,
				TextColor = Color.Black,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				VerticalOptions = LayoutOptions.CenterAndExpand
			}, 1, 0);

			gridInfo.Children.Add(new Label {
				Text = "To: ",
				LineBreakMode = LineBreakMode.WordWrap,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TextColor = Color.Black,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				VerticalOptions = LayoutOptions.CenterAndExpand
			}, 0, 1);

			gridInfo.Children.Add(messageFrame, 1, 1);

			gridInfo.Children.Add(new Label {
				Text = "Subject: ",
				TextColor = Color.Black,
				LineBreakMode = LineBreakMode.WordWrap,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				VerticalOptions = LayoutOptions.CenterAndExpand
			}, 0, 2);

			gridInfo.Children.Add(new Label {
				Text = model.MessageSubject,
				TextColor = Color.Black,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				VerticalOptions = LayoutOptions.CenterAndExpand
			}, 1, 2);

			lvEmployee = new EmployeeMessageReadListView();
			lvEmployee.SelectedItem = null;
			lvEmployee.ItemTapped += LvEmployee_ItemTapped;
			lvEmployee.ItemsSource = ocEmployee;
			// Row separators are hidden on iOS and left at the default elsewhere.
			lvEmployee.SeparatorVisibility = Device.RuntimePlatform == "iOS" ? SeparatorVisibility.None : SeparatorVisibility.Default;

			btnOK.Clicked += BtnOK_Clicked;

			// The filter button hands focus to the hidden picker so its selection dialog opens.
			btnFilter.Command = new Command(() =>
			{
				pickerRead.Focus();
			});

			pickerRead.SelectedIndexChanged += PickerRead_SelectedIndexChanged;

			// The popup layout is built once and reused, so the list and filter state stay as they
			// were between openings.
			popupEmployeeList = new StackLayout()
			{
				BackgroundColor = Color.Black.MultiplyAlpha(0.5),
				Children =
				{
					new StackLayout()
					{
						// Popup size is a fraction of the device size; e.g. an Android phone 400
						// wide gets 360 (0.9), an Android tablet 1000 wide gets 700 (0.7).
						IsClippedToBounds = true,
						WidthRequest = App.DeviceWidth * ((Device.OS == TargetPlatform.Android) ? ((Device.Idiom == TargetIdiom.Tablet) ? 0.7 : 0.9) : 0.75),
						HeightRequest = App.DeviceHeight*((Device.OS == TargetPlatform.Android) ? ((Device.Idiom == TargetIdiom.Tablet) ? 0.6 : 0.8) : 0.85),
						Padding = (Device.OS == TargetPlatform.Android) ? ((Device.Idiom == TargetIdiom.Tablet) ? 40 : 10) : 20,
						Spacing = ((Device.OS == TargetPlatform.Android) && (Device.Idiom == TargetIdiom.Tablet)) ? 20 : 5,
						BackgroundColor = Color.White,
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						Children =
						{
							new Label()
							{
								Text="Message Sent To",
								FontAttributes=FontAttributes.Bold,
								FontSize=Device.GetNamedSize(NamedSize.Medium,typeof(Label))
							},
							new BoxView
							{
								HorizontalOptions = LayoutOptions.FillAndExpand,
								HeightRequest = 1,
								Color=CustomColor.gray_300.ToFormsColor()
							},
							gridBtn,
							lvEmployee,
							btnOK
						}
					}
				}
			};

			editorMsg = new CustomEditor
			{
				BackgroundColor = CustomColor.gray_200.ToFormsColor(),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				IsEnabled = false,
				Text = model.MessageBody
			};

			StackLayout editorCellFrame = new StackLayout
			{
				Padding = new Thickness(App.PagePadding.Left, 0, App.PagePadding.Right, App.PagePadding.Bottom),
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Children =
				{
					gridInfo,
					editorMsg
				}
			};

			Content = new ScrollView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Content = editorCellFrame
			};
		}

		private async void TapGesture_Tapped(Object sender, EventArgs e)
		{
			// The label is disabled while the push is awaited so repeated taps cannot stack
			// several popups.
			lblEmployee.IsEnabled = false;
			// Each tap builds a new PopupPage around the same shared popupEmployeeList layout.
			PopupPage popPage = new PopupPage
			{
				Content = popupEmployeeList,
				CloseWhenBackgroundIsClicked = true
			};
			if (!navEmployee.PopupStack.Contains(popPage))
			{
				await navEmployee.PushAsync(popPage);
			}
			lblEmployee.IsEnabled = true;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Loads the list each time the page appears. With an empty collection the load runs
			// whatever the current filter is; otherwise it runs only when switching back from Read
			// or Unread.
			BtnAll_Clicked(null, null);
			// The editor fills the screen height left after the info grid, three status-bar
			// heights and the bottom page padding.
			editorMsg.HeightRequest = App.DeviceHeight - gridInfo.Height - 3 * App.StatusBarHeight - App.PagePadding.Bottom;
		}

		private async void BtnUnread_Clicked(object sender, EventArgs e)
		{
			// Tapping the filter that is already selected does nothing, so no extra service call
			// is made.
			if (currentIndex != 2)
			{
				currentIndex = 2;
				SetUI(btnUnread);
				await LoadEmployeeList();
			}
		}

		private async void BtnRead_Clicked(object sender, EventArgs e)
		{
			if (currentIndex != 1)
			{
				currentIndex = 1;
				SetUI(btnRead);
				await LoadEmployeeList();
			}
		}

		private async void BtnAll_Clicked(object sender, EventArgs e)
		{
			// With nothing loaded yet, All reloads even when currentIndex is already 0.
			if (ocEmployee.Count == 0)
			{
				currentIndex = 0;
				SetUI(btnAll);
				await LoadEmployeeList();
			}
			else
			{
				if (currentIndex != 0)
				{
					currentIndex = 0;
					SetUI(btnAll);
					await LoadEmployeeList();
				}
			}
		}

		void SetUI(CustomButton button)
		{
			// Every child of gridBtn is cast to CustomButton, so adding any other view type to
			// that grid throws here.
			foreach (CustomButton btn in gridBtn.Children)
			{
				// Clearing the values returns each button to its default style before the chosen
				// one is highlighted.
				btn.ClearValue(VisualElement.BackgroundColorProperty);
				btn.ClearValue(Button.TextColorProperty);
			}
			button.TextColor = Color.White;
			button.BackgroundColor = CustomColor.blue_400.ToFormsColor();
		}

		/// <summary>
		/// The send time converted back from the device's zone to the server's (America/Chicago), each
		/// at the message's own date, and formatted for the service.
		/// </summary>
		string ServerSentDate()
		{
			return TimeZoneInfo.ConvertTime(model.SentDate, TimeZoneInfo.Local, TimeZoneInfo.FindSystemTimeZoneById("America/Chicago")).ToString("MM-dd-yyyy hh:mm tt");
		}

		async Task LoadEmployeeList()
		{
            ServiceResult<List<MessageModel>> result = await ServiceController.GetEmployeeListMessageRead<List<MessageModel>>(this, (short)App.CurrentUnit.MemberID, model.MessageID, ServerSentDate());

            if ((result.IsOK) && (result.Result != null))
			{
				listEmployee = result.Result;

				int totalAmount = listEmployee.Count;
				// A message counts as read only when New is exactly "N"; unread is whatever
				// remains of the total.
				int readAmount = listEmployee.FindAll(i => i.New == "N").Count;
				int unreadAmount = totalAmount - readAmount;

				btnAll.Text = "All(" + totalAmount.ToString() + ")";
				btnRead.Text = "Read(" + readAmount.ToString() + ")";
				btnUnread.Text = "Unread(" + unreadAmount.ToString() + ")";

				// The counts on the three buttons always cover the full list; only the rows shown
				// are filtered by currentIndex.
				switch (currentIndex)
				{
					case 0:
						break;
					case 1:
						listEmployee = listEmployee.FindAll(i => i.New == "N");
						break;
					case 2:
						listEmployee = listEmployee.FindAll(i => i.New == "Y");
						break;
				}

				// The same collection is cleared and refilled so the list view's ItemsSource
				// binding stays attached.
				ocEmployee.Clear();

				foreach (MessageModel message in listEmployee)
				{
					ocEmployee.Add(message);
				}
			}
		}

		async void PickerRead_SelectedIndexChanged(object sender, EventArgs e)
		{
			currentIndex = pickerRead.SelectedIndex;

			ServiceResult<List<MessageModel>> result = await ServiceController.GetEmployeeListMessageRead<List<MessageModel>>(this, (short)App.CurrentUnit.MemberID, model.MessageID, ServerSentDate());

			if ((result.IsOK) && (result.Result != null))
			{
				listEmployee = result.Result;

				int totalAmount = listEmployee.Count;
				int readAmount = listEmployee.FindAll(i => i.New == "N").Count;
				int unreadAmount = totalAmount - readAmount;

				// The handler is detached while the items are rebuilt and SelectedIndex is set
				// below, so those changes do not re-enter this method and call the service again.
				pickerRead.SelectedIndexChanged -= PickerRead_SelectedIndexChanged;

				pickerRead.Items.Clear();
				pickerRead.Items.Add("All(" + totalAmount.ToString() + ")");
				pickerRead.Items.Add("Read(" + readAmount.ToString() + ")");
				pickerRead.Items.Add("Unread(" + unreadAmount.ToString() + ")");
				// currentIndex must be 0, 1 or 2 here, or indexing the three items throws.
				btnFilter.Text = pickerRead.Items[currentIndex];

				switch (currentIndex)
				{
					case 0:
						break;
					case 1:
						listEmployee = listEmployee.FindAll(i => i.New == "N");
						break;
					case 2:
						listEmployee = listEmployee.FindAll(i => i.New == "Y");
						break;
				}

				ocEmployee.Clear();

				foreach (MessageModel message in listEmployee)
				{
					ocEmployee.Add(message);
				}
				// Restores the selection lost when Items was cleared, before the handler is
				// attached again.
				pickerRead.SelectedIndex = currentIndex;
				pickerRead.SelectedIndexChanged += PickerRead_SelectedIndexChanged;
			}
		}

		private void LvEmployee_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// Clearing the selection on every tap keeps rows from staying highlighted.
			lvEmployee.SelectedItem = null;
		}

		async void BtnOK_Clicked(object sender, EventArgs e)
		{
			// Only pops when a popup is open.
			if (navEmployee.PopupStack.Any())
			{
				await navEmployee.PopAsync();
			}
		}

		async void BtnEmployeeList_Clicked(object sender, EventArgs e)
		{
			btnEmployeeList.IsEnabled = false;
			PopupPage popPage = new PopupPage
			{
				Content = popupEmployeeList,
				CloseWhenBackgroundIsClicked = true
			};
			if (!navEmployee.PopupStack.Contains(popPage))
			{
				await navEmployee.PushAsync(popPage);
			}
			btnEmployeeList.IsEnabled = true;
		}

		void FocusPicker()
		{
			pickerRead.Focus();
		}
	}
}
