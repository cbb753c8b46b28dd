/*
 * Request typed queueToggle that sets one queue, identified by a long, active or inactive, with a
 * random id.
 */
namespace ZalsaTor.Models.Requests
{
    internal class QueueToggleRequest
    {
        public string type { get; set; } = "queueToggle";
        public bool active { get; set; }
        public long queue { get; set; }
        public int id { get; set; } = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue);
    }
}
