using System;
using Xamarin.Forms;

namespace DalviTec.Controls
{
    /// <summary>
    /// A page whose secondary toolbar items open as a menu styled by the page.
    /// </summary>
    public abstract class CustomToolbarContentPage : ContentPage
    {
        public abstract event EventHandler ToolbarItemAdded;

        public abstract Color CellBackgroundColor { get; }
        public abstract Color CellTextColor { get; }
        public abstract Color MenuBackgroundColor { get; }
        public abstract float RowHeight { get; }
        public abstract Color ShadowColor { get; }
        public abstract float ShadowOpacity { get; }
        public abstract float ShadowRadius { get; }
        public abstract float ShadowOffsetDimension { get; }
        public abstract float TableWidth { get; }
    }
}
