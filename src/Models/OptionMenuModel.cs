/*
 * Defines the entries of an options menu: a shared base with title, selection state, icon, text
 * colour and a new marker, plus one empty subclass per menu destination. The subclasses add no
 * members, so the runtime type is what tells one entry from another.
 */
using Xamarin.Forms;
using DalviTec.Helpers;

namespace DalviTec.Models
{
    /// <summary>
    /// Abstract, so entries are created through the typed subclasses; Title, Selected and Icon are
    /// virtual so those subclasses can override them.
    /// </summary>
    public abstract class OptionItem
    {
        public virtual string Title { get; set; }
        public virtual bool Selected { get; set; }
        public virtual string Icon { get; set; }

        public ImageSource IconSource
        {
            get
            {
                // Builds a fresh ImageSource from the Icon file name on every read, so a changed
                // Icon takes effect at the next read.
                return ImageSource.FromFile(Icon);
            }
        }
        public Color TextColor { get; set; }
        public bool IsNew { get; set; }

        public OptionItem()
        {
            // Every entry starts with white text and without the new marker.
            TextColor = Color.White;
            IsNew = false;
        }
    }

    /// <summary>
    /// Each empty subclass exists so menu handling can branch on the entry's type.
    /// </summary>
    public class UserMessageOptionItem : OptionItem
    {
        public UserMessageOptionItem() : base()
        {
        }
    }

    public class RosterOptionItem : OptionItem
    {
        public RosterOptionItem() : base()
        {
        }
    }

    public class ChatOptionItem : OptionItem
    {
        public ChatOptionItem() : base()
        {
        }
    }

    public class ReportOptionItem : OptionItem
    {
        public ReportOptionItem() : base()
        {
        }
    }

    public class LogListOptionItem : OptionItem
    {
        public LogListOptionItem() : base()
        {
        }
    }

    public class EmployeesOptionItem : OptionItem
    {
        public EmployeesOptionItem() : base()
        {
        }
    }

    public class EmployeeAvailabilityOptionItem : OptionItem
    {
        public EmployeeAvailabilityOptionItem() : base()
        {
        }
    }

    public class BroadcastOptionItem : OptionItem
    {
        public BroadcastOptionItem() : base()
        {
        }
    }

    public class ShiftTradesOptionItem : OptionItem
    {
        public ShiftTradesOptionItem() : base()
        {
        }
    }

    public class RequestsOffOptionItem : OptionItem
    {
        public RequestsOffOptionItem() : base()
        {
        }
    }

    public class AboutOptionItem : OptionItem
    {
        public AboutOptionItem() : base()
        {
        }
    }

    public class LogoutOptionItem : OptionItem
    {
        public LogoutOptionItem() : base()
        {
        }
    }
}
