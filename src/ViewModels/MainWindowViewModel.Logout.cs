using ZalsaTor.Enums;
using ZalsaTor.Models;
using ZalsaTor.Services.ConnectionStatus;
using System.ComponentModel;
using System.Threading;

namespace ZalsaTor.ViewModels;

public partial class MainWindowViewModel : INotifyPropertyChanged, IDisposable
{
    private int _reconnectState;
    private bool _startingService;

    /// <summary>
    /// Unregisters from stats, clears local session state, then signs out of each remote service in
    /// turn; each sign-out has its own catch so one failure never stops the others or the return to
    /// the login page.
    /// </summary>
    public async Task Logout()
    {
        // An empty agent list unsubscribes from stats. A failure is only logged, and logout
        // continues.
        var statsRegister = new Models.Data.StatsRegister
        {
            type = "request",
            agents = Array.Empty<long>()
        };
        var unregistered = await _webSocketCommander.SendMessageAsyncLogout(statsRegister, true);
        if (unregistered == true)
        {
            logger.Info("Successfully unregistered with server");
        }
        else
        {
            logger.Warn("Failed to unregister with server");
        }

        this.ClearSessionContactMethodOverride();
        // Cancelled before the reconnect flag is reset so an in-flight operation cannot restart a
        // reconnect after logout.
        this.CancelPendingOperations();
        // Volatile write because the reconnect state may be read from other threads.
        Volatile.Write(ref this._reconnectState, 0);
        this.IsConnected = false;
        this.ConnectionStatus =
            l.ls(599733640);
        this.LoginTime = new DateTime?();
        this.Agent = null;
        this.Call = null;
        this.Patient = null;
        this.horizonConnected = new bool?();
        this.gpConnected = new bool?();
        this.ErrorMessage = null;
        this.ErrorMessageGARRADEX = null;
        try
        {
            logger.Info(
                l.ls(599733677));
            // Logging out is a final disconnect: it clears the reconnect credentials.
            await this._webSocketService.DisconnectAsync(true);
        }
        catch (Exception ex)
        {
            logger.Warn(
                l.ls(599733619) + ex.Message, ex);
        }

        try
        {
            await this._callService.StopService();
        }
        catch (Exception ex)
        {
            logger.Warn(
                l.ls(599733518) + ex.Message, ex);
        }

        try
        {
            await this._garradexComms.LogOutGARRADEXAsync();
        }
        catch (Exception ex)
        {
            logger.Warn(
                l.ls(599722692) + ex.Message, ex);
        }
        this._connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.None);
        this._connectionStatusManager.GARRADEXConnectionStatusChanged(GARRADEXConnectionStatus.NotStarted);
        this.NavigateToPage(PageType.Login);
    }

    /// <summary>
    /// Starts the softphone key service only for WebRTC agents and stops it for any other contact
    /// method, including when no agent is set.
    /// </summary>
    private async Task toggleStartUpService()
    {
        if (this.Agent?.ContactMethod == Enums.ContactMethod.WEB_RTC)
        {
            // The _startingService flag blocks a second start while an earlier one is still
            // awaiting; finally always clears it, even when start fails.
            if (!this._callService.IsActive && !this._startingService)
            {
                this._startingService = true;
                // Set before StartService so the first incoming call already uses the agent's
                // setting; no agent means no auto-answer.
                this._callService.AutoAnswerIncomingCalls = this.Agent?.AutoAnswer ?? false;
                try
                {
                    bool preferThisWebRtcClient = await this.PerformCallCapabilitiesSetup();
                    await this._callService.StartService(preferThisWebRtcClient);
                }
                catch (Exception ex)
                {
                    MainWindowViewModel.logger.Error(l.ls(599722068) + ex.Message, ex);
                }
                finally
                {
                    this._startingService = false;
                }
            }
        }
        else
        {
            try
            {
                if (this._callService.IsActive)
                    await this._callService.StopService();
            }
            catch (Exception ex)
            {
                MainWindowViewModel.logger.Error(l.ls(599722104) + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Stops the work that runs in the background for the session: the history polling and a
    /// login waiting for a contact-method choice.
    /// </summary>
    private void CancelPendingOperations()
    {
        this._presenceCts.Cancel();
        this._startupLoginCts?.Cancel();
        this._loginContactMethodCountdownCts?.Cancel();
    }

    private async Task MuteMicrophone()
    {
        if (this.Call == null)
            return;

        // Sends the inverse of the current mute state and keeps it, so each press toggles it.
        await this._webSocketCommander.SendToggleMuteCallAsync(!this.Call.Mute, this.Call.incomingCallId);
        ToggleMute();
    }
}
