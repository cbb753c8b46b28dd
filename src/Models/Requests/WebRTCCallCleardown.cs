/*
 * WebRTC message that ends a call, with version 1 and a SIP code of 0 by default, plus an optional
 * phrase.
 */
namespace ZalsaTor.Models.Requests
{
    public class WebRTCCallCleardown : WebRTCMessageBase
    {
        public string? callId { get; set; }
        public int version { get; set; } = 1;
        public int sipCode { get; set; } = 0;
        public string? sipPhrase { get; set; }

        public WebRTCCallCleardown()
        {
            // Set in the constructor, so the base class writes it under the @type key.
            type = "callCleardown";
        }
    }
}
