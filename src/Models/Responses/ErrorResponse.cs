/*
 * Reply envelope with type, request and status strings plus an error message in place of a
 * payload.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Responses
{
    [ExcludeFromCodeCoverage]
    public class ErrorResponse
    {
        public string? type { get; set; }
        public string? request { get; set; }
        public string? status { get; set; }
        public string? error { get; set; }
    }
}
