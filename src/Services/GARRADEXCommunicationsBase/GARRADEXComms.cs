namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using ZalsaTor.Interfaces;
using ZalsaTor.Models;
using ZalsaTor.Models.Data;
using System.Threading.Tasks;

/// <summary>
/// Shared base for each GP system link. Subclasses do the requests and return GARRADEXOutcome; this
/// class only holds connection settings and filters.
/// </summary>
public abstract class GARRADEXComms : ZalsaTor.Interfaces.INHSComms
{
    private string _gpSystem;
    private double _clickToDialOriginalHeight;
    private string _DetailsAPIRequest;
    private string _databaseName;
    private string _SupplierID;
    private string _environmentEndpoint;
    /// <summary>
    /// The filters are protected so subclasses can read them while building requests. They stay
    /// null until a Set method is called.
    /// </summary>
    protected PatientAlertFilter _patientAlertFilter;
    protected PatientReminderFilter _patientReminderFilter;
    /// <summary>
    /// Allergy and referral filters have no setter here, so only subclasses assign them.
    /// </summary>
    protected PatientAllergyFilter _patientAllergyFilter;
    protected PatientReferralFilter _patientReferralFilter;

    public abstract Task<GARRADEXOutcome> GetCurrentPatientIDAsync();
    public abstract Task<GARRADEXOutcome> GetMatchedPatientsAsync(string SearchString);
    public abstract Task<GARRADEXOutcome> GetPatientDemographicAsync(string patientId);
    public abstract Task<GARRADEXOutcome> InitialiseGARRADEXAsync();
    public abstract Task<GARRADEXOutcome> GetPatientAppointmentsAsync(string patientId);
    /// <summary>
    /// Logging out returns no outcome, so callers get no success flag from it.
    /// </summary>
    public abstract Task LogOutGARRADEXAsync();
    public abstract Task<GARRADEXOutcome> SwapPatientAsync(string patientID);
    /// <summary>
    /// Returns the journal directly rather than wrapped in an GARRADEXOutcome.
    /// </summary>
    public abstract Task<PatientJournal> GetPatientJournalAsync(string patientId);
    /// <summary>
    /// Checks the auth JSON and returns a bool, with no error text for the user.
    /// </summary>
    public abstract bool GARRADEXAuthDetailsObtainedCorrectly(string authDetailsJson);

    public string gpSystem
    {
        get { return _gpSystem; }
        set { _gpSystem = value;}
    }

    /// <summary>
    /// The setting is stored here only; this class does not use it.
    /// </summary>
    public double clickToDialOriginalHeight
    {
        get { return _clickToDialOriginalHeight; }
        set { _clickToDialOriginalHeight = value;}
    }

    public string DetailsAPIRequest
    {
        get { return _DetailsAPIRequest; }
        set { _DetailsAPIRequest = value;}
    }


    public string databaseName
    {
        get {  return _databaseName; }
        set { _databaseName = value;}
    }

    public string SupplierID
    {
        get { return _SupplierID; }
        set { _SupplierID = value;}
    }

    public string environmentEndpoint
    {
        get { return _environmentEndpoint; }
        set { _environmentEndpoint = value; }
    }

    /// <summary>
    /// Set the patient alert filter (with fallback to config file)
    /// </summary>
    /// <param name="filter">Filter to set</param>
    public void SetPatientAlertFilter(PatientAlertFilter filter)
    {
        // Passing null reloads the filter from configuration; a non-null filter replaces the
        // current one outright.
        _patientAlertFilter = filter ?? FilterConfigurationService.LoadPatientAlertFilter();
    }

    /// <summary>
    /// Set the patient reminder filter (with fallback to config file)
    /// </summary>
    /// <param name="filter">Filter to set</param>
    public void SetPatientReminderFilter(PatientReminderFilter filter)
    {
        // Same null fallback as the alert filter.
        _patientReminderFilter = filter ?? FilterConfigurationService.LoadPatientReminderFilter();
    }
}
