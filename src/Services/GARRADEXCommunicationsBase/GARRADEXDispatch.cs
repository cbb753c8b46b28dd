namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using ZalsaTor.Interfaces;
using ZalsaTor.Models.Data;

/// <summary>
/// The single INHSComms of the Dispatch channel. Which GP system a surgery uses is known only once
/// its connection details arrive after login, each system's from its own path: the systems are
/// asked in turn, and the one that accepts its details gets every later call. Until then the
/// system to ask answers, the first one at the start.
/// </summary>
public class GARRADEXDispatch : INHSComms
{
    private readonly List<INHSComms> _systems;
    private INHSComms _comms;

    public GARRADEXDispatch(List<INHSComms> systems)
    {
        _systems = systems;
        _comms = systems[0];
    }

    /// <summary>
    /// The details come from the path of the system asked now. When it refuses them, or its path
    /// served none (null), the next system is asked next.
    /// </summary>
    public bool GARRADEXAuthDetailsObtainedCorrectly(string? authDetailsJson)
    {
        if (authDetailsJson != null && _comms.GARRADEXAuthDetailsObtainedCorrectly(authDetailsJson))
        {
            return true;
        }
        _comms = _systems[(_systems.IndexOf(_comms) + 1) % _systems.Count];
        return false;
    }

    public double clickToDialOriginalHeight { get => _comms.clickToDialOriginalHeight; set => _comms.clickToDialOriginalHeight = value; }
    public string gpSystem { get => _comms.gpSystem; set => _comms.gpSystem = value; }
    public string DetailsAPIRequest { get => _comms.DetailsAPIRequest; set => _comms.DetailsAPIRequest = value; }
    public string databaseName { get => _comms.databaseName; set => _comms.databaseName = value; }
    public string SupplierID { get => _comms.SupplierID; set => _comms.SupplierID = value; }
    public string environmentEndpoint { get => _comms.environmentEndpoint; set => _comms.environmentEndpoint = value; }

    public Task<GARRADEXOutcome> GetCurrentPatientIDAsync() => _comms.GetCurrentPatientIDAsync();
    public Task<GARRADEXOutcome> GetMatchedPatientsAsync(string SearchString) => _comms.GetMatchedPatientsAsync(SearchString);
    public Task<GARRADEXOutcome> GetPatientDemographicAsync(string patientId) => _comms.GetPatientDemographicAsync(patientId);
    public Task<GARRADEXOutcome> InitialiseGARRADEXAsync() => _comms.InitialiseGARRADEXAsync();
    public Task<GARRADEXOutcome> GetPatientAppointmentsAsync(string patientId) => _comms.GetPatientAppointmentsAsync(patientId);
    public Task LogOutGARRADEXAsync() => _comms.LogOutGARRADEXAsync();
    public Task<GARRADEXOutcome> SwapPatientAsync(string patientID) => _comms.SwapPatientAsync(patientID);
    public Task<PatientJournal?> GetPatientJournalAsync(string patientId) => _comms.GetPatientJournalAsync(patientId);
}
