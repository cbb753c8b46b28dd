using ZalsaTor.Models.Data;
using ZalsaTor.Services.GARRADEXCommunicationsBase;
using Newtonsoft.Json;

namespace ZalsaTor.Interfaces;

// These enum must match with the enums in Common.cs of ZalsaTorCommunicator
public enum GARRADEXRequest
{
    /// <summary>
    /// The members must stay in this order and match the matching enum of the communicator process,
    /// because both sides have to agree on each value.
    /// </summary>
    InitializeWithId,
    GetCurrentPatientID,
    GetPatientDemographics,
    GetMatchedPatients,
    GetPatientAppointments,
    SwapPatient,
    LogoutGARRADEX
}

public interface INHSComms
{
    /// <summary>
    /// Shared session state for the clinical-system link; the lower-case names are kept as they
    /// stand because callers bind to them.
    /// </summary>
    double clickToDialOriginalHeight { get; set; }
    string gpSystem { get; set; }
    string DetailsAPIRequest { get; set; }
    string databaseName { get; set; }
    string SupplierID { get; set; }
    string environmentEndpoint { get; set; }

    /// <summary>
    /// Retrieves the identifier of the patient whose record is currently active (open) in the GARRADEX system.
    /// </summary>
    /// <remarks>Returns immediately without calling EMIS if the system is not logged in.</remarks>
    /// <returns>A GARRADEXOutcome containing the patient identifier</returns>
    Task<GARRADEXOutcome> GetCurrentPatientIDAsync();

    /// <summary>
    /// Searches for patients whose details match the specified search string.
    /// </summary>
    /// <remarks>The search string may need to follow a specific format (such as GARRADEX number or name pattern)
    /// depending on the implementation. If the system is not currently logged in, the method returns a failure
    /// status.</remarks>
    /// <param name="SearchString">The search criteria used to identify matching patients, such as a patient's name, GARRADEX number, or other unique
    /// identifier.</param>
    /// <returns>A <see cref="GARRADEXOutcome"/> containing the matching patient list if successful, or details of the failure if the search could not be performed.
    /// </returns>
    Task<GARRADEXOutcome> GetMatchedPatientsAsync(string SearchString);

    /// <summary>
    /// Asynchronously retrieves demographic information for the patient with the specified identifier.
    /// </summary>
    /// <remarks>If the caller is not logged in, the method returns immediately with failure status.</remarks>
    /// <param name="patientId">The unique identifier of the patient whose demographic information is to be retrieved. Cannot be null or empty.</param>
    /// <returns>A <see cref="GARRADEXOutcome"/> containing the patient's demographic information if successful, or details of the failure if the retrieval could not be performed.</returns>
    Task<GARRADEXOutcome> GetPatientDemographicAsync(string patientId);

    /// <summary>
    /// Initializes communication with the GARRADEX system asynchronously.
    /// </summary>
    /// <remarks>Call this method before performing any operations that require communication with the GARRADEX
    /// system. The returned outcome object provides details about the initialization result, which may include success,
    /// warnings, or error information. This method is typically called during application startup or before the first
    /// GARRADEX-related operation.</remarks>
    /// <returns>A Task that represents the asynchronous initialization operation. The result of the task contains a GARRADEXOutcome
    /// indicating the outcome of the initialization, including any relevant status or error details.</returns>
    Task<GARRADEXOutcome> InitialiseGARRADEXAsync();

    /// <summary>
    /// Asynchronously retrieves the list of appointments for the specified patient.
    /// </summary>
    /// <remarks>If the caller is not logged in, the method returns a failure outcome. If the patient does not
    /// exist, the returned GARRADEXOutcome will indicate an error.</remarks>
    /// <param name="patientId">The unique identifier of the patient whose appointments are to be retrieved. Cannot be null, empty, or consist
    /// only of whitespace.</param>
    /// <returns>A <see cref="GARRADEXOutcome"/> containing appointment information for the specified patient if successful, or
    /// details of the failure if the operation could not be completed.</returns>
    Task<GARRADEXOutcome> GetPatientAppointmentsAsync(string patientId);

    /// <summary>
    /// Asynchronously logs out the GARRADEX connection and releases any associated resources.
    /// </summary>
    /// <remarks>After calling this method, the GARRADEX connection will be closed and cannot be used until it is
    /// reinitialized. It is recommended to call this method when the application is shutting down or when the GARRADEX
    /// connection is no longer required.</remarks>
    /// <returns>A task that represents the asynchronous logout operation.</returns>
    Task LogOutGARRADEXAsync();

    /// <summary>
    /// Swaps the patient associated with the current session to the specified patient ID asynchronously.
    /// </summary>
    /// <remarks>Call this method to change the patient context for subsequent operations in the session.
    /// After swapping, all actions will be performed for the newly specified patient. This method does not check if you are already in the correct patient ID.</remarks>
    /// <param name="patientID">The unique identifier of the patient to which the session should be switched. Must be a valid, non-null,
    /// non-empty string.</param>
    /// <returns>A <see cref="GARRADEXOutcome"/> containing the result of the patient swap operation.</returns>
    Task<GARRADEXOutcome> SwapPatientAsync(string patientID);

    /// <summary>
    /// Asynchronously retrieves the current clinical record journal for the specified patient.
    /// </summary>
    /// <param name="patientId">The unique identifier of the patient whose journal is to be retrieved. Cannot be null or empty.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the patient's journal if found; otherwise, returns an error no journal exists.</returns>
    Task<PatientJournal?> GetPatientJournalAsync(string patientId);

    /// <summary>
    /// Verifies if the JSON object obtained from GARRADEX after initializing holds the correct data.
    /// </summary>
    /// <param name="authDetailsJson">The JSON string object returned from GARRADEX communicator.</param>
    /// <returns>A boolean reflecting if the authorization details are correct.</returns>
    bool GARRADEXAuthDetailsObtainedCorrectly(string? authDetailsJson);
}
