/*
 * Call data as Json.NET reads it, with callState converted by CallStateConverter, plus a helper
 * that maps state strings onto CallState.
 */
using ZalsaTor.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Data
{
    [ExcludeFromCodeCoverage]
    public class Call
    {
        public string callId { get; set; }
        public CallerInfo callerInfo { get; set; }
        public string queueName { get; set; }
        public int queueId { get; set; }
        public string transferValue { get; set; }
        public int holdStatus { get; set; }

        [JsonConverter(typeof(CallStateConverter))]
        public CallState callState { get; set; }

        public static CallState MapStringToCallState(string state)
        {
            // Matching is exact and case-sensitive: "TRANSFERRING" gives Connected, while
            // "ringing", an unknown word or null all fall through to Idle.
            return state switch
            {
                "RINGING" => CallState.Dialling,
                "ESTABLISH" or "TRANSFERRING" => CallState.Connected,
                "RELEASING" => CallState.Closing,
                _ => CallState.Idle,
            };
        }
    }
}
