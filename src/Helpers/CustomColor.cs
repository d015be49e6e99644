using System;
using Xamarin.Forms;

namespace DalviTec.Helpers
{
    /// <summary>
    /// Class for quick definition of hex colors as used in Android
    /// or other applications giving you a hex value for Red, Green and Blue.
    /// 
    /// Example F1: CustomColor blueNewSite = 0x06BAC6;
    /// Example F2: CustomColor blueNewSite = CustomColor.FromHex(0x06BAC6);
    /// 
    /// Convert it then to Xamarin.Forms or Android color:
    /// Example: Android.Graphics.Color red = (CustomColor) 0xFFAFAF; // android
    /// </summary>
    public struct CustomColor
    {
        public double R;
        public double G;
        public double B;

        /// <summary>
        /// Reads the low 24 bits as 0xRRGGBB and scales each channel to 0..1, ignoring any higher
        /// bits. Example: 0x06BAC6 gives R 6/255, G 186/255, B 198/255.
        /// </summary>
        public static CustomColor FromHex(Int32 hex)
        {
            Func<Int32, Int32> pickColor = (Int32 offset) =>
            {
                return (hex >> offset) & 0xff;
            };

            return new CustomColor { R = pickColor(16) / 255.0, G = pickColor(8) / 255.0, B = pickColor(0) / 255.0 };
        }

        /// <summary>
        /// Lets int literals such as 0x29B6F6 be assigned directly, as the palette below does.
        /// </summary>
        public static implicit operator CustomColor(Int32 hex)
        {
            return FromHex(hex);
        }

        public static readonly CustomColor blue_400 = 0x29B6F6;
        public static readonly CustomColor blue_800 = 0x0277BD;
        public static readonly CustomColor bluegray_100 = 0xCFD8DC;
        public static readonly CustomColor lime_300 = 0xDCE775;
        public static readonly CustomColor lime_500 = 0xCDDC39;
        public static readonly CustomColor lime_600 = 0xC0CA33;
        public static readonly CustomColor red_300 = 0xE57373;
        public static readonly CustomColor green_500 = 0x8BC34A;
        public static readonly CustomColor gray_100 = 0xF9F9F9;
        public static readonly CustomColor gray_200 = 0xEEEEEE;
        public static readonly CustomColor gray_300 = 0xE0E0E0;
        public static readonly CustomColor gray_400 = 0x6B6B6B;
        public static readonly CustomColor gray_500 = 0x555555;

        /// <summary>
        /// Expects channels in 0..1; the int cast truncates rather than rounds.
        /// </summary>
        public Android.Graphics.Color ToAndroidColor()
        {
            return Android.Graphics.Color.Rgb(
                (int)(255 * R),
                (int)(255 * G),
                (int)(255 * B)
            );
        }

        public Xamarin.Forms.Color ToFormsColor()
        {
            return Xamarin.Forms.Color.FromRgb(
                (int)(255 * R),
                (int)(255 * G),
                (int)(255 * B)
            );
        }

        /// <summary>
        /// Only the Android color has an implicit conversion; Forms colors need ToFormsColor.
        /// </summary>
        public static implicit operator Android.Graphics.Color(CustomColor color)
        {
            return color.ToAndroidColor();
        }
    }
}
