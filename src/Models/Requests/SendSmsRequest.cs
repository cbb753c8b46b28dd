/*
 * Holds an SMS receiver, originator and message text, plus the id and name of any template used.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Requests
{
    [ExcludeFromCodeCoverage]
    public class SendSmsRequest
    {
        public string? receiver { get; set; }
        public string? originator { get; set; }
        /// <summary>
        /// Nullable, so a message not built from a template can carry null here.
        /// </summary>
        public long? templateUsed { get; set; }
        public string? templateUsedName { get; set; }
        public string? message { get; set; }
    }
}
