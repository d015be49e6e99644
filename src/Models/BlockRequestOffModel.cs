/*
 * Holds a unit id, a date, notes and one key and value pair of extra info.
 */
using Newtonsoft.Json;
using DalviTec.Helpers;
using System;

namespace DalviTec.Models
{
    public class BlockRequestOffModel
    {
        public Int16 UnitID { get; set; }
        public DateTime Date { get; set; }
        public string Notes { get; set; }
        public string InfoKey { get; set; }
        public string InfoValue { get; set; }
    }
}
