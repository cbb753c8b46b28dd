/*
 * Holds one queue's settings as a plain mutable property bag with no logic of its own. Every value
 * is a public auto-property, so any range or combination rules live in the code that fills or
 * reads it. Most members are nullable, which lets null stand for "not set" as distinct from an
 * explicit zero or false.
 */
using System.Collections.Generic;

namespace ZalsaTor.Models.Data;

/// <summary>
/// There is no constructor and no validation. A new instance starts with every member at its type's
/// default: null for the nullable and string members, 0 for the plain int, and an empty list for
/// the one initialized member.
/// </summary>
public class QueueConfiguration
{
    /// <summary>
    /// Nullable int: null and 0 are different states, so readers must handle null rather than
    /// assume a default.
    /// </summary>
    public int? ServiceLevelTargetSecs { get; set; }
    public int? ServiceLevelWarningThreshold { get; set; }
    /// <summary>
    /// Unlike most of its neighbours this is a plain int, so an unset value reads as 0 rather than
    /// null. Code that divides by it or uses it as a period must guard against 0 itself.
    /// </summary>
    public int KpiMeasurementPeriodMinutes { get; set; }
    public int? CallTimeTargetSecs { get; set; }
    public int? KpiAlertPeriod { get; set; }
    public int? AvailabilityWarningThreshold { get; set; }
    public int? NumAgentsWarningThreshold { get; set; }
    public int? PercentCallersWarningThreshold { get; set; }
    public int? MaximumQueueLength { get; set; }
    public int? MaximumWaitTime { get; set; }
    /// <summary>
    /// Each bool? has three states. Testing "== true" treats null as off, while testing "!= false"
    /// treats null as on, so consumers must choose deliberately.
    /// </summary>
    public bool? AllowCallsNoAgents { get; set; }
    public bool? DynQLengthEnabled { get; set; }
    public int? DynMaximumQueueLengthFactor { get; set; }
    public bool? SimRing { get; set; }
    public int? SimRingNum { get; set; }
    public int? MaximumTotalCallers { get; set; }
    public int? OutdialTimeout { get; set; }
    public int? BusyBackoffTime { get; set; }
    public int? CallFailedBackoffTime { get; set; }
    public int? NoPickupBackoffTime { get; set; }
    public int? RecordPercent { get; set; }
    /// <summary>
    /// String members have no initializer, so they stay null until assigned.
    /// </summary>
    public string RecordingFilenameFormat { get; set; }
    public string BreakoutDtmfKey { get; set; }
    public int? ImportanceWeighting { get; set; }
    public bool? ConnectLastAgentEnabled { get; set; }
    public int? ConnectLastAgentTime { get; set; }
    public bool? PriorityCallerAnsweredEnabled { get; set; }
    public int? PriorityCallerAnsweredTime { get; set; }
    public bool? PriorityCallerWaitedEnabled { get; set; }
    public int? PriorityCallerWaitedDays { get; set; }
    public int? PriorityCallerWaitedWaitTime { get; set; }
    public bool? BlockQueueWhileDialling { get; set; }
    public bool? AllowViewQueueDetails { get; set; }
    public string APartyAgentConnectAudio { get; set; }
    public int? InboundCallWrapUpTimeout { get; set; }
    public int? InboundCallWrapUpExtensionTime { get; set; }
    public bool? InboundCallWrapUpEnabled { get; set; }
    public int? InboundCallWrapUpExtensionTimeLimit { get; set; }
    public bool? OutboundCallWrapUpEnabled { get; set; }
    public int? OutboundCallWrapUpTimeout { get; set; }
    public int? OutboundCallWrapUpExtensionTime { get; set; }
    public int? OutboundCallWrapUpExtensionTimeLimit { get; set; }
    public int? DeleteCallScheduleAfter { get; set; }
    /// <summary>
    /// Groups 2 through 5 repeat the same seven members. Each threshold sits beside its own Enabled
    /// flag, but the class does not tie them together, so a value can be set while its flag is
    /// false or null.
    /// </summary>
    public bool? Group2QueueLengthEnabled { get; set; }
    public int? Group2QueueLength { get; set; }
    public bool? Group2QueueLengthPerAgentEnabled { get; set; }
    public int? Group2QueueLengthPerAgent { get; set; }
    public bool? Group2QueueWaitEnabled { get; set; }
    public int? Group2QueueWait { get; set; }
    public bool? Group2UnavailableAgentsEnabled { get; set; }
    public bool? Group3QueueLengthEnabled { get; set; }
    public int? Group3QueueLength { get; set; }
    public bool? Group3QueueLengthPerAgentEnabled { get; set; }
    public int? Group3QueueLengthPerAgent { get; set; }
    public bool? Group3QueueWaitEnabled { get; set; }
    public int? Group3QueueWait { get; set; }
    public bool? Group3UnavailableAgentsEnabled { get; set; }
    public bool? Group4QueueLengthEnabled { get; set; }
    public int? Group4QueueLength { get; set; }
    public bool? Group4QueueLengthPerAgentEnabled { get; set; }
    public int? Group4QueueLengthPerAgent { get; set; }
    public bool? Group4QueueWaitEnabled { get; set; }
    public int? Group4QueueWait { get; set; }
    public bool? Group4UnavailableAgentsEnabled { get; set; }
    public bool? Group5QueueLengthEnabled { get; set; }
    public int? Group5QueueLength { get; set; }
    public bool? Group5QueueLengthPerAgentEnabled { get; set; }
    public int? Group5QueueLengthPerAgent { get; set; }
    public bool? Group5QueueWaitEnabled { get; set; }
    public int? Group5QueueWait { get; set; }
    public bool? Group5UnavailableAgentsEnabled { get; set; }
    /// <summary>
    /// Five recording slots repeat the pattern of flag, type, filename format and destination.
    /// Nothing links the slots except the numbering in their names.
    /// </summary>
    public bool? AgentRecording1Enabled { get; set; }
    public string AgentRecording1Type { get; set; }
    public string AgentRecording1FilenameFormat { get; set; }
    public string AgentRecording1SFTPDestination { get; set; }
    public bool? AgentRecording2Enabled { get; set; }
    public string AgentRecording2Type { get; set; }
    public string AgentRecording2FilenameFormat { get; set; }
    public string AgentRecording2SFTPDestination { get; set; }
    public bool? AgentRecording3Enabled { get; set; }
    public string AgentRecording3Type { get; set; }
    public string AgentRecording3FilenameFormat { get; set; }
    public string AgentRecording3SFTPDestination { get; set; }
    public bool? AgentRecording4Enabled { get; set; }
    public string AgentRecording4Type { get; set; }
    public string AgentRecording4FilenameFormat { get; set; }
    public string AgentRecording4SFTPDestination { get; set; }
    public bool? AgentRecording5Enabled { get; set; }
    public string AgentRecording5Type { get; set; }
    public string AgentRecording5FilenameFormat { get; set; }
    public string AgentRecording5SFTPDestination { get; set; }
    public bool? SupervisorRecordingEnabled { get; set; }
    public string SupervisorRecordingFilenameFormat { get; set; }
    public string SupervisorRecordingSFTPDestination { get; set; }
    public int? TransferCallingNumber { get; set; }
    public int? TransferCallingNumberOutbound { get; set; }
    /// <summary>
    /// This is the only member with an initializer, so a fresh instance holds an empty list rather
    /// than null. The public setter can still replace it with null.
    /// </summary>
    public List<string> KpiEmailAddresses { get; set; } = new List<string>();
    public int? RecordLegs { get; set; }
    public int? OptInDtmfWaitTime { get; set; }
    public bool? OptOutRecordBOnly { get; set; }
    public bool? OutboundQueueRecording { get; set; }
    public bool? RecordExternalCallTransfer { get; set; }
    public bool? EnabledSecondClassification { get; set; }
    public bool? MandatoryClassification { get; set; }
    /// <summary>
    /// The classification flags are independent bool? values. Nothing here forces
    /// EnabledSecondClassification to be true when MandatorySecondClassification is.
    /// </summary>
    public bool? MandatorySecondClassification { get; set; }
}
