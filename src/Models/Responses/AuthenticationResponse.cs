/*
 * WebRTC authentication reply that gives success, the ICE servers to use and the reauthentication
 * interval in seconds.
 */
using ZalsaTor.Models.Requests;

namespace ZalsaTor.Models.Responses
{
    public class AuthenticationResponse : WebRTCMessageBase
    {
        public bool success { get; set; }
        public List<Ice>? iceServers { get; set; }
        public int reauthenticationIntervalSeconds {  get; set; }

        public AuthenticationResponse()
        {
            // Newtonsoft runs this constructor before it fills the properties, so an @type in the
            // received JSON overwrites this default.
            type = "authenticationResponse";
        }
    }
}
