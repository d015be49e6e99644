using Xamarin.Forms;

namespace DalviTec.Controls
{
    /// <summary>
    /// The app's scroll view.
    /// </summary>
    public class CustomScrollview : ScrollView
    {
    }
}
