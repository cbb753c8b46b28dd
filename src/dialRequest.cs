/*
 * Plain data holder for a dial request: string type and destination plus integer queueId and id,
 * with no logic.
 */
#pragma warning disable IDE1006 // Naming Styles
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor
{
    [ExcludeFromCodeCoverage]
    public class dialRequest
    {
        public string type { get; set; }
        public string destination { get; set; }
        public int queueId { get; set; }
        public int id { get; set; }
    }
}
