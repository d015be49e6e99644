/*
 * Holds schedule entries for one date in a change-notifying collection.
 */
using System;
using System.Collections.ObjectModel;
using DalviTec.Models;

namespace DalviTec.Pages
{
    public class ScheduleListViewModel : ObservableCollection<ScheduleModel>
    {
        /// <summary>
        /// Set only in the constructor; fixed afterwards.
        /// </summary>
        public DateTime ScheduleDate { get; private set; }

        public ScheduleListViewModel(DateTime scheduleDate)
        {
            ScheduleDate = scheduleDate;
        }
    }
}
