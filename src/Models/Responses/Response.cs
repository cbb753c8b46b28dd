/*
 * The plain reply shape: type, request and status strings, with no payload.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Responses
{
    [ExcludeFromCodeCoverage]
    public class Response
    {
        public string type { get; set; }
        public string request { get; set; }
        public string status { get; set; }
    }
}
