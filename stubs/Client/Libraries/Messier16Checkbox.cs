// Stand-in for Messier16.Forms.Controls (Checkbox) and its Android renderer. The event uses Xamarin.Forms' own
// CheckedChangedEventArgs, so a file importing both namespaces sees one such type. A touch sets Checked.
using Xamarin.Forms;

namespace Messier16.Forms.Controls
{
    public class Checkbox : View
    {
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(nameof(Checked), typeof(bool), typeof(Checkbox), false, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((Checkbox)bindable).CheckedChanged?.Invoke(bindable, new CheckedChangedEventArgs((bool)newValue)));

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }

        public event System.EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }
}

namespace Messier16.Forms.Android.Controls
{
    public class CheckboxRenderer
    {
        /// <summary>Registers the renderer on a phone; headless there is nothing to register.</summary>
        public static void Init()
        {
        }
    }
}
