/*
 * Default settings for one patient alert rule: alert codes, display term prefixes, event types 1
 * and 3, and file status 0. Each instance creates its own lists, so editing one configuration
 * never changes another.
 */
using System.Collections.Generic;

namespace ZalsaTor.Models;

public class PatientAlertFilterConfig
{
    public List<string> AlertCodes { get; set; } = new() { "77211000", "9416491000001101" };
    public List<string> DisplayTerms { get; set; } = new()
    {
        "CONTACT PATIENT", 
        "REFER TO MVDP/ICC URGENTLY",
        "Needs review",
        "Verification of death",
        "Unconfirmed verification of death",
        "PCN clinical pharmacist",
        "PCN care delivery coordinator"
    };
    public List<int> EventTypes { get; set; } = new() { 1, 3 };
    public int FileStatus { get; set; } = 0;
}
