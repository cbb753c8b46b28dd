using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Data
{
    /// <summary>
    /// Data object for user status retrieval
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DataObject
    {
        /// <summary>
        /// Gets or sets the user identifier
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// Gets or sets the user status information
        /// </summary>
        public string statusInfo { get; set; }
    }
}
