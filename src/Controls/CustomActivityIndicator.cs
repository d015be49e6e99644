using Xamarin.Forms;

namespace DalviTec.Controls
{
    /// <summary>
    /// The app's loading spinner.
    /// </summary>
    public class CustomActivityIndicator : ActivityIndicator
    {
    }
}
