/*
 * Holds only the type and request strings of a received message.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Responses
{
    [ExcludeFromCodeCoverage]
    public class ReceivedMessage
    {
        public string type { get; set; }
        public string request { get; set; }
    }
}
