/*
 * One SMS destination choice that pairs a label with a parsed number and renders them as label and
 * local number for display.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models
{
    [ExcludeFromCodeCoverage]
    public class SmsDestinationOption
    {
        public string Label { get; set; }
        public ParsedPhoneNumber Number { get; set; }

        /// <summary>
        /// Empty, never null, when no number is set.
        /// </summary>
        public string DestinationText => Number?.Local ?? string.Empty;

        public string DisplayText
        {
            get
            {
                var destination = DestinationText;
                // A blank label shows only the number; with no number, the label Home gives "Home
                // -" because Trim drops the trailing space.
                return string.IsNullOrWhiteSpace(Label)
                    ? destination
                    : $"{Label} - {destination}".Trim();
            }
        }

        public override string ToString()
        {
            return DisplayText;
        }
    }
}
