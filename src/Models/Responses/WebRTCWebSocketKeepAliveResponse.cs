/*
 * A WebRTC keep-alive reply whose constructor sets its type and starts the request uuid as empty
 * rather than null.
 */
using ZalsaTor.Models.Requests;

namespace ZalsaTor.Models.Responses
{
    public class WebRTCWebSocketKeepAliveResponse : WebRTCMessageBase
    {
        public WebRTCWebSocketKeepAliveResponse()
        {
            type = m.msg("wsCmd", "webSocketKeepAliveResponse");
            requestUuid = string.Empty;
        }

        public string requestUuid { get; set; }
        /// <summary>
        /// Success is held as the text "true", not as a boolean.
        /// </summary>
        public string success { get; set; } = "true";

        public int version { get; set; } = 2;
    }


}
