/*
 * Carries an SDP for a call with a random id; type stays empty unless the caller sets it.
 */
namespace ZalsaTor.Models.Requests
{
    public class WebRTCSignalingRequest : WebRTCMessageBase
    {
        public string? callId { get; set; }
        public string? sdp { get; set; }
        public int id { get; set; } = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue);
    }
}
