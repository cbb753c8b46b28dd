/*
 * Carries one failed call's error type, the message shown to the user, and the raw text that is
 * later logged.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Services.EmisCommunications
{
    [ExcludeFromCodeCoverage]
    public class EmisErrorDetails
    {
        public EmisErrorDetails()
        {

        }

        public EmisErrorType errorType { get; set; }

        public string errorDescriptionForUser { get; set; }

        public string errorDescriptionFromEmis { get; set; }
    }
}
