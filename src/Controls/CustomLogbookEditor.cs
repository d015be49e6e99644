using Xamarin.Forms;

namespace DalviTec.Controls
{
    /// <summary>
    /// The editor of a log book entry.
    /// </summary>
    public class CustomLogbookEditor : Editor
    {
    }
}
