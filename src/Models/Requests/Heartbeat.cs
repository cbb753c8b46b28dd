/*
 * Pairs a message type with a token; neither has a default, so both serialize as null unless set.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Requests
{
    [ExcludeFromCodeCoverage]
    public class Heartbeat
    {
        public string? type { get; set; }

        public string? token { get; set; }
    }
}
