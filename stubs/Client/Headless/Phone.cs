// The phone this app runs on when there is no Android: its folder, its log and its main thread.
using System;
using System.Collections.Generic;
using System.IO;

namespace Headless
{
    public static partial class Phone
    {
        static string folder;

        /// <summary>Every URI or external intent the device was asked to open (tel:, mailto:, web, store, share chooser), in order.</summary>
        public static readonly List<string> Opened = new List<string>();

        /// <summary>All device state lives here: DALVITEC_DEVICE if set, else a folder under the user's home.</summary>
        public static string Folder
        {
            get
            {
                if (folder == null)
                {
                    folder = Environment.GetEnvironmentVariable("DALVITEC_DEVICE");
                    if (string.IsNullOrEmpty(folder))
                        folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dalvitec-device");
                }
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>Appends a line to the device log.</summary>
        public static void Log(string line)
        {
            File.AppendAllText(Path.Combine(Folder, "device.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + line + Environment.NewLine);
        }
    }
}
