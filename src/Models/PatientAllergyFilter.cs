/*
 * Turns a patient's coded record into display lines for the events that match any configured event
 * type and file status. PatientAllergy checks that an event list exists, FilterEvents keeps the
 * matching events in record order, and ExtractAllergyInfo renders each one as its best available
 * term plus an optional assigned date. Configurations can be replaced after construction, and a
 * null or empty set yields no lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaTor.Services.GARRADEXCommunicationsBase;

namespace ZalsaTor.Models
{
    public class PatientAllergyFilter
    {
        private PatientAllergyFilterConfig[] _configurations = new PatientAllergyFilterConfig[0];

        /// <summary>
        /// The field starts as an empty array, so this branch runs on every construction and
        /// installs a single default config.
        /// </summary>
        public PatientAllergyFilter()
        {
            // Initialize with default configuration
            if (Configurations == null || Configurations.Length == 0)
            {
                Configurations = new PatientAllergyFilterConfig[]
                {
                    new PatientAllergyFilterConfig 
                    { 
                        EventTypes = new List<int> { 11 },    // Allergies and Adverse Reactions
                        FileStatus = 0    // Active
                    }
                };
            }
        }

        public PatientAllergyFilterConfig[] Configurations
        {
            get => _configurations;
            set => _configurations = value;
        }

        private IEnumerable<Event> FilterEvents(EventList eventList)
        {
            if (eventList?.Events == null || Configurations == null || Configurations.Length == 0)
            {
                return Enumerable.Empty<Event>();
            }

            var filteredEvents = new List<Event>();

            foreach (var eventItem in eventList.Events)
            {
                // An event is kept if any config matches, and the break stops a second matching
                // config from adding it twice.
                foreach (var config in Configurations)
                {
                    if (eventItem.FileStatus == config.FileStatus && 
                        config.EventTypes.Contains(eventItem.EventType))
                    {
                        filteredEvents.Add(eventItem);
                        break; // No need to check other configs for this event
                    }
                }
            }

            return filteredEvents;
        }

        private List<string> ExtractAllergyInfo(IEnumerable<Event> events)
        {
            var result = new List<string>();

            foreach (var eventItem in events)
            {
                // Takes the first non-null of DisplayTerm, Code.Term and Code.Value, so an empty
                // DisplayTerm is still used. If all three are null and there is no date, null is
                // added; with a date, the line begins with " (Assigned:".
                var display = eventItem.DisplayTerm ?? eventItem.Code?.Term ?? eventItem.Code?.Value;
                if (!string.IsNullOrEmpty(eventItem.AssignedDate))
                {
                    display += $" (Assigned: {eventItem.AssignedDate})";
                }
                result.Add(display);
            }

            return result;
        }

        public List<string> PatientAllergy(CodedRecord? record)
        {
            if (record?.EventList == null)
            {
                return new List<string>(); // Return empty list, not null
            }

            var filteredEvents = FilterEvents(record.EventList);
            return ExtractAllergyInfo(filteredEvents);
        }
    }
}
