/*
 * Pairs a unit ID with one availability setting held as a string.
 */
using Newtonsoft.Json;
using System.Net.Http;

namespace DalviTec.Models
{
    public class EmployeeAvailabilitySettingModel
    {
        public int UnitID { get; set; }
        public string Setting { get; set; }
    }
}
