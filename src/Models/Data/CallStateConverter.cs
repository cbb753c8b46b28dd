/*
 * Converts CallState values to and from JSON strings. Reading passes the token's text to
 * Call.MapStringToCallState, and a null or non-string token is passed as an empty string; writing
 * emits the enum member name.
 */
using ZalsaTor.Enums;
using Newtonsoft.Json;
using System;

namespace ZalsaTor.Models.Data
{
    /// <summary>
    /// JSON converter for CallState enum ensuring proper string serialization
    /// </summary>
    public class CallStateConverter : JsonConverter<CallState>
    {
        public override CallState ReadJson(JsonReader reader, Type objectType, CallState existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return Call.MapStringToCallState(reader.Value as string ?? String.Empty);
        }

        public override void WriteJson(JsonWriter writer, CallState value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}
