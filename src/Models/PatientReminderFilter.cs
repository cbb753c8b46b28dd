/*
 * Picks reminder diary entries from a patient's coded record by matching their file status and
 * medical code against configured code filters, then formats each kept entry as a line.
 * FilterDiaries tests each entry against the configs in turn, and MatchesDiaryCodeFilter accepts
 * it when any one code filter matches through MatchesOnMedicalCode. No default config is
 * installed, so every call returns an empty list until Configurations is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaTor.Services.GARRADEXCommunicationsBase;

namespace ZalsaTor.Models
{
    public class PatientReminderFilter
    {
        private PatientReminderFilterConfig[] _configurations = new PatientReminderFilterConfig[0];

        public PatientReminderFilter()
        {
        }

        public PatientReminderFilterConfig[] Configurations
        {
            get => _configurations;
            set => _configurations = value;
        }

        private IEnumerable<Diary> FilterDiaries(DiaryList diaryList)
        {
            if (diaryList?.Diaries == null || Configurations == null || Configurations.Length == 0)
            {
                return Enumerable.Empty<Diary>();
            }

            var filteredDiaries = new List<Diary>();

            foreach (var diary in diaryList.Diaries)
            {
                foreach (var config in Configurations)
                {
                    // Entries with no Code never match. The first matching config ends the search,
                    // so each entry appears at most once, in record order.
                    if (diary.FileStatus == config.FileStatus && diary.Code != null && 
                        MatchesDiaryCodeFilter(diary.Code, config.DiaryEntryCodeFilters.ToArray()))
                    {
                        filteredDiaries.Add(diary);
                        break; // No need to check other configs for this diary
                    }
                }
            }

            return filteredDiaries;
        }

        private bool MatchesDiaryCodeFilter(MedicalCode code, DiaryEntryCodeFilterConfig[] filters)
        {
            // A config with no code filters matches nothing, not everything.
            if (filters == null || filters.Length == 0)
                return false;

            foreach (var filter in filters)
            {
                if (MatchesOnMedicalCode(code, filter))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null or empty Value, Scheme or MapScheme in the filter acts as a wildcard. A field
        /// that is set must equal the code's field, ignoring case. A filter with only Scheme "abc"
        /// accepts a code with Scheme "ABC" and any Value, and a filter with all three fields empty
        /// accepts every code.
        /// </summary>
        private bool MatchesOnMedicalCode(MedicalCode diaryCode, DiaryEntryCodeFilterConfig filter)
        {
            // Match Value if specified
            bool valueMatch = string.IsNullOrEmpty(filter.Value) || 
                            (!string.IsNullOrEmpty(diaryCode.Value) && 
                             diaryCode.Value.Equals(filter.Value, StringComparison.OrdinalIgnoreCase));

            // Match Scheme if specified
            bool schemeMatch = string.IsNullOrEmpty(filter.Scheme) || 
                              (!string.IsNullOrEmpty(diaryCode.Scheme) && 
                               diaryCode.Scheme.Equals(filter.Scheme, StringComparison.OrdinalIgnoreCase));

            // Match MapScheme if specified
            bool mapSchemeMatch = string.IsNullOrEmpty(filter.MapScheme) || 
                                 (!string.IsNullOrEmpty(diaryCode.MapScheme) && 
                                  diaryCode.MapScheme.Equals(filter.MapScheme, StringComparison.OrdinalIgnoreCase));

            return valueMatch && schemeMatch && mapSchemeMatch;
        }

        private List<string> ExtractReminders(IEnumerable<Diary> diaries)
        {
            var result = new List<string>();

            foreach (var diary in diaries)
            {
                // Whitespace-only text falls through to the next source, and a fixed placeholder
                // ends the chain, so every line is non-null.
                var display = !string.IsNullOrWhiteSpace(diary.DisplayTerm) ? diary.DisplayTerm : 
                              !string.IsNullOrWhiteSpace(diary.Code?.Term) ? diary.Code.Term :
                              !string.IsNullOrWhiteSpace(diary.Code?.Value) ? diary.Code.Value : 
                              "No reminder text";
                if (!string.IsNullOrEmpty(diary.AssignedDate))
                {
                    display += $" (Assigned: {diary.AssignedDate})";
                }
                result.Add(display);
            }

            return result;
        }

        public List<string> PatientReminders(CodedRecord? record)
        {
            if (record?.DiaryList == null)
            {
                return new List<string>(); // Return empty list, not null
            }

            var filteredDiaries = FilterDiaries(record.DiaryList);
            return ExtractReminders(filteredDiaries);
        }
    }
}
