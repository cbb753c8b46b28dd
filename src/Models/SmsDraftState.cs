/*
 * A snapshot of an unsent SMS: the chosen queue, origination address and template ids, the typed
 * and selected destination text, the message body and the active patient segment.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models
{
    [ExcludeFromCodeCoverage]
    public class SmsDraftState
    {
        public long? SelectedQueueId { get; set; }
        public long? SelectedOriginationAddressId { get; set; }
        public long? SelectedTemplateId { get; set; }
        public string DestinationText { get; set; }
        public string SelectedDestinationText { get; set; }
        public string MessageText { get; set; }
        public PatientSegment ActiveSegment { get; set; }
    }
}
