/*
 * Carries username, password, organisation postfix, reseller and company filters, agent type and
 * contact method options for a login.
 */
using ZalsaTor.Enums;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Requests
{
    [ExcludeFromCodeCoverage]
    public class LoginRequest
    {
        public string? username { get; set; }
        public string? password { get; set; }
        public string? organisationPostfix { get; set; }
        public string? filterReseller { get; set; }
        public string? filterCompany { get; set; }
        public string? agentType { get; set; }
        public bool supportsContactMethodPrompt { get; set; }
        /// <summary>
        /// Newtonsoft leaves contactMethod out of the JSON when it is null, while the other null
        /// fields are still written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ContactMethod? contactMethod { get; set; }
        /// <summary>
        /// Same rule for contactNumber, so a login with neither value set sends neither key.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? contactNumber { get; set; }
    }
}
