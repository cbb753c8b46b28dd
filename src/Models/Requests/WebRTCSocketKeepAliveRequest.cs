/*
 * WebRTC socketKeepAlive message at version 2, tagged with a request UUID.
 */
namespace ZalsaTor.Models.Requests
{
    public class WebRTCSocketKeepAliveRequest : WebRTCMessageBase
    {
        public string? requestUuid { get; set; }
        public int version { get; set; } = 2;

        public WebRTCSocketKeepAliveRequest()
        {
            type = "socketKeepAlive";
        }
    }
}
