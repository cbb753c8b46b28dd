/*
 * A WebRTC createCallResult message whose constructor sets its type; it answers a call request
 * with a call id, an SDP answer and a SIP code and phrase.
 */
using ZalsaTor.Models.Requests;

namespace ZalsaTor.Models.Responses
{
    public class WebRTCCreateCallResult : WebRTCMessageBase
    {
        public WebRTCCreateCallResult()
        {
            type = m.msg("wsCmd", "createCallResult");
        }

        public string callId { get; set; }
        /// <summary>
        /// Starts as true, so a rejection must clear it.
        /// </summary>
        public bool accepted { get; set; } = true;
        public string? answerSdp { get; set; }
        public int sipCode { get; set; }
        public string sipPhrase { get; set; }

        public int version { get; set; } = 1;
    }
}
