using System.Text.Json.Serialization;

namespace ZalsaTor.Models.Responses
{
    /// <summary>
    /// DisplayId and AgentType are optional and stay null when not supplied.
    /// </summary>
    public class WebRtcClientDetails
    {
        public string ClientId { get; set; } = string.Empty;
        public string? AgentType { get; set; }
        public bool Preferred { get; set; }
        public int? DisplayId { get; set; }
        public string? CallFlow { get; set; }
        public string? ClientType { get; set; }
        /// <summary>
        /// "WebRTC" or "Browser" for clients that can take calls.
        /// </summary>
        public string Type { get; set; } = string.Empty;
    }
}
