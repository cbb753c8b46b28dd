/*
 * Turns a request's numeric outcome into either success or filled-in error details on an
 * EmisOutcome. CompleteErrorDetailsIfAny takes a caller-chosen error as it stands, or else asks
 * the parser that matches the request type for one. It then builds the details through
 * CreateErrorDetailsBasedOnErrorType, which pairs the type with its user message.
 * DisplayErrorsIfAny later puts that message on a label and logs the raw EMIS text. The class
 * keeps no fields, so each call depends only on its arguments.
 */
using ZalsaTor.Services.EmisCommunications.EmisErrors;

namespace ZalsaTor.Services.EmisCommunications
{
    public static class EmisErrorHandler
    {
        /// <summary>
        /// Fills in the same EmisOutcome it was given and returns it, so the caller's object
        /// changes in place. The outcome code is read only when no predefined error is passed.
        /// </summary>
        public static EmisOutcome CompleteErrorDetailsIfAny(
            Interfaces.GARRADEXRequest GARRADEXRequest,
            EmisOutcome emisOutcome, 
            int? outcome, 
            string errorDescriptionFromEmis,
            EmisErrorType predefinedError = EmisErrorType.NoError,
            string extraExplanationForUser = "")
        {
            // A predefined error wins over the outcome code. For example, MissingConnectionDetails
            // gives success false and "Connection details missing. ..." whatever the code says,
            // with the caller's extra explanation appended.
            if (predefinedError != EmisErrorType.NoError)
            {
                emisOutcome.success = false;
                emisOutcome.emisErrorDetails = CreateErrorDetailsBasedOnErrorType(predefinedError, errorDescriptionFromEmis, extraExplanationForUser);
                return emisOutcome;
            }

            // The parser may replace the caller's explanation. For InitializeWithId with outcome
            // 7, it returns UnhandledInitializationError with the explanation "7".
            var emisError = ParseErrorFromOutcome(GARRADEXRequest, outcome, extraExplanationForUser);

            // Success sets the details to null, so readers must check success before touching
            // emisErrorDetails.
            if (emisError.errorType == EmisErrorType.NoError)
            {
                emisOutcome.success = true;
                emisOutcome.emisErrorDetails = null;
            }
            else
            {
                emisOutcome.success = false;
                // The parser's explanation is used here, not the caller's, so an unknown code
                // reaches the message, e.g. "...but we don't know why. (Explanation: 7)".
                emisOutcome.emisErrorDetails = CreateErrorDetailsBasedOnErrorType(emisError.errorType, errorDescriptionFromEmis, emisError.extraExplanationForUser);
            }


            return emisOutcome;
        }

        /// <summary>
        /// Picks the parser for the request type. Each parser reads its own request's code table,
        /// so the same number can mean different things for different requests.
        /// </summary>
        private static EmisErrorTypeAndExplanation ParseErrorFromOutcome(Interfaces.GARRADEXRequest GARRADEXRequest, int? outcome, string ExtraExplanation)
        {
            EmisErrorTypeAndExplanation emisError = new EmisErrorTypeAndExplanation();
            // A request type with no case here returns a new object whose error type is the enum's
            // default and whose explanation is null; the caller's explanation is dropped.
            switch (GARRADEXRequest)
            {
                case Interfaces.GARRADEXRequest.InitializeWithId:
                    emisError = EmisErrorParser.ParseInitializationError(outcome, ExtraExplanation);
                    break;
                case Interfaces.GARRADEXRequest.SwapPatient:
                    emisError = EmisErrorParser.ParseSwapPatientError(outcome, ExtraExplanation);
                    break;
                case Interfaces.GARRADEXRequest.GetCurrentPatientID:
                    emisError = EmisErrorParser.ParseGetCurrentPatientIdError(outcome, ExtraExplanation);
                    break;
                case Interfaces.GARRADEXRequest.GetPatientDemographics:
                    emisError = EmisErrorParser.ParseGetPatientDemographicError(outcome, ExtraExplanation);
                    break;
                case Interfaces.GARRADEXRequest.GetMatchedPatients:
                    emisError = EmisErrorParser.ParseGetMatchedPatientError(outcome, ExtraExplanation);
                    break;
                case Interfaces.GARRADEXRequest.GetPatientAppointments:
                    emisError = EmisErrorParser.ParseGetPatientAppointmentsError(outcome, ExtraExplanation);
                    break;
                case Interfaces.GARRADEXRequest.LogoutGARRADEX:
                    emisError = EmisErrorParser.ParseLogOutError(outcome, ExtraExplanation);
                    break;
            }

            return emisError;
        }

        /// <summary>
        /// Sets the type and its user text together, so errorDescriptionForUser matches errorType;
        /// the EMIS text is stored unchanged for logging.
        /// </summary>
        public static EmisErrorDetails CreateErrorDetailsBasedOnErrorType(
            EmisErrorType emisErrorType, 
            string errorDescriptionFromEmis, 
            string extraExplanationForUser = "")
        {
            return new EmisErrorDetails
            {
                errorType = emisErrorType,
                errorDescriptionForUser = ParseErrorTypeToErrorDescriptionForUser(emisErrorType, extraExplanationForUser),
                errorDescriptionFromEmis = errorDescriptionFromEmis,
            };
        }

        /// <summary>
        /// Maps a type to fixed user text, then adds the explanation. Types with no case, such as
        /// the technical errors, GetPatientDemographicPatientNotFound or
        /// GetPatientAppointmentsFailed, fall to the generic default text.
        /// </summary>
        public static string ParseErrorTypeToErrorDescriptionForUser(
            EmisErrorType emisErrorType,
            string extraExplanationForUser = "")
        {
            string errorDescriptionForUser;

            // Several types share text. AbsentServerOrIncorrectDetails and UnmatchedSupplierId
            // give the same server message. The three access-denied types share the
            // EmisWeb-not-running message with SwapPatientEmisWebNotRunning.
            switch (emisErrorType)
            {
                case EmisErrorType.MissingConnectionDetails:
                    errorDescriptionForUser = "Connection details missing. Please check Settings before requesting GARRADEX submission";
                    break;
                case EmisErrorType.NotLoggedInToEmis:
                    errorDescriptionForUser = "You are not currently logged into EMIS. Please log in and try again";
                    break;
                case EmisErrorType.GenericInitializationError:
                    errorDescriptionForUser = "Oops! Something's gone wrong with logging into GARRADEX, but we don't know why";
                    break;
                case EmisErrorType.AbsentServerOrIncorrectDetails:
                    errorDescriptionForUser = "We couldn't find the EmisWeb server. Please ensure that EmisWeb is open before performing other actions. If you have entered your credentials manually, please double check them.";
                    break;
                case EmisErrorType.UnmatchedSupplierId:
                    errorDescriptionForUser = "We couldn't find the EmisWeb server. Please ensure that EmisWeb is open before performing other actions. If you have entered your credentials manually, please double check them.";
                    break;
                case EmisErrorType.UnhandledInitializationError:
                    errorDescriptionForUser = "Oops! Something's gone wrong with logging into GARRADEX, but we don't know why.";
                    break;
                case EmisErrorType.SwapPatientFailed:
                    errorDescriptionForUser = "You are currently logged in. However, we could not establish a link to EmisWeb. Please make sure EmisWeb is open and try again";
                    break;
                case EmisErrorType.NoPatientsFound:
                    errorDescriptionForUser = "No patients found in GARRADEX";
                    break;
                case EmisErrorType.NoAppointmentsFound:
                    errorDescriptionForUser = "No appointments found in GARRADEX";
                    break;
                case EmisErrorType.GetCurrentPatientAccessDenied:
                case EmisErrorType.GetPatientDemographicAccessDenied:
                case EmisErrorType.GetMatchedPatientAccessDenied:
                case EmisErrorType.SwapPatientEmisWebNotRunning:
                    errorDescriptionForUser = "You are currently logged in, but EmisWeb is not running. Please make sure EmisWeb is open and try again";
                    break;
                default:
                    errorDescriptionForUser = "Oops! Something's gone wrong, but we don't know why";
                    break;
            }

            // The explanation is appended only when non-empty. With "42" the result ends in "
            // (Explanation: 42)". A null explanation is not equal to Empty and would also be
            // appended.
            if (extraExplanationForUser != string.Empty)
            {
                return errorDescriptionForUser + $" (Explanation: {extraExplanationForUser})";
            }
            else
            {
                return errorDescriptionForUser;
            }
        }

        /// <summary>
        /// Shows the user message on the label and sends the raw EMIS text to Logger.StoreLog under
        /// LoggingEventFrom.GARRADEX.
        /// </summary>
        public static void DisplayErrorsIfAny(EmisOutcome emisOutcome, Microsoft.UI.Xaml.Controls.TextBlock errorLabel, NLog.ILogger Log)
        {
            // Success blanks the label, so a message from an earlier failure does not stay on
            // screen.
            if (emisOutcome.success == true)
            {
                errorLabel.Text = string.Empty;
                return;
            }

            // Details are read without a null check; each failure path in
            // CompleteErrorDetailsIfAny sets them to a new object.
            errorLabel.Text = emisOutcome.emisErrorDetails.errorDescriptionForUser;
            Logger.StoreLog(emisOutcome.emisErrorDetails.errorDescriptionFromEmis, LoggingEventFrom.GARRADEX);
        }
    }
}
