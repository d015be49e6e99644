using Xamarin.Forms;

namespace DalviTec.Controls
{
    /// <summary>
    /// Picks an end time; a type of its own so that AvailablePage can tell it from CustomTimePicker.
    /// </summary>
    public class CustomEndTimePicker : TimePicker
    {
    }
}
