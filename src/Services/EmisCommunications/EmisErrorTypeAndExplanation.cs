/*
 * Pairs an error type with the explanation text that a parser returns to the error handler.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Services.EmisCommunications
{
    [ExcludeFromCodeCoverage]
    public class EmisErrorTypeAndExplanation
    {
        public EmisErrorTypeAndExplanation()
        {

        }

        public EmisErrorType errorType { get; set; }

        public string extraExplanationForUser { get; set; }
    }
}
