/*
 * Adds two bindable properties to the standard Entry: PlaceholderTextColor, which defaults to
 * Color.Default, and HasBorder. This class only stores them, and nothing in it reads them.
 */
using Xamarin.Forms;

namespace DalviTec.Controls
{
    /// <summary>
    /// An entry with a placeholder colour and an optional border of its own.
    /// </summary>
    public class ExtendedEntry : Entry
    {
        public static readonly BindableProperty PlaceholderTextColorProperty =
            BindableProperty.Create(nameof(PlaceholderTextColor), typeof(Color), typeof(ExtendedEntry), Color.Default);

        /// <summary>
        /// True by default, so an entry keeps its border unless it is set to false.
        /// </summary>
        public static readonly BindableProperty HasBorderProperty =
            BindableProperty.Create(nameof(HasBorder), typeof(bool), typeof(ExtendedEntry), true);

        public Color PlaceholderTextColor
        {
            get { return (Color)GetValue(PlaceholderTextColorProperty); }
            set { SetValue(PlaceholderTextColorProperty, value); }
        }

        public bool HasBorder
        {
            get { return (bool)GetValue(HasBorderProperty); }
            set { SetValue(HasBorderProperty, value); }
        }
    }
}
