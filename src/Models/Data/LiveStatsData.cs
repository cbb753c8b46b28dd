using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Data
{
    /// <summary>
    /// Contains live agent statistics, channel availability, and active interaction data
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LiveStatsData
    {
        /// <summary>
        /// Gets or sets the numerical agent status code
        /// </summary>
        public long status { get; set; }

        /// <summary>
        /// Gets or sets the agent profile information
        /// </summary>
        public Agent agent { get; set; }

        /// <summary>
        /// Gets or sets the collection of supported communication channels (Voice, Email, SMS, etc.)
        /// </summary>
        public List<Channel> channelAvailability { get; set; }

        /// <summary>
        /// Gets or sets the array of queue identifiers currently active for this agent
        /// </summary>
        public long[] activeQueues { get; set; }

        /// <summary>
        /// Gets or sets the current active call if one exists, null otherwise
        /// </summary>
        public Call call { get; set; }

        /// <summary>
        /// Gets or sets whether the current call is outbound (true) or inbound (false)
        /// </summary>
        public bool outbound { get; set; }
    }
}
