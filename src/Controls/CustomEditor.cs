using Xamarin.Forms;

namespace DalviTec.Controls
{
    /// <summary>
    /// The app's editor.
    /// </summary>
    public class CustomEditor : Editor
    {
    }
}
