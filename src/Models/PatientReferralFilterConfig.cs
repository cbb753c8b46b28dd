/*
 * Holds one referral-matching rule: the accepted display terms, the accepted event types and the
 * required file status.
 */
using System.Collections.Generic;

namespace ZalsaTor.Models
{
    public class PatientReferralFilterConfig
    {
        /// <summary>
        /// These defaults equal the values PatientReferralFilter sets explicitly, so a bare new
        /// config already matches the same events.
        /// </summary>
        private List<string> _displayTerms = new List<string> { "Referral outcome" };
        private List<int> _eventTypes = new List<int> { 1 }; // Default to surgery consultation
        private int _fileStatus = 0;

        public PatientReferralFilterConfig()
        {
            // Default values already set for referral filtering
        }

        public List<string> DisplayTerms
        {
            get => _displayTerms;
            set => _displayTerms = value;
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
