using Xamarin.Forms;

namespace DalviTec.Controls
{
    /// <summary>
    /// A date picker whose date text is centred.
    /// </summary>
    public class CenteredDatePicker : DatePicker
    {
    }
}
