// Stand-in for Rg.Plugins.Popup: a stack of popup pages shown over the current page. The page under a popup
// stays as it is (no Disappearing); the top popup is what the screen shows above the page.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>Hooks the popups into the activity on a phone; headless the screen reads PopupStack.</summary>
        public static void Init(Android.Content.Context context, Android.OS.Bundle bundle)
        {
        }

        /// <summary>The back key: the top popup gets it and is popped unless it handles it; else backPressedHandler runs.</summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            IReadOnlyList<PopupPage> stack = PopupNavigation.Instance.PopupStack;
            if (stack.Count > 0)
            {
                if (!stack[stack.Count - 1].SendBackButtonPressed())
                    PopupNavigation.Instance.PopAsync();
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        /// <summary>False: the back key closes the popup (see Popup.SendBackPressed); true keeps it open.</summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();
    }

    class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => stack.AsReadOnly();

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (stack.Contains(page))
                throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
            stack.Add(page);
            page.Parent = Application.Current;
            page.IsPlatformEnabled = true;
            page.SendAppearing();
        }

        public async Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0)
                throw new IndexOutOfRangeException("No Page in PopupStack");
            await RemovePageAsync(stack[stack.Count - 1], animate);
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!stack.Remove(page))
                throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            page.SendDisappearing();
            page.Parent = null;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>Named by a using of the app only.</summary>
    public static class NavigationExtension
    {
    }
}

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }
        public bool IsAnimated { get; }
    }
}
