using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    /// <summary>
    /// Review page for one request off. It shows the request, then posts approve or deny. When the
    /// same request has other dates not yet approved, PopupManageRequestOff lets the manager pick
    /// which of them are decided with it; otherwise a confirmation alert comes first.
    /// </summary>
    public class ApproveRequestOffPage : ContentPage
    {
        private ManagerRequestOffModel model;
        /// <summary>
        /// The other pending dates of the same request: the same employee and the same requested
        /// time, taken from the list the caller fetched.
        /// </summary>
        private List<ManagerRequestOffModel> otherDates;
        private IPopupNavigation navPopup;
        private PopupManageRequestOff popupManage;
        private CustomButton btnApprove, btnDeny;

        public ApproveRequestOffPage(ManagerRequestOffModel requestOff, List<ManagerRequestOffModel> listRequestOff)
        {
            btnApprove = new CustomButton
            {
                Text = "Approve",
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            btnDeny = new CustomButton
            {
                Text = "Deny",
                BackgroundColor = CustomColor.red_300.ToFormsColor(),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Title = "Approve Request Off";
            model = requestOff;
            otherDates = listRequestOff.Where(i => i != requestOff && i.EmployeeID == requestOff.EmployeeID && i.RequestedAt == requestOff.RequestedAt && i.Status == "Not yet approved").ToList();

            navPopup = PopupNavigation.Instance;

            var innerLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10,
                Children =
                    {
                        new Label {
                            Text = "Request Off Information",
                            FontSize = 18,
                            TextColor = Color.Black,
                            VerticalTextAlignment = TextAlignment.Center,
                            VerticalOptions = LayoutOptions.Center
                        },
                        new Label { Text = requestOff.EmployeeName, FontAttributes = FontAttributes.Bold },
                        new Label { Text = $"{requestOff.DisplayTime} ({requestOff.JobName})" },
                        new Label { Text = requestOff.RequestedAt },
                        new Label { Text = $"Status: {requestOff.Status}" },
                        new Label { Text = $"Comment: {requestOff.Comment}" }
                    }
            };

            // A reason is shown only when a denial left one.
            if (!string.IsNullOrEmpty(requestOff.RejectReason))
            {
                innerLayout.Children.Add(new Label { Text = $"Reason: {requestOff.RejectReason}" });
            }

            var requestInfoFrame = new Frame
            {
                Content = innerLayout,
                BackgroundColor = Color.White,
                Padding = 10,
                HasShadow = false
            };

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    requestInfoFrame.OutlineColor = Color.Black;
                    break;
                case Device.iOS:
                    requestInfoFrame.OutlineColor = Color.Silver;
                    break;
            }

            btnApprove.Clicked += BtnApprove_Clicked;
            btnDeny.Clicked += BtnDeny_Clicked;

            // As on the shift trade page, the buttons sit outside the ScrollView at the bottom.
            Grid gridBtn = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(50, GridUnitType.Absolute) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            gridBtn.Children.Add(btnApprove, 0, 0);
            gridBtn.Children.Add(btnDeny, 1, 0);

            Content = new StackLayout
            {
                Spacing = 10,
                Padding = App.PagePadding,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new ScrollView
                    {
                        Content = requestInfoFrame
                    },
                    gridBtn
                }
            };
        }

        private void BtnApprove_Clicked(object sender, EventArgs e)
        {
            decide("Approve");
        }

        private void BtnDeny_Clicked(object sender, EventArgs e)
        {
            decide("Deny");
        }

        /// <summary>
        /// With other pending dates the popup asks which of them go with this one (none ticked at
        /// first); its OK posts them, Cancel posts nothing. Without, the "Yes" of a confirmation
        /// posts this date alone.
        /// </summary>
        private async void decide(string action)
        {
            if (otherDates.Count > 0)
            {
                foreach (var item in otherDates)
                {
                    item.IsSelected = false;
                }
                popupManage = new PopupManageRequestOff(otherDates, action);
                popupManage.btnOK.Clicked += async (s, e) =>
                {
                    await navPopup.RemovePageAsync(popupManage);
                    await post(action, otherDates.Where(i => i.IsSelected));
                };
                popupManage.btnCancel.Clicked += async (s, e) => await navPopup.RemovePageAsync(popupManage);
                await navPopup.PushAsync(popupManage);
            }
            else
            {
                CustomDisplayAlert confirm = new CustomDisplayAlert(
                    this,
                    "Notice",
                    $"Are you sure you want to {action.ToLower()} this request off?",
                    "No",
                    null,
                    "Yes",
                    async () =>
                    {
                        await post(action, otherDates);
                    });
                confirm.Show();
            }
        }

        /// <summary>
        /// Posts this date and the chosen others with Approved set for the action. Success needs both
        /// a good call and a true result; its OK returns to the list, which fetches the new status.
        /// </summary>
        private async Task post(string action, IEnumerable<ManagerRequestOffModel> selected)
        {
            var approve = action == "Approve";
            var list = new List<ManagerRequestOffModel> { model };
            list.AddRange(selected);
            foreach (var item in list)
            {
                item.Approved = approve;
            }
            var ret = await ServiceController.PostManageRequestOff<bool>(this, list);

            if (ret.IsOK && ret.Result)
            {
                CustomDisplayAlert alert = new CustomDisplayAlert(
                    this,
                    "Notice",
                    $"This request off has been {(approve ? "approved" : "denied")}!",
                    "OK",
                    async () =>
                    {
                        if (Navigation.NavigationStack.Count > 0)
                        {
                            await Navigation.PopAsync();
                        }
                    },
                    "",
                    null);
                alert.Show();
            }
            else
            {
                var alert = new CustomDisplayAlert(
                this,
                "Oops! Something went wrong",
                $"Can't submit your {(approve ? "approval" : "denial")}. Please try again later",
                "OK",
                null,
                "",
                null);
                alert.Show();
            }
        }
    }
}
