namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using Microsoft.UI.Xaml.Controls;

/// <summary>
/// Shows an outcome on screen and writes it to the log.
/// </summary>
internal class GARRADEXErrors
{
    public GARRADEXErrors() { }

    /// <summary>
    /// Check if an error has occured. If there has then display a message to the user and store in the log what this error is
    /// </summary>
    public static void DisplayErrorsIfAny(GARRADEXOutcome garradexOutcome, TextBlock errorLabel, NLog.ILogger Log )
    {
        // On success the label is cleared, so an older error does not stay on screen.
        if (garradexOutcome.success) // No error has occured
        {
            errorLabel.Text = string.Empty;
            return;
        }

        // error has occured so tell the user
        errorLabel.Text = garradexOutcome.extraExplanationForUser;

        // Log that this error has occured
        Logger.StoreLog ( garradexOutcome.errorDescriptionFromGARRADEX, LoggingEventFrom.GARRADEX );
    }


}
