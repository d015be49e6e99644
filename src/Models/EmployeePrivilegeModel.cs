/*
 * Per-employee flags for one unit that control schedule actions and chat, along with the
 * employee's name and ID. Each feature has an Allow flag and a separate Disable flag; both are
 * plain booleans with no logic tying them together here, so callers decide how each pair combines.
 */
using System;

namespace DalviTec.Models
{
    public class EmployeePrivilegeModel
    {
        public short UnitID { get; set; }
        public int EmployeeID { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public Boolean AllowToRequestOff { get; set; }
        public Boolean AllowToTradeShift { get; set; }
        public Boolean AllowToRequestToWork { get; set; }
        public Boolean AllowToViewOtherSchedules { get; set; }
        public Boolean AllowToEditAvailability { get; set; }
        public Boolean AllowToChat { get; set; }
        public Boolean AllowToCreateNewChat { get; set; }
        public Boolean DisableShiftTrade { get; set; }
        public Boolean DisableRequestOff { get; set; }
        public Boolean DisableRequestToWork { get; set; }
        public Boolean DisableViewOtherSchedules { get; set; }
        public Boolean DisableEditAvailability { get; set; }
        public Boolean DisableChat { get; set; }
        public Boolean DisableCreateNewChat { get; set; }
    }
}
