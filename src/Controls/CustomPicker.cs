using Xamarin.Forms;

namespace DalviTec.Controls
{
    /// <summary>
    /// The app's picker.
    /// </summary>
    public class CustomPicker : Picker
    {
    }
}
