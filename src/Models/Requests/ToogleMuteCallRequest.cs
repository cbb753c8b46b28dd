/*
 * Sets mute on or off for one call id, with a random id.
 */
namespace ZalsaTor.Models.Requests
{
    internal class ToogleMuteCallRequest
    {
        /// <summary>
        /// Stays an empty string unless the caller assigns a type.
        /// </summary>
        public string type { get; set; } = string.Empty;
        public string? callId { get; set; }
        public bool mute { get; set; }
        public int id { get; set; } = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue);
    }
}
