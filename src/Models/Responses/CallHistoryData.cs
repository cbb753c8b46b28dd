/*
 * Wraps the list of call history items under the statusInfo key.
 */
using ZalsaTor.Models.Data;

namespace ZalsaTor.Models.Responses
{
    public class CallHistoryData
    {
        public List<CallHistoryItem>? statusInfo { get; set; }
    }
}
