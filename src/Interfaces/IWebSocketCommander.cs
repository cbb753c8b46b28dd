using ZalsaTor.Models;
using ZalsaTor.Models.Data;

namespace ZalsaTor.Interfaces;

/// <summary>
/// Turns agent and call actions into WebSocket requests; every method only sends a message, and its
/// result comes back as a later server message.
/// </summary>
public interface IWebSocketCommander
{
    // Status Methods

    /// <summary>
    /// Sends a JSON message to the server over the WebSocket connection.
    /// If the WebSocket is not open, the message will not be sent.
    /// <param name="message">The message object to send to the server. Please use Requests objects</param>
    /// </summary>
    Task SendMessageAsync(object message, bool outdialRequest = false);

    /// <summary>
    /// Sends a message while logging out; returns whether it went out.
    /// </summary>
    Task<bool> SendMessageAsyncLogout(object message, bool outdialRequest = false);

    /// <summary>
    /// Sends a request to exit wrap-up state for a specific call.
    /// </summary>
    /// <param name="callID">The identifier of the call to exit wrap-up.</param>
    Task ExitWrapupAsync(string callID);

    /// <summary>
    /// Sends a request to disconnect a specific call.
    /// </summary>
    /// <param name="callID">The identifier of the call to disconnect.</param>
    Task DisconnectCallAsync(string callID);

    /// <summary>
    /// Sends a request to change the agent's status.
    /// </summary>
    /// <param name="status">The new status value.</param>
    Task SendStatusUpdateAsync(int status);

    /// <summary>
    /// Sends a request to toggle channel(s) on/off for the agent.
    /// </summary>
    /// <param name="channels">The list of channels to toggle.</param>
    Task SendToggleChannelAsync(List<Channel> channels);

    /// <summary>
    /// Sends a request to toggle a queue on/off for the agent.
    /// </summary>
    /// <param name="queue">The queue to toggle.</param>
    Task SendToggleQueueAsync(Queue queue);

    // Call Control Methods
    /// <summary>
    /// Sends a request to mute or unmute a specific call.
    /// </summary>
    /// <param name="state">True to mute, false to unmute.</param>
    /// <param name="callID">The identifier of the call.</param>
    Task SendToggleMuteCallAsync(bool state, string callID);

    /// <summary>
    /// Sends a request to place a specific call on hold.
    /// </summary>
    /// <param name="callID">The identifier of the call to hold.</param>
    Task SendHoldCallAsync(string callID);

    /// <summary>
    /// Sends a request to remove a specific call from hold.
    /// </summary>
    /// <param name="callID">The identifier of the call to unhold.</param>
    Task SendUnHoldCallAsync(string callID);

    /// <summary>
    /// Sends a request to initiate an outbound call to the current patient's phone number.
    /// </summary>
    /// <param name="QueueID">The ID of the queue to associate with the call</param>
    /// <param name="PhoneNumber">PhoneNumber object containing call info</param>
    Task CallCurrentPatient(int QueueID, ParsedPhoneNumber PhoneNumber);

    // Other Command Methods
    /// <summary>
    /// Sends a request to classify a call with a specific classification.
    /// </summary>
    /// <param name="callID">The identifier of the call to classify.</param>
    /// <param name="classification">The classification ID to apply.</param>
    Task ClassifyCall(string callID, int classification);

    /// <summary>
    /// Sends a request to exit a timed status with classification(s).
    /// </summary>
    /// <param name="callID">The identifier of the call.</param>
    /// <param name="classification">The primary classification ID.</param>
    /// <param name="secondClassification">The optional secondary classification ID.</param>
    Task ExitTimedStatus(string callID, int classification, string? secondClassification = null);

    /// <summary>
    /// Sends a request to return the agent's status timer to its starting value.
    /// </summary>
    /// <param name="direction">Direction indicator for extension.</param>
    Task ExtendAgentStatustime(string direction);

    /// <summary>
    /// Sends a message to server to request recent call history.
    /// </summary>
    Task GetCallHistory();

}
