/*
 * Models contact method data and the selection made from it. ContactMethodResponse maps JSON keys
 * onto properties. Both contactMethods and availableMethods read and write one dictionary from
 * each method to a boolean flag. The list and string properties start out non-null, so a key
 * missing from the JSON leaves an empty value rather than null. ContactMethodSelection pairs one
 * chosen method with an optional number.
 */
using ZalsaTor.Enums;
using Newtonsoft.Json;

namespace ZalsaTor.Models.Responses
{
    public class ContactMethodResponse
    {
        [JsonProperty("requestContactMethod")]
        public bool RequestContactMethod { get; set; }

        [JsonProperty("contactMethods")]
        public Dictionary<ContactMethod, bool> ContactMethods { get; set; } = new Dictionary<ContactMethod, bool>();

        /// <summary>
        /// Alias of ContactMethods: the getter returns the same dictionary, and a null value is
        /// replaced by an empty one, so either JSON key fills ContactMethods.
        /// </summary>
        [JsonProperty("availableMethods")]
        public Dictionary<ContactMethod, bool> AvailableMethods
        {
            get => ContactMethods;
            set => ContactMethods = value ?? new Dictionary<ContactMethod, bool>();
        }

        [JsonProperty("extensionPrefixes")]
        public List<string> ExtensionPrefixes { get; set; } = new List<string>();

        [JsonProperty("webRtcClients")]
        public List<WebRtcClientDetails> WebRtcClients { get; set; } = new List<WebRtcClientDetails>();

        [JsonProperty("defaultNumber")]
        public string DefaultNumber { get; set; } = string.Empty;

        [JsonProperty("homeNumber")]
        public string HomeNumber { get; set; } = string.Empty;

        /// <summary>
        /// Has no JsonProperty attribute, so Newtonsoft uses the property name pstn as its key.
        /// </summary>
        public string pstn { get; set; } = string.Empty;

        [JsonProperty("isAvailableImmediately")]
        public bool IsAvailableImmediately { get; set; }

        /// <summary>
        /// Nullable, so a missing or null timeout stays distinct from zero.
        /// </summary>
        [JsonProperty("queuesActiveLoginTimeout")]
        public int? QueuesActiveLoginTimeout { get; set; }

        [JsonProperty("phoneNumbersFromAuth")]
        public List<string> PhoneNumbersFromAuth { get; set; } = new List<string>();
    }

    public class ContactMethodSelection
    {
        public ContactMethod ContactMethod { get; set; }
        public string? ContactNumber { get; set; }
    }
}
