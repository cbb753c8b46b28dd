/*
 * Reply envelope with type, request and status strings around a call history payload.
 */
namespace ZalsaTor.Models.Responses
{
    public class CallHistoryResponse
    {
        public string? type { get; set; }
        public string? request { get; set; }
        public string? status { get; set; }
        public CallHistoryData? data { get; set; }
    }
}
