using System;
using System.Globalization;
using DalviTec.Helpers;
using Xamarin.Forms;

namespace DalviTec.Pages
{
	/// <summary>
	/// Class to convert the switch value into the correct string for the employee availability list.
	/// </summary>
    public class TextConverter : IValueConverter 
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            // Any value whose text contains "Unavailable" maps to that word. Everything else,
            // including null converted to a string, shows as "Available".
            return SafeConvert.SafeString(value).Contains("Unavailable") ? "Unavailable" : "Available";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            // Meant only for one-way bindings. A two-way binding throws when the view writes back.
            throw new NotSupportedException("Only one way bindings are supported with this converter");
        }
    }
}
