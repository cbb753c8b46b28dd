namespace ZalsaTor.Interfaces;

public interface IEmisPatientAccessProvider
{
    /// <summary>
    /// One call returns every intermediate EMIS result from initialisation as a tuple, so callers
    /// can inspect each step; patientIdResult is the only plain string in it.
    /// </summary>
    public Task<(dynamic? InitializeWithID, dynamic? GpDetails, dynamic? GetSiteLogoUrl, dynamic? GetSessionParameter, dynamic? GetSiteDetails, dynamic? GetRecentlyAccessedPatientSummaryCodedDataByIDPersistSessionData, string patientIdResult)> InitializeWithIDAsync(int applicationType, string environmentEndpoint, string uci, string volumeGroup, string databaseName, string supplierID);

    /// <summary>
    /// Each lookup returns the raw dynamic data from every EMIS call it makes, so a caller can tell
    /// which step failed.
    /// </summary>
    Task<(int PatientID, dynamic? PinData, dynamic? GetCurrentPatientParamData)> GetCurrentPatientIdAsync(string sessionID);
    Task<(dynamic? GetPatientParam, dynamic? PinData, dynamic? PatientDemosData)> GetPatientDemographicsAsync(string sessionID, int patientId);
    Task<(dynamic? GetMatchPatients, dynamic? PinData, dynamic? MatchPatientData)> GetMatchedPatientAsync(string sessionID, string searchString);
    Task<(dynamic? SwapPatientData, dynamic? GetSiteDetailsData)> SwapPatientAsync(string sessionID, int patientID);
    Task<(dynamic? PatientAppointments, dynamic? PinData, dynamic? GetCurrentPatient)> GetPatientAppointmentsAsync(string sessionId, string patientId, string startDate, string endDate);
    Task<(dynamic? GetPatientParam, dynamic? PinData, dynamic? PatientRecordData)> GetPatientCodedRecordAsync(string sessionID, int patientId);
    Task<(dynamic? ReleaseSessionData, dynamic? LogoutData)> LogoutAsync();
}
