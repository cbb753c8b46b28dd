/*
 * Carries a message type string and a StatsData payload, with no status field.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Responses
{
    [ExcludeFromCodeCoverage]
    public class StatsRegisterResponse
    {
        public string type { get; set; }
        public Data.StatsData data { get; set; }
    }
}
