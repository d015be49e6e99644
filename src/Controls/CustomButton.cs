using Xamarin.Forms;

namespace DalviTec.Controls
{
    /// <summary>
    /// The app's button.
    /// </summary>
    public class CustomButton : Button
    {
    }
}
