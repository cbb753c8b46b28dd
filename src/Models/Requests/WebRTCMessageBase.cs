/*
 * Base for WebRTC messages; Newtonsoft writes and reads type under the JSON key @type.
 */
using Newtonsoft.Json;

namespace ZalsaTor.Models.Requests
{
    public class WebRTCMessageBase
    {
        [JsonProperty("@type")]
        public string type { get; set; } = string.Empty;
    }
}
