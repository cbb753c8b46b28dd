/*
 * Selects referral events from a patient's coded record and formats them as display lines. An
 * event is kept when a config matches its file status, its event type and, exactly, its
 * DisplayTerm. PatientReferrals then renders the kept events in record order, each with an
 * optional assigned date. The constructor installs one default config, and setting Configurations
 * to null or an empty array makes every call return an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaTor.Services;
using ZalsaTor.Services.GARRADEXCommunicationsBase;
using Microsoft.Extensions.DependencyInjection;

namespace ZalsaTor.Models
{
    public class PatientReferralFilter
    {
        private PatientReferralFilterConfig[] _configurations = new PatientReferralFilterConfig[0];

        /// <summary>
        /// The field starts as an empty array, so this default is installed on every construction.
        /// </summary>
        public PatientReferralFilter()
        {
            // Initialize with default configuration if needed
            if (Configurations == null || Configurations.Length == 0)
            {
                Configurations = new PatientReferralFilterConfig[]
                {
                    new PatientReferralFilterConfig 
                    { 
                        DisplayTerms = new List<string> { "Referral outcome" },
                        EventTypes = new List<int> { 1 },    // Surgery Consultation
                        FileStatus = 0    // Active
                    }
                };
            }
        }

        public PatientReferralFilterConfig[] Configurations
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
                // The break keeps an event from being added twice when more than one config
                // accepts it.
                foreach (var config in Configurations)
                {
                    if (eventItem.FileStatus == config.FileStatus && 
                        config.EventTypes.Contains(eventItem.EventType) &&
                        CheckDisplayTerms(eventItem, config))
                    {
                        filteredEvents.Add(eventItem);
                        break; // No need to check other configs for this event
                    }
                }
            }

            return filteredEvents;
        }

        /// <summary>
        /// Uses ==, which compares strings ordinally and case-sensitively, so "referral outcome"
        /// does not match "Referral outcome". Events with a null or empty DisplayTerm are always
        /// rejected.
        /// </summary>
        private bool CheckDisplayTerms(Event eventItem, PatientReferralFilterConfig config)
        {
            if (string.IsNullOrEmpty(eventItem.DisplayTerm))
                return false;

            
            return config.DisplayTerms.Any(term => 
                term == eventItem.DisplayTerm);
        }

        private List<string> ExtractReferrals(IEnumerable<Event> events)
        {
            var result = new List<string>();

            foreach (var eventItem in events)
            {
                // Events arriving from FilterEvents always have a non-empty DisplayTerm, so that
                // term, plus the assigned date when present, becomes the line.
                var display = eventItem.DisplayTerm ?? eventItem.Code?.Term ?? eventItem.Code?.Value;
                if (!string.IsNullOrEmpty(eventItem.AssignedDate))
                {
                    display += $" (Assigned: {eventItem.AssignedDate})";
                }
                result.Add(display);
            }

            return result;
        }

        public List<string> PatientReferrals(CodedRecord? record)
        {
            if (record?.EventList == null)
            {
                return new List<string>(); // Return empty list, not null
            }

            var filteredEvents = FilterEvents(record.EventList);
            return ExtractReferrals(filteredEvents);
        }
    }
}
