using Xamarin.Forms;

namespace DalviTec.Pages
{
    /// <summary>
    /// Writes and sends a broadcast message.
    /// </summary>
    public class BroadcastPage : ContentPage
    {
        public BroadcastPage()
        {
            Title = "Broadcast Message";
        }
    }
}
