/*
 * Request typed extendAgentStatusTime that names an extension call type and draws its own random
 * id from 1 to int.MaxValue - 1.
 */
namespace ZalsaTor.Models.Requests
{
    public class ExtendAgentStatusTimeRequest
    {
        public string type { get; set; } = "extendAgentStatusTime";
        public string? extensionCallType { get; set; }
        public int id { get; set; } = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue);
    }
}
