using System;
using ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Collections.Generic;
using System.Linq;

namespace ZalsaTor.Models;

public class PatientAlertFilter
{
    /// <summary>
    /// Starts as an empty array so the constructor check below always installs the default
    /// configuration.
    /// </summary>
    private PatientAlertFilterConfig[] _configurations = new PatientAlertFilterConfig[] { };

    public PatientAlertFilter()
    {
        // Always true in a fresh instance; callers replace the defaults by setting Configurations
        // afterwards.
        if (Configurations == null || Configurations.Length == 0)
        {
            // Default configuration
            Configurations = new[]
            {
                new PatientAlertFilterConfig
                {
                    AlertCodes = new List<string> { "77211000", "9416491000001101" },
                    DisplayTerms = new List<string>
                    {
                        "CONTACT PATIENT", 
                        "REFER TO MVDP/ICC URGENTLY",
                        "Needs review",
                        "Verification of death",
                        "Unconfirmed verification of death",
                        "PCN clinical pharmacist",
                        "PCN care delivery coordinator"
                    },
                    EventTypes = new List<int> { 1, 3 },
                    FileStatus = 0
                }
            };
        }
    }
    
    // Allow other classes to set/get Configurations
    public PatientAlertFilterConfig[] Configurations
    {
        get => _configurations;
        set => _configurations = value;
    }

    // Filter events based on the loaded Configuration
    private IEnumerable<Event> FilterEvents(EventList eventList)
    {
        // A null or empty configuration set yields no alerts rather than every event.
        if (eventList?.Events == null || Configurations == null || Configurations.Length == 0)
        {
            // If no configuration or no events, return empty enumerable
            return Enumerable.Empty<Event>();
        }
        
        var matchedEvents = new List<Event>();
        
        foreach (var evt in eventList.Events)
        {
            // Check if this event satisfies ANY of our configurations
            foreach (var config in Configurations)
            {
                // All three tests must hold: file status equal, event type listed and a code or
                // term match.
                if (evt.FileStatus == config.FileStatus &&
                    config.EventTypes.Contains(evt.EventType) &&
                    MatchEventCode(evt, config))
                {
                    matchedEvents.Add(evt);
                    // Stops after the first matching configuration so an event is never listed
                    // twice.
                    break; // No need to check other configs for this event
                }
            }
        }
        
        return matchedEvents;
    }

    private bool MatchEventCode(Event evt, PatientAlertFilterConfig config)
    {
        // Check matched Code by value (e.g. 77211000)
        bool codeMatched = evt.Code?.Value != null 
                           && config.AlertCodes.Any(ac => ac == evt.Code.Value);

        // Check matched DisplayTerm by prefix (e.g. "REFER TO MVDP/ICC URGENTLY ...")
        bool displayMatched = !string.IsNullOrEmpty(evt.DisplayTerm)
                              && config.DisplayTerms.Any(dt => IsTermPrefixMatch(evt.DisplayTerm, dt));

        // Event is considered a "match" if code OR displayTerm matches
        return codeMatched || displayMatched;
    }

    /// <summary>
    /// Only the text before the first digit of the search term is compared, so trailing times or
    /// numbers in a configured term are ignored.
    /// </summary>
    private bool IsTermPrefixMatch(string eventTerm, string searchTerm)
    {
        if (string.IsNullOrWhiteSpace(eventTerm) || string.IsNullOrWhiteSpace(searchTerm))
        {
            return false;
        }

        // Extract leading words of searchTerm until we hit a digit
        // e.g. "REFER TO MVDP/ICC URGENTLY 07:00 - 19:00" -> "REFER TO MVDP/ICC URGENTLY "
        string trimmed = searchTerm.Trim();
        // Counts leading non-digit characters; for "ABC 12" that is 4, giving prefix "ABC ".
        int nonDigitChars = trimmed.TakeWhile(c => !char.IsDigit(c)).Count();
        // A term starting with a digit gives a count of zero and falls back to the whole trimmed
        // term.
        string prefix = nonDigitChars > 0 
            ? trimmed.Substring(0, nonDigitChars)
            : trimmed;

        // Case-insensitive, so "needs review later" matches "Needs review".
        return eventTerm.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }
    
    // Build a human-readable list from matched events
    private List<string> BuildPatientAlertList(IEnumerable<Event> filteredEvents)
    {
        var result = new List<string>();
        
        foreach (var evt in filteredEvents)
        {
            // Use Term or DisplayTerm
            string displayText = evt.DisplayTerm 
                                 ?? evt.Code?.Term 
                                 ?? evt.Code?.Value
                                 ?? "Unknown Code";

            // Optionally append dates
            if (!string.IsNullOrEmpty(evt.AssignedDate))
            {
                displayText += $" - {evt.AssignedDate}";
            }

            result.Add(displayText);
        }

        return result;
    }

    // Public method to retrieve the final list of strings
    public List<string> PatientAlerts(CodedRecord record)
    {
        // A missing record or event list yields an empty list, never null.
        if (record?.EventList == null)
        {
            return new List<string>();
        }
        
        var filtered = FilterEvents(record.EventList);
        return BuildPatientAlertList(filtered);
    }
}
