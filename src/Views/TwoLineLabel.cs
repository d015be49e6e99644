using Xamarin.Forms;

namespace DalviTec.Views
{
    /// <summary>
    /// A label that shows at most two lines.
    /// </summary>
    public class TwoLineLabel : Label
    {
        public TwoLineLabel()
        {
            MaxLines = 2;
        }
    }
}
