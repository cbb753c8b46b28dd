using System.Linq;

namespace ZalsaTor.Services.EmisCommunications;

/// <summary>
/// Error kinds from EMIS operations; the names are grouped by the call that raises them.
/// </summary>
public enum EmisErrorType
{
    NoError,
    MissingConnectionDetails,
    /// <summary>
    /// Logged out from clinical system but another API call performed
    /// </summary>
    NotLoggedInToEmis,
    /// <summary>
    /// The error result codes weren't matched by InitializeWithID in the global.arpx API docs, this indicates an error at application level
    /// </summary>
    GenericInitializationError,
    /// <summary>
    /// An issue we've seen is EMIS sometimes wants the supplier ID and uci option instead of the server and database, so our best guess is the server or database (or both) are missing or incorrect.
    /// </summary>
    AbsentServerOrIncorrectDetails,
    /// <summary>
    /// In the process of InitializeWithID the EMIS API form OtherErrorMessage saying the service supplier ID doesn't match the database/server details provided (or lack thereof).
    /// </summary>
    UnmatchedSupplierId,
    /// <summary>
    /// In the process of InitializeWithID the EMIS API returned OtherErrorMessage with a successful connect
    /// </summary>
    UnhandledInitializationError,
    /// <summary>
    /// From GetCurrentPatientID the EMIS API was unable to handle the request
    /// </summary>
    GetCurrentPatientTechnicalError,
    /// <summary>
    /// From GetCurrentPatientID the EMIS API denied us from performing the change
    /// </summary>
    GetCurrentPatientAccessDenied,
    /// <summary>
    /// We received an unknown error from GetCurrentPatientID
    /// </summary>
    UnhandledGetCurrentPatientError,
    /// <summary>
    /// Technical error from EMIS API when getting patient demographics
    /// </summary>
    GetPatientDemographicTechnicalError,

    /// <summary>
    /// Retrieve patient is not allowed by EMIS API when getting patient demographics
    /// </summary>
    GetPatientDemographicAccessDenied,
    /// <summary>
    /// No doc comments from here on; each name gives the operation and the way it failed.
    /// </summary>
    GetPatientDemographicPatientNotFound,
    UnhandledGetPatientDemographicError,
    GetMatchedPatientTechnicalError,
    GetMatchedPatientAccessDenied,
    UnhandledGetMatchedPatientError,
    /// <summary>
    /// A lookup ended on a patient marked as deceased.
    /// </summary>
    PatientIsDeceased,
    NoPatientsFound,
    NoAppointmentsFound,
    SwapPatientFailed,
    /// <summary>
    /// A swap was attempted while the clinical client was not running.
    /// </summary>
    SwapPatientEmisWebNotRunning,
    GetPatientAppointmentsFailed,
    InitializeFailed,
    GetCurrentPatientIDFailed,
    GetMatchedPatientsFailed
}
