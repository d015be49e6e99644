/*
 * Collects static helpers used across the app: a password digest built from SHA-1 and MD5,
 * conversion of a parsed time from America/Chicago into the device zone, reflection helpers that
 * print an object's properties or list which simple-typed properties differ between two objects,
 * and a random pick from a fixed set of named colors. IsSimpleType decides which property types
 * GetChangedProperties compares. MatrixComparer gives EmployeeAvailabilityModel value equality so
 * collections can compare those objects by their availability fields rather than by reference.
 */
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography;

namespace DalviTec.Helpers
{
    using DalviTec.Models;
    using System.Drawing;
    using System.Linq;
    using Xamarin.Forms;

    /// <summary>
    /// Everything in this Utility class is something that we need to do multiple times in the code, and thus, 
    /// being able to re-use it is a good idea.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Produces "~~ENC~~" plus 40 uppercase hex characters: SHA-1 of the password and MD5 of
        /// the upper-cased username are each written as lowercase hex, concatenated username first,
        /// and that 72-character string is hashed again with SHA-1. A null password or username
        /// throws.
        /// </summary>
        public static string HashPassword(string password, string uname)
        {
            // Upper-casing here makes the result independent of how the username was typed, so
            // "bob" and "BOB" give the same digest.
            uname = uname.ToUpper();
            String usernameHashed;
            String passwordHashed;
            String passwordHashCaps;
            System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create();
            System.Security.Cryptography.SHA1 sha1Hash = System.Security.Cryptography.SHA1.Create();

            //
            // First, convert the password to a SHA-1 hash
            //
            byte[] data = System.Text.Encoding.ASCII.GetBytes(password);
            // Encoding.ASCII turns each non-ASCII character into '?', so such passwords hash as if
            // those characters were question marks.
            byte[] hash = sha1Hash.ComputeHash(data);
            System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "x2" writes each byte as two lowercase hex digits; these strings are themselves
                // hashed later, so changing the case or width changes the final digest.
                sBuilder.Append(hash[i].ToString("x2"));
            }
            passwordHashed = sBuilder.ToString();

            // Now, hash the username with MD5
            // Make sure the username is all upper case!
            byte[] dataUsername = System.Text.Encoding.ASCII.GetBytes(uname);
            // MD5 gives 16 bytes, hence 32 hex characters, against 40 for the SHA-1 password
            // string.
            byte[] hashUsername = md5Hash.ComputeHash(dataUsername);
            sBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < hashUsername.Length; i++)
            {
                sBuilder.Append(hashUsername[i].ToString("x2"));
            }
            usernameHashed = sBuilder.ToString();

            //
            // Now, hash the appended hashs with the sha-1 algorithim to get the final password hash
            // http://msdn.microsoft.com/en-us/library/system.security.cryptography.sha1.aspx
            //
            byte[] dataHashCaps = System.Text.Encoding.ASCII.GetBytes(usernameHashed + passwordHashed);
            // Order matters: 32 username characters followed by 40 password characters; swapping
            // them yields a different digest.
            byte[] hashBytes = sha1Hash.ComputeHash(dataHashCaps);
            // The final 20 bytes are written with "X2" as 40 uppercase hex digits.
            sBuilder = new System.Text.StringBuilder(); for (int i = 0; i < hashBytes.Length; i++) { sBuilder.Append(hashBytes[i].ToString("X2")); }
            passwordHashCaps = sBuilder.ToString();
            return "~~ENC~~" + passwordHashCaps.ToUpper();

        }

        /// <summary>This function takes a string in D.T. format, read as a time in the America/Chicago Time Zone, and returns it in the device's Time Zone</summary>
        public static String ConvertTimeZone(String inputTime)
        {
            String returnValue = "";
            DateTime t;
            t = new System.DateTime();
            // TryParse uses the current culture, so whether "03/04/2020" means March or April
            // depends on device settings; on failure the method returns an empty string.
            if (System.DateTime.TryParse(inputTime, out t))
            {
                System.TimeZoneInfo LocalTimeZone = System.TimeZoneInfo.Local;
                // "America/Chicago" is an IANA zone id resolved by the platform's time zone data;
                // if it cannot be found, FindSystemTimeZoneById throws rather than the method
                // returning an empty string.
                System.TimeZoneInfo chicagoTimeZone = System.TimeZoneInfo.FindSystemTimeZoneById("America/Chicago");
                // Example: "1/15/2020 10:00 AM" read as Chicago time (UTC-6 in January) on a
                // device set to UTC becomes "01/15/2020 04:00 PM"; hh with tt gives a 12-hour
                // clock with the culture's AM/PM designator.
                returnValue = System.TimeZoneInfo.ConvertTime(t, chicagoTimeZone, LocalTimeZone).ToString("MM/dd/yyyy hh:mm tt");
            }
            else
            {
                returnValue = "";
            }
            return returnValue;
        }

        /// <summary>This returns all of the propoerties of an object with their values in a single string
        /// for debugging purposes only
        /// </summary>
        public static String GetAllProperties(this Object obj)
        {
            // Produces "Name= value" pairs separated by single spaces, in the order reflection
            // returns the public properties; a null value leaves "Name= " with nothing after it.
            return String.Join(" ", obj.GetType().GetProperties().Select(prop => prop.Name + "= " + prop.GetValue(obj)?.ToString()));

        }

        /// <summary>
        /// Returns the names of public instance properties of T whose simple-typed values differ
        /// between A and B, which must be instances of T or a derived type for GetValue to succeed.
        /// Properties whose types IsSimpleType rejects, such as DateTime or nested objects, are
        /// never reported. Throws ArgumentNullException when either object is null.
        /// </summary>
        public static List<String> GetChangedProperties<T>(Object A, Object B)
        {
            if (A != null && B != null)
            {
                Type type = typeof(T);
                // The final filter means "not the same reference and not Equals": values are boxed
                // into separate objects, so the != test alone would flag nearly everything, and
                // Equals does the real comparison. Example: Age 3 on both gives Equals true and is
                // not listed; A null with B "x" is listed; both null is dropped by the reference
                // test.
                return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                           .Where(pi => pi.PropertyType.IsSimpleType())
                           .Select(pi => new
                           {
                               pi,
                               AValue = type.GetProperty(pi.Name).GetValue(A, null)
                           })
                           .Select(c => new
                           {
                               item = c,
                               BValue = type.GetProperty(c.pi.Name).GetValue(B, null)
                           })
                           .Where(c => c.item.AValue != c.BValue
                                    && (c.item.AValue == null || !c.item.AValue.Equals(c.BValue)))
                           .Select(c => c.item.pi.Name).ToList();
            }
            else
            {
                throw new ArgumentNullException("You need to provide 2 non-null objects");
            }
        }

        /// <summary>
        /// Treats primitives (bool, char and numeric types), enums, string and decimal as simple,
        /// unwrapping Nullable&lt;T&gt; first so int? counts as simple while DateTime, Guid and
        /// classes do not.
        /// </summary>
        public static bool IsSimpleType(this Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // nullable type, check if the nested type is simple.
                return IsSimpleType(type.GetGenericArguments()[0]);
            }
            return type.IsPrimitive
              || type.IsEnum
              || type.Equals(typeof(string))
              || type.Equals(typeof(decimal));
        }

        /// <summary>
        /// random.Next(1, 38) excludes 38, giving 1 to 37 with equal chance, and each value maps to
        /// one named color in the switch; a new Random is created on every call.
        /// </summary>
        public static System.Drawing.Color GetRandomLightColor()
        {
            System.Random random = new System.Random();
            int randomColor = random.Next(1, 38);
            System.Drawing.Color returnColor = System.Drawing.Color.Gray;
            switch (randomColor)
            {
                case 1:
                    returnColor = System.Drawing.Color.Moccasin;
                    break;
                case 2:
                    returnColor = System.Drawing.Color.NavajoWhite;
                    break;
                case 3:
                    returnColor = System.Drawing.Color.PaleGoldenrod;
                    break;
                case 4:
                    returnColor = System.Drawing.Color.PaleGreen;
                    break;
                case 5:
                    returnColor = System.Drawing.Color.PaleTurquoise;
                    break;
                case 6:
                    returnColor = System.Drawing.Color.MediumSpringGreen;
                    break;
                case 7:
                    returnColor = System.Drawing.Color.LightSkyBlue;
                    break;
                case 8:
                    returnColor = System.Drawing.Color.LightSteelBlue;
                    break;
                case 9:
                    returnColor = System.Drawing.Color.LightYellow;
                    break;
                case 10:
                    returnColor = System.Drawing.Color.MediumTurquoise;
                    break;
                case 11:
                    returnColor = System.Drawing.Color.Linen;
                    break;
                case 12:
                    returnColor = System.Drawing.Color.MediumAquamarine;
                    break;
                case 13:
                    returnColor = System.Drawing.Color.PapayaWhip;
                    break;
                case 14:
                    returnColor = System.Drawing.Color.Tan;
                    break;
                case 15:
                    returnColor = System.Drawing.Color.Thistle;
                    break;
                case 16:
                    returnColor = System.Drawing.Color.Wheat;
                    break;
                case 17:
                    returnColor = System.Drawing.Color.Turquoise;
                    break;
                case 18:
                    returnColor = System.Drawing.Color.PeachPuff;
                    break;
                case 19:
                    returnColor = System.Drawing.Color.SkyBlue;
                    break;
                case 20:
                    returnColor = System.Drawing.Color.Pink;
                    break;
                case 21:
                    returnColor = System.Drawing.Color.Plum;
                    break;
                case 22:
                    returnColor = System.Drawing.Color.PowderBlue;
                    break;
                case 23:
                    returnColor = System.Drawing.Color.RosyBrown;
                    break;
                case 24:
                    returnColor = System.Drawing.Color.LightSalmon;
                    break;
                case 25:
                    returnColor = System.Drawing.Color.LightGreen;
                    break;
                case 26:
                    returnColor = System.Drawing.Color.LightPink;
                    break;
                case 27:
                    returnColor = System.Drawing.Color.Aqua;
                    break;
                case 28:
                    returnColor = System.Drawing.Color.Aquamarine;
                    break;
                case 29:
                    returnColor = System.Drawing.Color.Bisque;
                    break;
                case 30:
                    returnColor = System.Drawing.Color.Coral;
                    break;
                case 31:
                    returnColor = System.Drawing.Color.BurlyWood;
                    break;
                case 32:
                    returnColor = System.Drawing.Color.CadetBlue;
                    break;
                case 33:
                    returnColor = System.Drawing.Color.DarkTurquoise;
                    break;
                case 34:
                    returnColor = System.Drawing.Color.Khaki;
                    break;
                case 35:
                    returnColor = System.Drawing.Color.Lavender;
                    break;
                case 36:
                    returnColor = System.Drawing.Color.LavenderBlush;
                    break;
                case 37:
                    returnColor = System.Drawing.Color.LightBlue;
                    break;
                default:
                    returnColor = System.Drawing.Color.Gray;
                    break;
            }

            return returnColor;
            
        }
    }

    /// <summary>
    /// This class is used to check the equality of 2 Availablility objects to prevent extraneous calls
    /// </summary>
    class MatrixComparer : IEqualityComparer<EmployeeAvailabilityModel>
    {
        /// <summary>
        /// Value equality over the five availability and time fields; other properties of the model
        /// are ignored, so two records differing only elsewhere compare equal.
        /// </summary>
        public bool Equals(EmployeeAvailabilityModel x, EmployeeAvailabilityModel y)
        {
            //return true if both refer to the same object, or are both null
            if (x == y)
            {
                return true;
            }


            //if either (but not both) are null we are done, objects are not equal
            if (x == null || y == null)
            {
                return false;
            }

            return (x.Available == y.Available) &&
               (x.StartHour == y.StartHour) &&
               (x.StartMinute == y.StartMinute) &&
               (x.EndHour == y.EndHour) &&
               (x.EndMinute == y.EndMinute);
        }

        /// <summary>
        /// Combines the same five fields with XOR, so any two objects Equals accepts get the same
        /// hash, as IEqualityComparer requires; null maps to 0.
        /// </summary>
        public int GetHashCode(EmployeeAvailabilityModel obj)
        {
            if (obj == null)
            {
                return 0;
            }
            int hashAvailable = obj.Available == null ? 0 : obj.Available.GetHashCode();
            int hashStartHour = obj.StartHour == 0 ? 0 : obj.StartHour.GetHashCode();
            int hashStartMinute = obj.StartMinute == 0 ? 0 : obj.StartMinute.GetHashCode();
            int hashEndHour = obj.EndHour == 0 ? 0 : obj.EndHour.GetHashCode();
            int hashEndMinute = obj.EndMinute == 0 ? 0 : obj.EndMinute.GetHashCode();
            return hashAvailable ^ hashStartHour ^ hashStartMinute ^ hashEndHour ^ hashEndMinute;
        }

    }


}
