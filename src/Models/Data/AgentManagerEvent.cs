/*
 * Data shape of an agent manager event as Json.NET fills it: labels, agent id, status codes,
 * channel availability, active queue ids, direction and a nested Call.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using WinRT;

namespace ZalsaTor.Models.Data
{
    [ExcludeFromCodeCoverage]
    public class AgentManagerEvent
    {
        public string type { get; set; }
        public string subtype { get; set; }
        /// <summary>
        /// Binds the JSON key agentId to this property; targetStatus is mapped the same way below.
        /// </summary>
        [JsonProperty("agentId")]
        public long agentid { get; set; }
        public long status {  get; set; }
        [JsonProperty("targetStatus")]
        public long targetstatus {  get; set; }
        public List<Channel> channelAvailability { get; set; }
        public long [] activeQueues {  get; set; }
        public bool outbound {  get; set; }
        public Call call {  get; set; }
    }
}
