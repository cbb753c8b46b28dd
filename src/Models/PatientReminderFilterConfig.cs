/*
 * Holds one reminder-matching rule: a required file status and a list of code filters, any one of
 * which may match.
 */
using System.Collections.Generic;
using ZalsaTor.Models.Data;

namespace ZalsaTor.Models
{
    public class PatientReminderFilterConfig
    {
        /// <summary>
        /// Starts empty, and an empty list matches no entry, so filters must be added before this
        /// config selects anything.
        /// </summary>
        private List<DiaryEntryCodeFilterConfig> _diaryEntryCodeFilters = new List<DiaryEntryCodeFilterConfig>();
        private int _fileStatus = 0;

        public PatientReminderFilterConfig()
        {
        }

        public List<DiaryEntryCodeFilterConfig> DiaryEntryCodeFilters
        {
            get => _diaryEntryCodeFilters;
            set => _diaryEntryCodeFilters = value;
        }

        public int FileStatus
        {
            get => _fileStatus;
            set => _fileStatus = value;
        }
    }
}
