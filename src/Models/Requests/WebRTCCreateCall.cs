/*
 * WebRTC createCall message that carries the call id and the SDP offer.
 */
namespace ZalsaTor.Models.Requests
{
    public class WebRTCCreateCall : WebRTCMessageBase
    {
        public string? callId { get; set; }
        public string? offerSdp { get; set; }

        public WebRTCCreateCall()
        {
            type = "createCall";
        }

    }
}
