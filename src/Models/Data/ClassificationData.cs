namespace ZalsaTor.Models.Data
{
    /// <summary>
    /// Simple classification ID/name pair for dropdown selections
    /// </summary>
    public class ClassificationData
    {
        /// <summary>
        /// Gets or sets the classification identifier
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// Gets or sets the classification display name
        /// </summary>
        public string name { get; set; }
    }
}
