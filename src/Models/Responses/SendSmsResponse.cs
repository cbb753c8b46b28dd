/*
 * Result of an SMS send: a numeric status code with error and message text.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Responses
{
    [ExcludeFromCodeCoverage]
    public class SendSmsResponse
    {
        public int statusCode { get; set; }
        public string error { get; set; }
        public string message { get; set; }
    }
}
