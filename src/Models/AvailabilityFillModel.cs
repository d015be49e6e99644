/*
 * Holds a sort order, a description, and start and end times, all as strings.
 */
using Newtonsoft.Json;
using DalviTec.Helpers;

namespace DalviTec.Models
{
    public class AvailabilityFillModel
    {
        public string SortOrder { get; set; }
        public string Description { get; set; }
        public string StartTime { get; set; }

        public string EndTime { get; set; }
    }
}
