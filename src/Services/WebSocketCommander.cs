/*
 * Turns call-control operations into request objects and sends each over the injected
 * IWebSocketService, with no state beyond that service and a static logger. Each operation builds
 * its message, writes an info log line, then awaits SendMessageAsync, which passes the message and
 * an outdialRequest flag straight to the service. Dialing, classification, timed-status exit,
 * status-time extension and call history send with that flag set to true; the other operations
 * leave it false. Send failures reach the caller, except through SendMessageAsyncLogout, which
 * catches them.
 */
using ZalsaTor.Interfaces;
using ZalsaTor.Models;
using ZalsaTor.Models.Data;
using ZalsaTor.Models.Requests;
using ZalsaTor.Services;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZalsaTor.Services;

public class WebSocketCommander : IWebSocketCommander
{
    /// <summary>
    /// Set once in the constructor and used by every send; all messages go through this one
    /// instance.
    /// </summary>
    private readonly IWebSocketService _webSocketService;
    public WebSocketCommander(IWebSocketService webSocketService)
    {
        // Rejecting a null service here means a missing dependency fails when the object is built,
        // not later at the first send.
        _webSocketService = webSocketService ?? throw new ArgumentNullException("webSocketService");

    }
    /// <summary>
    /// Static, so all instances write to the same logger.
    /// </summary>
    private static readonly ILogger _logger = Logger.GenLogger;

    /// <summary>
    /// Adds no logging or error handling; any exception from the service reaches the caller.
    /// </summary>
    public async Task SendMessageAsync(object message, bool outdialRequest = false)
    {

        await _webSocketService.SendMessageInternalAsync(message, outdialRequest).ConfigureAwait(false);
    }

    /// <summary>
    /// A failed send is only logged, so the logout that sends it goes on.
    /// </summary>
    public async Task<bool> SendMessageAsyncLogout(object message, bool outdialRequest = false)
    {
        try
        {
            await SendMessageAsync(message, outdialRequest).ConfigureAwait(false);
            // True is returned only if the send finished without throwing; any exception leads to
            // the logged warning and false.
            return true;
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, "Message not sent while logging out");
            return false;
        }
    }

    public async Task ExitWrapupAsync(string callID)
    {
        // ExitWrapupAsync and DisconnectCallAsync build the same request type with the same call
        // id; the only difference is the type value, "disconnect" here and "status" there.
        var message = new DisconnectRequest
        {
            type = "disconnect",
            callId = callID

        };
        _logger.Info($"exit wrapUp, call id  = {callID}");

        await SendMessageAsync(message).ConfigureAwait(false);

    }


    public async Task DisconnectCallAsync(string callID)
    {
        var message = new DisconnectRequest
        {
            type = "status",
            callId = callID
        };
        _logger.Info($"call disconnect, call id = {callID}");
        await SendMessageAsync(message).ConfigureAwait(false);
    }

    public async Task SendStatusUpdateAsync(int status)
    {
        // Only the status number is set; the value is forwarded unchecked.
        var message = new StatusUpdateRequest
        {
            status = status,
        };
        _logger.Info($"send status  = {status}");
        await SendMessageAsync(message).ConfigureAwait(false);
    }

    public async Task SendToggleChannelAsync(List<Channel> channels)
    {

        // Each channel maps to its id and availability; an empty list sends an
        // empty availability list, and a null list throws before anything is sent.
        var message = new ChannelToggleRequest()
        {
            channelAvailability = channels.Select(c => new ChannelAvailabilityDto
            {
                id = c.id,
                available = c.available

            }).ToList(),
        };
        _logger.Info($"toggle channel");
        await SendMessageAsync(message).ConfigureAwait(false);
    }

    public async Task SendToggleQueueAsync(Queue queue)
    {

        // The queue's available flag becomes the request's active field; a null queue throws
        // before the log line or the send.
        var message = new QueueToggleRequest()
        {
            queue = queue.id,
            active = queue.available
        };
        _logger.Info($"toggle {queue.name} queue with id = {queue.id} to available = {queue.available}");
        await SendMessageAsync(message).ConfigureAwait(false);
    }

    public async Task SendToggleMuteCallAsync(bool state, string callID)
    {
        // The state argument is sent as the requested mute value: true asks to mute, false to
        // unmute.
        var message = new ToogleMuteCallRequest()
        {
            type = "muteCall",
            callId = callID,
            mute = state,
        };
        _logger.Info($"call id = {callID}, setting mute state to {state}");
        await SendMessageAsync(message).ConfigureAwait(false);
    }

    public async Task SendHoldCallAsync(string callID)
    {
        var message = new HoldCallRequest { type = "holdCall", callId = callID };
        _logger.Info($"call is on hold, call id = {callID}");
        await SendMessageAsync(message).ConfigureAwait(false);
    }

    public async Task SendUnHoldCallAsync(string callID)
    {
        var message = new UnHoldCallRequest { type = "unholdCall", callId = callID };
        _logger.Info($"call is unhold, call id = {callID}");
        await SendMessageAsync(message).ConfigureAwait(false);
    }


    public async Task CallCurrentPatient(int QueueID, ParsedPhoneNumber PhoneNumber)
    {
        // The number is sent in E.164 form without the leading plus, and the same form appears in
        // the log line.
        var message = new DialRequest()
        {
            destination = PhoneNumber.E164WithoutPlus,
            queueId = QueueID
        };
        _logger.Info($"call patient. you choose to dial {PhoneNumber.E164WithoutPlus}");
        await SendMessageAsync(message, outdialRequest: true).ConfigureAwait(false);


    }

    public async Task ClassifyCall(string callID, int classification)
    {
        // The classification is nested under data.value rather than set at the top level of the
        // request.
        var message = new ClassifyCallRequest()
        {
            callId = callID,
            data = new ClassifyCallData
            {
                value = classification
            }


        };
        _logger.Info($"call classification is ={classification}");
        // Sends with outdialRequest set, unlike the call-state methods above.
        await SendMessageAsync(message, outdialRequest: true).ConfigureAwait(false);
    }

    public async Task ExitTimedStatus(string callID, int classification, string? secondClassification = null)
    {


        // When secondClassification is omitted, null is placed in the data as is.
        var message = new ExitTimedStatusRequest()
        {

            callId = callID,
            data = new ExitTimedStatusData
            {
                classification = classification,
                secondClassification = secondClassification
            }

        };

        _logger.Info($"ExitTimedStatus, classification ={classification}");
        await SendMessageAsync(message, outdialRequest: true).ConfigureAwait(false);



    }

    public async Task ExtendAgentStatustime(string direction)
    {

        // The direction string is forwarded unchanged as the extension call type, with no check of
        // its value.
        var message = new ExtendAgentStatusTimeRequest()
        {
            extensionCallType = direction
        };
        _logger.Info($"extend agent status time for  ={direction}");
        await SendMessageAsync(message, outdialRequest: true).ConfigureAwait(false);

    }

    public async Task GetCallHistory()
    {

        // The method takes no arguments, so every request carries a fromDate of 0 that callers
        // cannot change.
        var message = new CallHistoryRequest()
        {
             fromDate= 0
        };

        _logger.Info("GET call history");
        await SendMessageAsync(message, outdialRequest: true).ConfigureAwait(false);

    }


}
