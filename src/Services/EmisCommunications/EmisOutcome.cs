/*
 * Holds one request's result. The constructor starts from failure with empty details and data,
 * then lets EmisErrorHandler set success and details from the request type and outcome.
 */
using ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Services.EmisCommunications
{
    [ExcludeFromCodeCoverage]
    public class EmisOutcome
    {
        public EmisOutcome(Interfaces.GARRADEXRequest GARRADEXRequest, int? outcome, string errorDescriptionFromEmis, EmisErrorType predefinedError = EmisErrorType.NoError, string extraExplanationForUser = "")
        {
            success = false;
            emisErrorDetails = new EmisErrorDetails();
            garradexData = new GARRADEXData();

            // Runs after the defaults so that the handler's values are not overwritten; on success
            // it sets emisErrorDetails to null.
            EmisErrorHandler.CompleteErrorDetailsIfAny(GARRADEXRequest, this, outcome, errorDescriptionFromEmis, predefinedError, extraExplanationForUser);
        }

        public bool success { get; set; }

        public EmisErrorDetails emisErrorDetails { get; set; }

        public GARRADEXData garradexData { get; set; }

    }
}
