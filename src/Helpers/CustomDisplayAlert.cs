/*
 * Shows a native Android alert dialog on whichever activity is current, with optional positive and
 * negative buttons that await caller-supplied async callbacks. Construct it with the texts and
 * callbacks, then call Show.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Plugin.CurrentActivity;
using DalviTec.Helpers;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalviTec.Helpers
{
    using Android.App;

    class CustomDisplayAlert
    {
        public AlertDialog.Builder Builder;
        public String Title;
        public String Message;
        public String PositiveText;
        public String NegativeText;
        public Func<Task> PositiveListener;
        public Func<Task> NegativeListener;
        public Page CallerPage;

        /// <summary>
        /// Only non-blank button texts produce buttons, so the default empty negative text gives a
        /// single-button dialog. A null positiveText or negativeText makes Show throw at Trim.
        /// </summary>
        public CustomDisplayAlert(Page callerPage, String title, String message, String positiveText, Func<Task> positiveListener = null, String negativeText = "", Func<Task> negativeListener = null)
        {
            CallerPage = callerPage;
            Title = title;
            Message = message;
            PositiveText = positiveText;
            NegativeText = negativeText;
            PositiveListener = positiveListener;
            NegativeListener = negativeListener;
        }

        /// <summary>
        /// Builds a fresh dialog from the current field values on each call; being async void, it
        /// cannot be awaited by callers.
        /// </summary>
        public async void Show()
        {
            Builder = new AlertDialog.Builder(CrossCurrentActivity.Current.Activity);
            Builder.SetTitle(Title);
            Builder.SetMessage(Message);


            if (PositiveText.Trim() != "")
            {
                Builder.SetPositiveButton(PositiveText, async (s, ev) => {
                    if (PositiveListener != null)
                    {
                        await PositiveListener();
                    }

                });
            }

            if (NegativeText.Trim() != "")
            {
                Builder.SetNegativeButton(NegativeText, async (s, ev) => {
                    if (NegativeListener != null)
                    {
                        await NegativeListener();
                    }

                });
            }
            // Back presses and outside taps do not close the dialog, so the user must press a
            // button.
            Builder.SetCancelable(false);
            // Skipped when the current activity is finishing, so no dialog is attached to a
            // closing window.
            if (!CrossCurrentActivity.Current.Activity.IsFinishing)
            {
                Builder.Show();
            }
        }


    }
}
