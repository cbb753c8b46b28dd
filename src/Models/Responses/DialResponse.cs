/*
 * Reply envelope with type, request and status strings, a DataObject payload and an integer id.
 */
using ZalsaTor.Models.Data;
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Responses
{
    [ExcludeFromCodeCoverage]
    public class DialResponse
    {
        public string? type { get; set; }
        public string? request { get; set; }
        public string? status { get; set; }
        public DataObject? data { get; set; }
        public int id { get; set; }
    }
}
