/*
 * Subclasses Picker without adding members, so it behaves as a Picker.
 */
using Xamarin.Forms;

namespace DalviTec.Controls
{
    public class UnitPicker : Picker
    {
        public UnitPicker() : base() { }
    }
}
