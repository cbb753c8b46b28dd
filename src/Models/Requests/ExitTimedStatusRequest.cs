/*
 * Request body typed exitTimedStatus that carries an optional call id and a data payload.
 */
namespace ZalsaTor.Models.Requests
{
    public class ExitTimedStatusRequest
    {
        public string type { get; set; } = "exitTimedStatus";
        public string? callId { get; set; }
        public ExitTimedStatusData? data { get; set; }
        /// <summary>
        /// A new Random seeded from a fresh Guid's hash is made for each instance, and Next(1,
        /// int.MaxValue) yields an id from 1 to int.MaxValue - 1.
        /// </summary>
        public int id { get; set; } = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue);
    }
}
