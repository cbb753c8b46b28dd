/*
 * Maps the integer outcome of each GARRADEX request to an error type plus the explanation to show.
 * Each request has its own table of private code constants. Each parse method starts from NoError
 * and sets a specific type for known failure codes. For an unlisted code, it picks an "unhandled"
 * type and replaces the explanation with the code's text. The methods are static and keep no
 * state; EmisErrorHandler chooses which one to call from the request type.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Services.EmisCommunications.EmisErrors
{
    public static class EmisErrorParser
    {
        /// <summary>
        /// Initialization reports success as 4, while the other tables here use 1. The remaining
        /// codes each pick a specific failure.
        /// </summary>
        private const int InitializationSuccess = 4;
        private const int InitializationError = -1;
        private const int InitializationNotLoggedInToEmis = 1;
        private const int InitializationAbsentServer = 2;
        private const int InitializationUnmatchedSupplierId = 3;

        /// <summary>
        /// For the current-patient request, 3 also counts as success below, so having no selected
        /// patient is not an error.
        /// </summary>
        private const int GetCurrentPatientSuccess = 1;
        private const int GetCurrentPatientNoPatient = 3;
        private const int GetCurrentPatientTechnicalError = -1;
        private const int GetCurrentPatientAccessDenied = 2;

        /// <summary>
        /// Here 3 is a failure (patient not found), unlike in the current-patient table.
        /// </summary>
        private const int GetPatientDemographicSuccess = 1;
        private const int GetPatientDemographicTechnicalError = -1;
        private const int GetPatientDemographicAccessDenied = 2;
        private const int GetPatientDemographicPatientNotFound = 3;

        /// <summary>
        /// Here 3 maps to NoPatientsFound, which has its own user message.
        /// </summary>
        private const int GetMatchedPatientSuccess = 1;
        private const int GetMatchedPatientTechnicalError = -1;
        private const int GetMatchedPatientAccessDenied = 2;
        private const int GetMatchedPatientNoPatient = 3;

        /// <summary>
        /// Swap has no code 2, so a 2 falls to the default branch below.
        /// </summary>
        private const int SwapPatientRecordSuccess = 1;
        private const int SwapPatientRecordError = -1;
        private const int SwapPatientRecordEmisWebNotRunning = 3;

        /// <summary>
        /// Example: outcome 2 gives AbsentServerOrIncorrectDetails and keeps the caller's
        /// explanation; outcome 9 gives UnhandledInitializationError with the explanation "9".
        /// </summary>
        public static EmisErrorTypeAndExplanation ParseInitializationError(int? outcome, string extraExplanationForUser)
        {
            // Built empty and filled at the end from emisError and the possibly replaced
            // explanation.
            EmisErrorTypeAndExplanation emisErrorTypeAndExplanation = new EmisErrorTypeAndExplanation();

            EmisErrorType emisError = EmisErrorType.NoError;

            // A null outcome matches none of the constant cases and lands in default.
            switch (outcome)
            {
                case InitializationSuccess:
                    break;
                case InitializationError:
                    emisError = EmisErrorType.GenericInitializationError;
                    break;
                case InitializationNotLoggedInToEmis:
                    emisError = EmisErrorType.NotLoggedInToEmis;
                    break;
                case InitializationAbsentServer:
                    emisError = EmisErrorType.AbsentServerOrIncorrectDetails;
                    break;
                case InitializationUnmatchedSupplierId:
                    emisError = EmisErrorType.UnmatchedSupplierId;
                    break;
                // The code text replaces whatever explanation the caller passed, so the user
                // message shows the raw number.
                default:
                    emisError = EmisErrorType.UnhandledInitializationError;
                    extraExplanationForUser = outcome.ToString();
                    break;
            }

            emisErrorTypeAndExplanation.errorType = emisError;
            emisErrorTypeAndExplanation.extraExplanationForUser = extraExplanationForUser;

            return emisErrorTypeAndExplanation;
        }

        /// <summary>
        /// Success and no-patient both return NoError, so the returned object cannot tell them
        /// apart.
        /// </summary>
        public static EmisErrorTypeAndExplanation ParseGetCurrentPatientIdError(int? outcome, string extraExplanationForUser)
        {
            EmisErrorTypeAndExplanation emisErrorTypeAndExplanation = new EmisErrorTypeAndExplanation();
            
            EmisErrorType emisError = EmisErrorType.NoError;

            switch (outcome)
            {
                case GetCurrentPatientSuccess:
                    break;
                // Leaves emisError at NoError.
                case GetCurrentPatientNoPatient:
                    break;
                case GetCurrentPatientTechnicalError:
                    emisError = EmisErrorType.GetCurrentPatientTechnicalError;
                    break;
                // Maps to a type that shares the EmisWeb-not-running user message.
                case GetCurrentPatientAccessDenied:
                    emisError = EmisErrorType.GetCurrentPatientAccessDenied;
                    break;
                default:
                    emisError = EmisErrorType.UnhandledGetCurrentPatientError;
                    extraExplanationForUser = outcome.ToString();
                    break;
            }
            
            emisErrorTypeAndExplanation.errorType = emisError;
            emisErrorTypeAndExplanation.extraExplanationForUser = extraExplanationForUser;
            return emisErrorTypeAndExplanation;
        }

        /// <summary>
        /// Example: outcome 3 gives GetPatientDemographicPatientNotFound. The user-message switch
        /// has no case for it, so the user sees the generic text.
        /// </summary>
        public static EmisErrorTypeAndExplanation ParseGetPatientDemographicError(int? outcome, string extraExplanationForUser)
        {
            EmisErrorTypeAndExplanation emisErrorTypeAndExplanation = new EmisErrorTypeAndExplanation();

            EmisErrorType emisError = EmisErrorType.NoError;

            switch (outcome)
            {
                case GetPatientDemographicSuccess:
                    break;
                case GetPatientDemographicTechnicalError:
                    emisError = EmisErrorType.GetPatientDemographicTechnicalError;
                    break;
                case GetPatientDemographicAccessDenied:
                    emisError = EmisErrorType.GetPatientDemographicAccessDenied;
                    break;
                case GetPatientDemographicPatientNotFound:
                    emisError = EmisErrorType.GetPatientDemographicPatientNotFound;
                    break;
                default:
                    emisError = EmisErrorType.UnhandledGetPatientDemographicError;
                    extraExplanationForUser = outcome.ToString();
                    break;
            }

            emisErrorTypeAndExplanation.errorType = emisError;
            emisErrorTypeAndExplanation.extraExplanationForUser = extraExplanationForUser;
            return emisErrorTypeAndExplanation;
        }

        /// <summary>
        /// Outcome 3 gives NoPatientsFound, shown as "No patients found in GARRADEX". Outcome -1
        /// gives a technical error with the generic message.
        /// </summary>
        public static EmisErrorTypeAndExplanation ParseGetMatchedPatientError(int? outcome, string extraExplanationForUser)
        {
            EmisErrorTypeAndExplanation emisErrorTypeAndExplanation = new EmisErrorTypeAndExplanation();
            
            EmisErrorType emisError = EmisErrorType.NoError;

            switch (outcome)
            {
                case GetMatchedPatientSuccess:
                    break;
                case GetMatchedPatientTechnicalError:
                    emisError = EmisErrorType.GetMatchedPatientTechnicalError;
                    break;
                case GetMatchedPatientAccessDenied:
                    emisError = EmisErrorType.GetMatchedPatientAccessDenied;
                    break;
                case GetMatchedPatientNoPatient:
                    emisError = EmisErrorType.NoPatientsFound;
                    break;
                default:
                    emisError = EmisErrorType.UnhandledGetMatchedPatientError;
                    extraExplanationForUser = outcome.ToString();
                    break;
            }

            emisErrorTypeAndExplanation.errorType = emisError;
            emisErrorTypeAndExplanation.extraExplanationForUser = extraExplanationForUser;
            return emisErrorTypeAndExplanation;
        }

        /// <summary>
        /// Example: outcome 3 gives SwapPatientEmisWebNotRunning. Any unlisted code, say 5, gives
        /// UnhandledInitializationError with the explanation "5", so the user sees the logging-in
        /// message followed by "(Explanation: 5)".
        /// </summary>
        public static EmisErrorTypeAndExplanation ParseSwapPatientError(int? outcome, string extraExplanationForUser)
        {
            EmisErrorTypeAndExplanation emisErrorTypeAndExplanation = new EmisErrorTypeAndExplanation();

            EmisErrorType emisError = EmisErrorType.NoError;

            switch (outcome)
            {
                case SwapPatientRecordSuccess:
                    break;
                case SwapPatientRecordError:
                    emisError = EmisErrorType.SwapPatientFailed;
                    break;
                case SwapPatientRecordEmisWebNotRunning:
                    emisError = EmisErrorType.SwapPatientEmisWebNotRunning;
                    break;
                default:
                    emisError = EmisErrorType.UnhandledInitializationError;
                    extraExplanationForUser = outcome.ToString();
                    break;
            }

            emisErrorTypeAndExplanation.errorType = emisError;
            emisErrorTypeAndExplanation.extraExplanationForUser = extraExplanationForUser;

            return emisErrorTypeAndExplanation;
        }

        /// <summary>
        /// Appointments use the standard outcome codes; no result (an empty window) gets its own
        /// user message, like an empty search.
        /// </summary>
        public static EmisErrorTypeAndExplanation ParseGetPatientAppointmentsError(int? outcome, string extraExplanationForUser)
        {
            // Unlike the other parsers, this one takes its codes from the shared
            // EmisOutcomeValues, and it reports every failure as one type.
            EmisErrorTypeAndExplanation emisErrorTypeAndExplanation = new EmisErrorTypeAndExplanation();

            EmisErrorType emisError = EmisErrorType.NoError;

            switch (outcome)
            {
                case EmisOutcomeValues.Success:
                    break;
                case EmisOutcomeValues.NoResult:
                    emisError = EmisErrorType.NoAppointmentsFound;
                    break;
                // Any code other than success or no result, null included, becomes
                // GetPatientAppointmentsFailed with the code as explanation. That type has no case
                // in the user-message switch, so the text is the generic one.
                default:
                    emisError = EmisErrorType.GetPatientAppointmentsFailed;
                    extraExplanationForUser = outcome.ToString();
                    break;
            }

            emisErrorTypeAndExplanation.errorType = emisError;
            emisErrorTypeAndExplanation.extraExplanationForUser = extraExplanationForUser;
            return emisErrorTypeAndExplanation;
        }

        /// <summary>
        /// The outcome is ignored: log out always reports NoError and passes the caller's
        /// explanation through unchanged.
        /// </summary>
        public static EmisErrorTypeAndExplanation ParseLogOutError(int? outcome, string extraExplanationForUser)
        {
            return new EmisErrorTypeAndExplanation { errorType = EmisErrorType.NoError, extraExplanationForUser = extraExplanationForUser };
        }
    }
}
