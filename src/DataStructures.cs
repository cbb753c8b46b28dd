/*
 * Plain data classes shaped to match the JSON messages exchanged with the contact-centre service:
 * login and register requests and their responses, heartbeats, GP-system connection details,
 * statistics subscriptions, agent events and call disconnects. Property names mirror the JSON
 * field names, mostly in camelCase; where a C# name differs, as with the client version fields in
 * RegisterData, a JsonProperty attribute maps it. The classes carry no behaviour beyond holding
 * those fields.
 */
using Interop.EM_PACC;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using static ZalsaTor.Services.myContext;

namespace ZalsaTor
{
    #region register / login
    [ExcludeFromCodeCoverage]
    class LoginRequest
    {
        public string username { get; set; }
        public string password { get; set; }
        public string organisationPostfix { get; set; }
        public string filterReseller { get; set; }
        public string filterCompany { get; set; }
        public string agentType { get; set; }
    }

    [ExcludeFromCodeCoverage]
    class RegisterRequest
    {
        /// <summary>
        /// RegisterRequest and Heartbeat have the same shape: a message type plus the token
        /// obtained from LoginResponse.
        /// </summary>
        public string type { get; set; }
        public string token { get; set; }
    }

    [ExcludeFromCodeCoverage]
    class Heartbeat
    {
        public string type { get; set; }
        public string token { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class LoginResponse
    {
        public string token { get; set; }
        public long loginTime { get; set; }
    }

    /* Ignore global lint rule to properly align with the JSON response */
    [ExcludeFromCodeCoverage]
    class EmisDetailsResponse
    {
        public string supplierId { get; set; }
        public string emisOrganisationId { get; set; }
        public string environmentEndpoint { get; set; }
        public Boolean displayScreenPopOnAnswer { get; set; }
    }

    class TPPDetailsResponse
    {
        public string tppId { get; set; }
    }

    [ExcludeFromCodeCoverage]
    class ReceivedMessage
    {
        public string type { get; set; }
        public string request { get; set; }
    }

    [ExcludeFromCodeCoverage]
    class Response
    {
        public string type { get; set; }
        public string request { get; set; }
        public string status { get; set; }
    }

    [ExcludeFromCodeCoverage]
    class RegisterResponse
    {
        public string type { get; set; }
        public string request { get; set; }
        public string status { get; set; }
        /// <summary>
        /// Registration payload that supplies the user id, client version thresholds and the queues
        /// the user owns.
        /// </summary>
        public RegisterData data { get; set; }
    }

    [ExcludeFromCodeCoverage]
    class RegisterData
    {
        public long userId { get; set; }
        /// <summary>
        /// Maps the camelCase JSON field onto the PascalCase property.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("warningClientVersion")]
        public string WarningClientVersion { get; set; }
        [Newtonsoft.Json.JsonProperty("minimumClientVersion")]
        public string MinimumClientVersion { get; set; }
        public UserOwnedItems userOwnedItems { get; set; }
        public List<UserRegistrationData> userData { get; set; }
    }
    [ExcludeFromCodeCoverage]
    class UserRegistrationData
    {
        public long id { get; set; }
        public string name { get; set; }
    }

    [ExcludeFromCodeCoverage]
    class UserOwnedItems
    {
        /// <summary>
        /// Source of the queue list that ClickToDialWindow shows by name and dials by id.
        /// </summary>
        public List<Queue> queues { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class Queue
    {

        public int id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        /// <summary>
        /// An integer flag in the JSON rather than a boolean.
        /// </summary>
        public int allowOutbound { get; set; }
    }
    #endregion

    #region stats

    [ExcludeFromCodeCoverage]
    public class StatsRegister
    {
        public string type { get; set; }
        /// <summary>
        /// Each array lists the items of one category to subscribe to; agents are numeric ids,
        /// matching the long userId returned by registration.
        /// </summary>
        public string[] serviceNumbers { get; set; }
        public string[] queues { get; set; }
        public string[] emailQueues { get; set; }
        public long[] agents { get; set; }
        public string[] agentOverviews { get; set; }
        public string[] campaigns { get; set; }
        public string[] nonVoiceQueues { get; set; }
        public string[] company { get; set; }
        public string[] imports { get; set; }
        public int id { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class StatsRegisterResponse
    {
        public string type { get; set; }
        public StatsData data { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class StatsData
    {
        public long agentid { get; set; }
        public LiveStatsData live { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class LiveStatsData
    {
        public long status { get; set; }
    }
    #endregion

    #region subscription
    [ExcludeFromCodeCoverage]
    public class AgentManagerEvent
    {
        public string type { get; set; }
        public string subtype { get; set; }
        public long agentid { get; set; }
        public long status { get; set; }
        /// <summary>
        /// Both the current status and the target status arrive as numeric codes.
        /// </summary>
        public long targetstatus { get; set; }
        public bool outbound { get; set; }
        public call call { get; set; }
    }
    #endregion

    public class DisconnectRequest
    {
        public string type { get; set; }
        /// <summary>
        /// The call to end is identified by a string id, separate from the integer request id.
        /// </summary>
        public string callId { get; set; }
        
        public int id { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class callerInfo
    {
        public string cli { get; set; }
        /// <summary>
        /// cliRestricted is kept as a string, exactly as it arrives in the JSON.
        /// </summary>
        public string cliRestricted { get; set; }
        public string ServiceNumber { get; set; }
    }
}
