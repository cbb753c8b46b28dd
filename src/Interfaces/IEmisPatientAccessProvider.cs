namespace ZalsaTor.Interfaces;

public interface IEmisPatientAccessProvider
{
    /// <summary>
    /// One call returns every intermediate EMIS result from initialisation as a tuple, so callers
    /// can inspect each step; SessionID is the only plain string in it.
    /// </summary>
    public Task<(dynamic? Cdb, dynamic? ProductName, dynamic? Version, dynamic? LoginID, dynamic? Error, dynamic? Outcome, string SessionID)> InitializeWithIDAsync(int applicationType, string environmentEndpoint, string uci, string volumeGroup, string databaseName, string supplierID);

    /// <summary>
    /// Each lookup returns the raw dynamic data from every EMIS call it makes, so a caller can tell
    /// which step failed.
    /// </summary>
    Task<(int PatientID, dynamic? Error, dynamic? Outcome)> GetCurrentPatientIdAsync(string sessionID);
    Task<(dynamic? DemographicRecord, dynamic? Error, dynamic? Outcome)> GetPatientDemographicsAsync(string sessionID, int patientId);
    Task<(dynamic? Matches, dynamic? Error, dynamic? Outcome)> GetMatchedPatientAsync(string sessionID, string searchString);
    Task<(dynamic? Error, dynamic? Outcome)> SwapPatientAsync(string sessionID, int patientID);
    Task<(dynamic? Appointments, dynamic? Error, dynamic? Outcome)> GetPatientAppointmentsAsync(string sessionId, string patientId, string startDate, string endDate);
    Task<(dynamic? MedicalRecord, dynamic? Error, dynamic? Outcome)> GetPatientCodedRecordAsync(string sessionID, int patientId);
    Task<(dynamic? ReleaseSessionData, dynamic? LogoutData)> LogoutAsync();
}
