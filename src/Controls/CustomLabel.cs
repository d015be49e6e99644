using Xamarin.Forms;

namespace DalviTec.Controls
{
    /// <summary>
    /// The app's label; AvailablePage tells its views apart by this type's full name.
    /// </summary>
    public class CustomLabel : Label
    {
    }
}
