using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Data
{
    /// <summary>
    /// Contains information about the caller and service involved in an incoming call
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CallerInfo
    {
        /// <summary>
        /// Gets or sets the caller line identification number
        /// </summary>
        public string cli { get; set; }
        /// <summary>
        /// Gets or sets the restricted caller line identification, if applicable
        /// </summary>
        public string cliRestricted { get; set; }
        /// <summary>
        /// Gets or sets the service phone number that was dialed
        /// </summary>
        public string ServiceNumber { get; set; }
        /// <summary>
        /// Gets or sets the customer relationship management information for the caller
        /// </summary>
        public CRM crmInfo { get; set; }
    }
}
