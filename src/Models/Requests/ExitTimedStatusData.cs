/*
 * Holds two classification values: an integer that defaults to 0 and an optional string that stays
 * null until set.
 */
using System.Diagnostics.CodeAnalysis;
namespace ZalsaTor.Models.Requests
{
    public class ExitTimedStatusData
    {
        private int _classification;
        private string? _secondClassification;

        public ExitTimedStatusData()
        {
        }

        public int classification
        {
            get => _classification;
            set => _classification = value;
        }

        public string? secondClassification
        {
            get => _secondClassification;
            set => _secondClassification = value;
        }
    }
}
