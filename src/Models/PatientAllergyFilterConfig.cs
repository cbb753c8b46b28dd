using System.Collections.Generic;

namespace ZalsaTor.Models
{
    /// <summary>
    /// One allergy match rule: an event is kept when its file status equals FileStatus and its type
    /// is in EventTypes.
    /// </summary>
    public class PatientAllergyFilterConfig
    {
        /// <summary>
        /// Same default as the filter's own configuration, so a bare instance already matches type
        /// 11.
        /// </summary>
        private List<int> _eventTypes = new List<int> { 11 }; // Default to Allergies and Adverse Reactions
        private int _fileStatus = 0;

        public PatientAllergyFilterConfig()
        {
            // Default values already set for allergies filtering
        }

        public List<int> EventTypes
        {
            get => _eventTypes;
            set => _eventTypes = value;
        }

        public int FileStatus
        {
            get => _fileStatus;
            set => _fileStatus = value;
        }
    }
}
