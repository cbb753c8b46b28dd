/*
 * Carries one ICE candidate for a call, with its SDP m-line index and mid; type is not set here,
 * so it stays empty unless assigned.
 */
namespace ZalsaTor.Models.Requests
{
    public class WebRTCIceCandidateRequest : WebRTCMessageBase
    {
        public string? callId { get; set; }
        public string? candidate { get; set; }
        public int sdpMlineIndex { get; set; }
        public string? sdpMid { get; set; }
        public int id { get; set; } = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue);
    }
}
