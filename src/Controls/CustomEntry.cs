using Xamarin.Forms;

namespace DalviTec.Controls
{
    /// <summary>
    /// The app's entry.
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}
