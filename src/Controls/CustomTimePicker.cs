using Xamarin.Forms;

namespace DalviTec.Controls
{
    /// <summary>
    /// Picks a start time; AvailablePage tells it from CustomEndTimePicker by its type.
    /// </summary>
    public class CustomTimePicker : TimePicker
    {
    }
}
