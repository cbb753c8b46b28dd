/*
 * Holds the registration payload read with Newtonsoft.Json, along with small helpers that derive
 * values from it. RegisterData carries the queues, users, break reasons, SMS data and text blocks
 * sent at registration. Its callQueues and nonCallQueues narrow the voice and non-voice queue
 * lists to the queues whose agentIds include userId. SMSOriginationAddress formats its address
 * through ParsedPhoneNumber in the UK region. UserRegistrationData reads its agent configuration
 * through a custom converter and derives auto-answer from it.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using ZalsaTor.Converters;
using ZalsaTor.Models;
using Newtonsoft.Json;

namespace ZalsaTor.Models.Data;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public class RegisterData
{
    /// <summary>
    /// Identifies the current agent: callQueues and nonCallQueues keep only the queues whose
    /// agentIds contain this value, cast to int.
    /// </summary>
    public long userId { get; set; }
    
    /// <summary>
    /// Maps the camelCase JSON key onto the PascalCase property; the other members here rely on
    /// their own names matching the JSON keys.
    /// </summary>
    [JsonProperty("warningClientVersion")]
    public string WarningClientVersion { get; set; }
    
    [JsonProperty("minimumClientVersion")]
    public string MinimumClientVersion { get; set; }
    
    public UserOwnedItems userOwnedItems { get; set; }
    public List<BreakReason> breakReasonData { get; set; }
    public List<Queue> nonVoiceQueueData { get; set; }
    public List<Queue> queueData { get; set; }
    public List<UserRegistrationData> userData { get; set; }
    public List<ClassificationData> classificationData { get; set; }
    public List<SMSOriginationAddress> smsOriginationAddressesData { get; set; }
    public List<SMSQueue> smsQueueData { get; set; }
    public List<TextBlock> textBlockData { get; set; }

    /// <summary>
    /// Rebuilt as a new list on every read, so changes made to the returned list are lost. Queues
    /// with null agentIds are skipped instead of throwing, but queueData itself must be non-null or
    /// Where throws. For example, with userId 42, only queues whose agentIds include 42 are kept.
    /// </summary>
    public List<Queue> callQueues => queueData
        .Where(u => u.agentIds != null && u.agentIds.Contains((int)userId))
        .ToList();

    /// <summary>
    /// Applies the same agent filter as callQueues, but to nonVoiceQueueData, which must also be
    /// non-null.
    /// </summary>
    public List<Queue> nonCallQueues => nonVoiceQueueData
        .Where(u => u.agentIds != null && u.agentIds.Contains((int)userId))
        .ToList();
}

public class SMSOriginationAddress
{
    public long id { get; set; }
    public string name { get; set; }
    public string smsOriginationAddress { get; set; }
    public string smsOriginationAddressType { get; set; }

    /// <summary>
    /// Parses the stored address as a number in the UK region on each read. A valid UK number comes
    /// back in national format. Anything that fails to parse or is invalid for the UK is shown
    /// exactly as stored.
    /// </summary>
    public string SmsOriginationAddressDisplay
    {
        get
        {
            // Parse smsOriginationAddress as a phone number
            ParsedPhoneNumber number = new ParsedPhoneNumber(smsOriginationAddress, PhoneNumber.UK_Alpha2);

            // If the number is not valid, return the original value
            if (!number.IsValid)
            {
                return smsOriginationAddress;
            }

            // Return local representation
            return number.Local;
        }
    }
}

public class SMSQueue
{
    public long id { get; set; }
    public List<long> agentIds { get; set; }
    public string description { get; set; }
    public string name { get; set; }
    public List<long> templates { get; set; }
    /// <summary>
    /// Set when the queue has been deleted; such queues are not offered.
    /// </summary>
    public DateTime? deletedAt { get; set; }
}
/// <summary>
/// Pairs an agent id with that agent's live statistics.
/// </summary>
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public class StatsData
{
    public long agentid { get; set; }
    public LiveStatsData live { get; set; }
}
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public class StatsRegister
{
    public string type { get; set; }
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

public class TextBlock
{
    public long id { get; set; }
    public string name { get; set; }
    public int templateEditable { get; set; }
    /// <summary>
    /// 1 for blocks the chat sends by itself; those are not offered as SMS templates.
    /// </summary>
    public int autoChat { get; set; }
    public int templateEnabled { get; set; }
    public string text { get; set; }
    public string type { get; set; }
    public string cli { get; set; }
    public string fromEmailAddress { get; set; }
    public string subject { get; set; }
}

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public class UserOwnedItems
{
    public List<Queue> queues { get; set; }
}

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public class UserRegistrationData
{
    public long id { get; set; }
    public string name { get; set; }
    /// <summary>
    /// Falls back to false when userConfig is null or the flag has no value, so a missing
    /// configuration never turns on auto-answer.
    /// </summary>
    public bool autoAnswer => userConfig?.answerAutomaticallyOnWebRTC ?? false;

    /// <summary>
    /// The queues the agent logs in to.
    /// </summary>
    public List<Queue> queues { get; set; }

    /// <summary>
    /// Deserialisation of this property goes through AgentConfigurationConverter instead of
    /// Newtonsoft's default object mapping.
    /// </summary>
    [JsonProperty("userConfig")]
    [JsonConverter(typeof(AgentConfigurationConverter))]
    public AgentConfiguration userConfig { get; set; }
}
