// Stand-in for the rest of the Android and Java API the app calls: package manager and permissions, resources and
// display metrics, configuration, window flags, Log, Uri, Color, Manifest permissions, Java.Lang.Class, Java.IO.File.
using System;
using System.Collections.Generic;
using Headless;

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReceiveBootCompleted = "android.permission.RECEIVE_BOOT_COMPLETED";
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Sensor = 4,
        FullSensor = 10,
        FullUser = 13,
    }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class PackageManager
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }

        /// <summary>The installed app: its package name and versionName (from its AndroidManifest.xml).</summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (packageName != Phone.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            // The flags argument is ignored, and the result carries only the package name and
            // version. Android fills in the activities or metadata when those flags ask for them.
            return new PackageInfo { PackageName = Phone.PackageName, VersionName = Phone.VersionName, VersionCode = Phone.VersionCode };
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName, (int)flags);

        public Permission CheckPermission(string permission, string packageName)
        {
            return packageName == Phone.PackageName && Phone.HasPermission(permission) ? Permission.Granted : Permission.Denied;
        }

        /// <summary>Intent of an installed app's launcher activity; only the app itself is installed on this device.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            // Gives null for every package, the app's own included. Android gives the launcher
            // intent of any installed package that has one.
            return null;
        }
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        MetaData = 128,
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    public class Configuration
    {
        public Orientation Orientation { get; set; }
        public int ScreenWidthDp { get; set; }
        public int ScreenHeightDp { get; set; }
    }

    public class Resources
    {
        internal static readonly Resources System = new Resources();

        const int StatusBarHeightId = 0x01050000;
        const int NavigationBarHeightId = 0x01050001;

        public Android.Util.DisplayMetrics DisplayMetrics => Phone.Metrics;

        public Configuration Configuration => new Configuration
        {
            Orientation = Phone.Metrics.WidthPixels > Phone.Metrics.HeightPixels ? Orientation.Landscape : Orientation.Portrait,
            ScreenWidthDp = (int)(Phone.Metrics.WidthPixels / Phone.Metrics.Density),
            ScreenHeightDp = (int)(Phone.Metrics.HeightPixels / Phone.Metrics.Density),
        };

        /// <summary>Only the platform's bar heights exist as dimens here; any other name gives 0 as on Android.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (defType == "dimen" && defPackage == "android")
            {
                if (name == "status_bar_height") return StatusBarHeightId;
                if (name == "navigation_bar_height") return NavigationBarHeightId;
            }
            return 0;
        }

        /// <summary>24 dp status bar and 48 dp navigation bar, in pixels at the display density.</summary>
        public int GetDimensionPixelSize(int id)
        {
            if (id == StatusBarHeightId) return (int)Math.Round(24 * Phone.Metrics.Density);
            if (id == NavigationBarHeightId) return (int)Math.Round(48 * Phone.Metrics.Density);
            throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }

    /// <summary>Logcat: lines go to the device log.</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);

        static int Write(string level, string tag, string msg)
        {
            Phone.Log(level + "/" + tag + ": " + msg);
            // Always returns 0 in this stub, unlike Android, where each Log call returns the
            // number of bytes written.
            return 0;
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128,
        Fullscreen = 1024,
        TranslucentStatus = 67108864,
        DrawsSystemBarBackgrounds = -2147483648,
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public string Scheme
        {
            get
            {
                int colon = text.IndexOf(':');
                return colon > 0 ? text.Substring(0, colon) : null;
            }
        }

        public override string ToString() => text;
    }
}

namespace Android.Graphics
{
    /// <summary>An ARGB colour; (int) gives the packed 0xAARRGGBB value as on Android.</summary>
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        Color(int a, int r, int g, int b)
        {
            argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
        }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(alpha, red, green, blue);
        public static Color Rgb(int red, int green, int blue) => new Color(255, red, green, blue);

        public static Color Red => Rgb(255, 0, 0);
        public static Color Green => Rgb(0, 128, 0);
        public static Color Blue => Rgb(0, 0, 255);
        public static Color White => Rgb(255, 255, 255);
        public static Color Black => Rgb(0, 0, 0);
        public static Color Transparent => new Color(0);
        public static Color YellowGreen => Rgb(154, 205, 50);

        public static explicit operator int(Color color) => color.argb;

        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }
}

namespace Android.Media
{
    public static class RingtoneManager
    {
    }
}

namespace Android.Annotation
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class TargetApiAttribute : Attribute
    {
        public int Value { get; set; }
    }
}

namespace Android.Support.V4.Content
{
    /// <summary>Named by a using of the app only.</summary>
    public static class ContextCompat
    {
    }

    /// <summary>content:// URIs for files in the app's cache folder (the cache-path root "cache"); another app reads one only through an intent that grants it.</summary>
    public class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            var root = context.CacheDir.AbsolutePath + System.IO.Path.DirectorySeparatorChar;
            if (!file.AbsolutePath.StartsWith(root))
            {
                throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
            }
            // A file in a subfolder gets each path separator escaped as %2F here, whereas the
            // support library's FileProvider keeps the slashes between path segments.
            return Android.Net.Uri.Parse("content://" + authority + "/cache/" + System.Uri.EscapeDataString(file.AbsolutePath.Substring(root.Length)));
        }
    }
}

namespace Java.Lang
{
    /// <summary>A Java class handle; on this device it carries the managed type.</summary>
    public sealed class Class
    {
        Class(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        /// <summary>
        /// Gives the managed type's full name, not the Java class name that Android's Class.getName
        /// returns.
        /// </summary>
        public string Name => Type.FullName;

        public static Class FromType(Type type) => new Class(type);
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
        /// <summary>
        /// Gives the absolute path, unlike Java, where getPath returns the path as it was passed to
        /// the constructor.
        /// </summary>
        public string Path => AbsolutePath;
        public string Name => System.IO.Path.GetFileName(AbsolutePath);

        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);

        /// <summary>Sets the owner-only or world read bit on the file.</summary>
        public bool SetReadable(bool readable, bool ownerOnly)
        {
            if (!System.IO.File.Exists(AbsolutePath)) return false;
            // On Windows no mode is changed, yet true is still returned. Java returns true only
            // when the permission change succeeds.
            if (!OperatingSystem.IsWindows())
            {
                var mode = System.IO.File.GetUnixFileMode(AbsolutePath);
                var bits = ownerOnly ? System.IO.UnixFileMode.UserRead : System.IO.UnixFileMode.UserRead | System.IO.UnixFileMode.GroupRead | System.IO.UnixFileMode.OtherRead;
                System.IO.File.SetUnixFileMode(AbsolutePath, readable ? mode | bits : mode & ~bits);
            }
            return true;
        }

        public override string ToString() => AbsolutePath;
    }
}
