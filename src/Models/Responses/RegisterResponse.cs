/*
 * A reply with type, request and status strings plus a RegisterData payload, excluded from
 * coverage.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Responses
{
    [ExcludeFromCodeCoverage]
    public class RegisterResponse
    {
        public string type { get; set; }
        public string request { get; set; }
        public string status { get; set; }
        public Data.RegisterData data { get; set; }
    }
}
