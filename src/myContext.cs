/*
 * Holds per-call and agent state that the windows read, plus static helpers that convert phone
 * numbers between national and 44-prefixed international forms.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using ZalsaTor.Models.Data;

namespace ZalsaTor
{
    [ExcludeFromCodeCoverage]
    public class myContext
    {
        public string gpSystem { get; set; }

        public string DetailsAPIRequest { get; set; }

        /// <summary>
        /// The screen pop's poller compares this against AgentState constants and closes the pop
        /// when it is outside the listed call states.
        /// </summary>
        public long agentState { get; set; }

        public string agentState_name { get; set; } // for debug

        public string incomingCli { get; set; }// caller Number

        public bool outBoundCall { get; set; }

        public List<Queue> myQueues { get; set; } // queues the agent is in

        public string incomingCallId { get; set; } // clinical system patient identifier

        // aux functions
        public static string StripChars(string number)
        {
            // Keeps digits only, for example "+44 (0)20" becomes "44020".
            return Regex.Replace(number, "[^0-9]", "");
        }

        /// <summary>
        /// The prefixes are tested in order, and only the first match is replaced: "+441234" and
        /// "441234" both become "01234".
        /// </summary>
        public static string RemoveInternationalCountryCode(string number)
        {
            if (number.StartsWith("00"))
            {
                Regex rgx = new Regex(Regex.Escape("00"));
                return rgx.Replace(number, "", 1);
            }
            else if (number.StartsWith("44"))
            {
                Regex rgx = new Regex(Regex.Escape("44"));
                return rgx.Replace(number, "0", 1);
            }
            else if (number.StartsWith("+44"))
            {
                Regex rgx = new Regex(Regex.Escape("+44"));
                return rgx.Replace(number, "0", 1);
            }
            else
            {
                return number;
            }
        }

        /// <summary>
        /// Only the leading 0 is replaced, for example "01234" becomes "441234"; other input comes
        /// back unchanged.
        /// </summary>
        public static string AddInternationalCountryCode(string number)
        {
            if (number.StartsWith("0"))
            {
                Regex rgx = new Regex(Regex.Escape("0"));
                return rgx.Replace(number, "44", 1);
            }
            else
            {
                return number; // assume well formated
            }
        }
    }
}
