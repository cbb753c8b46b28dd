/*
 * Carries the credential payload of the connect message, serialized by Newtonsoft.Json. agentType
 * defaults to "desktop", and token has no default. preferred and system are left out of the JSON
 * when null, whatever the serializer's own null setting is.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace ZalsaTor.Models.Requests
{
    public class AuthenticationData
    {
        private string _token;
        private string _agentType = "desktop";

        private string? _preferred;

        private string? _system;

        public AuthenticationData()
        {
        }

        public string token
        {
            get => _token;
            set => _token = value;
        }

        public string agentType
        {
            get => _agentType;
            set => _agentType = value;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? preferred
        {
            get => _preferred;
            set => _preferred = value;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? system
        {
            get => _system;
            set => _system = value;
        }
    }    
}
