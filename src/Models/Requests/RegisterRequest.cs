/*
 * Pairs a message type and a token, both null until set, in the same shape as Heartbeat.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Requests
{
    [ExcludeFromCodeCoverage]
    public class RegisterRequest
    {
        public string? type { get; set; }

        public string? token { get; set; }
    }
}
