/*
 * Hold request for one call id that draws its own random id.
 */
namespace ZalsaTor.Models.Requests
{
    internal class HoldCallRequest
    {
        /// <summary>
        /// Starts as an empty string and stays that way unless the caller assigns a type.
        /// </summary>
        public string type { get; set; } = string.Empty;
        public string? callId { get; set; }
        public int id { get; set; } = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue);
    }
}
