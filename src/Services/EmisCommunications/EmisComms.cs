/*
 * Connects the app to EMIS through an injected IEmisPatientAccessProvider and reports every result
 * as a GARRADEXOutcome, or a PatientJournal for journals. GARRADEXAuthDetailsObtainedCorrectly
 * must run first: it reads the JSON auth details and an optional local database override into
 * databaseName, SupplierID and environmentEndpoint. InitialiseGARRADEXAsync uses those details to
 * open a session and stores sessionID, which every later patient call casts to string and passes
 * back to the provider. Each request method wraps its provider call in try/catch and builds an
 * EmisOutcome from the return code and message. It copies that outcome's success flag and error
 * texts onto the GARRADEXOutcome instead of throwing. XML replies are parsed by one shared
 * EmisXmlParser and copied field by field into the model types of the GARRADEXCommunicationsBase
 * namespace, and LogOutGARRADEXAsync clears the session and connection details.
 */
using ZalsaTor.Interfaces;
using ZalsaTor.Models.Data;
using ZalsaTor.Models.Responses;
using ZalsaTor.Services.EmisCommunications.EmisErrors;
using ZalsaTor.Services.GARRADEXCommunicationsBase;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Windows.Storage;
using GARRADEXOutcome = ZalsaTor.Services.GARRADEXCommunicationsBase.GARRADEXOutcome;

namespace ZalsaTor.Services.EmisCommunications;

/// <summary>
/// The EMIS implementation of GARRADEXComms. Its instance state, the session ID and three
/// connection details, is shared by all calls, so one instance serves one logged-in session at a
/// time.
/// </summary>
public class EmisComms : GARRADEXComms, INHSComms
{
    /// <summary>
    /// Every remote EMIS call goes through this provider. The parameterless constructor supplies a
    /// DefaultEmisPatientAccessProvider, and the other constructor accepts any implementation.
    /// </summary>
    private readonly IEmisPatientAccessProvider _patientAccessProvider;

    // URL & database name
    private string? _databaseName;

    /// <summary>
    ///     Supplier ID associated with the account
    /// </summary>
    private string? _supplierId;

    // URL & database name
    private string? _environmentEndpoint;

    /// <summary>
    /// Backing field for DetailsAPIRequest, which the constructor sets to Constants.EmisDetails.
    /// </summary>
    private string? _detailsApiRequest;

    /// <summary>
    /// Chains to the main constructor with the default provider, so both constructors set the same
    /// base-class fields.
    /// </summary>
    public EmisComms() : this(new DefaultEmisPatientAccessProvider())
    {
    }

    /// <summary>
    ///     this is the session ID returned for the current session
    /// </summary>
    public object sessionID = string.Empty;

    /// <summary>
    /// One parser instance is reused for demographics, patient search, appointments and coded
    /// record XML.
    /// </summary>
    private readonly EmisXmlParser _myEmisXmlParser = new();

    /// <summary>
    /// Sets the GP system name, clickToDialOriginalHeight and the details request on fields
    /// declared outside this class, so the base class sees EMIS values as soon as the object is
    /// built.
    /// </summary>
    public EmisComms(IEmisPatientAccessProvider patientAccessProvider)
    {
        _patientAccessProvider = patientAccessProvider;
        gpSystem = Strings.EMIS;
        clickToDialOriginalHeight = 320;
        DetailsAPIRequest = Constants.EmisDetails;
    }

    /// <summary>
    /// Used only by intObjToInt for conversion warnings. All other logging goes through StoreLog.
    /// </summary>
    private static readonly NLog.ILogger _logger = Logger.GenLogger;

    // just Emis comms app ID since we dont get one from the messages
    private const int AcitApiId = 2;

    /// <summary>
    /// Passed as the key argument to InitializeWithIDAsync.
    /// </summary>
    private const string AcitApiDevKey = "YOUR_ACIT_API_DEV_KEY";

    /// <summary>
    /// Reuses the same string, so InitializeWithIDAsync receives an identical value for both its
    /// key and its source arguments.
    /// </summary>
    private const string StrSource = AcitApiDevKey;

    /// <summary>
    ///     name of the database to send
    /// </summary>
    public string? databaseName
    {
        // Filled by GARRADEXAuthDetailsObtainedCorrectly, either from the local override or from
        // the payload, and set to null by LogOutGARRADEXAsync.
        get => _databaseName;
        set => _databaseName = value;
    }

    /// <summary>
    ///     supplier ID from our authorisation head
    /// </summary>
    public string? SupplierID
    {
        // Must be non-null in the auth payload for configuration to succeed, and non-empty before
        // InitialiseGARRADEXAsync will open a session.
        get => _supplierId;
        set => _supplierId = value;
    }

    /// <summary>
    ///     environment endpoint for the request
    /// </summary>
    public string? environmentEndpoint
    {
        // Passed to InitializeWithIDAsync as the endpoint to connect to. It is cleared on logout
        // along with the other connection details.
        get => _environmentEndpoint;
        set => _environmentEndpoint = value;
    }

    /// <summary>
    ///     details API request
    /// </summary>
    public string? DetailsAPIRequest
    {
        // Plain pass-through with no validation. The constructor gives it Constants.EmisDetails.
        get => _detailsApiRequest;
        set => _detailsApiRequest = value;
    }

    /// <summary>
    /// Acquires Emis comms specific properties to allow initialisation requests.
    /// 
    /// </summary>
    /// <param name="authDetailsJson">Details relayed to GARRADEX Comms.
    ///     </param>
    /// <returns>Returns true if it is configured correctly, otherwise false
    ///    </returns>
    public override bool GARRADEXAuthDetailsObtainedCorrectly(string authDetailsJson)
    {
        // Deserialize the JSON data
        var emisDetailsResponse = JsonConvert.DeserializeObject<EmisDetailsResponse>(authDetailsJson);
        // An organisation token stored in local app settings overrides the payload. The as-cast
        // yields null when the setting is missing, is not a string, or the settings store could
        // not be read.
        var databaseOveride = GetLocalSetting(Strings.EmisOrgTokenKey) as string;

        // The organisation ID may be missing only when an override exists, while supplierId and
        // environmentEndpoint must both be present. This check tests for null, so an empty
        // supplierId or endpoint passes here but is rejected later by InitialiseGARRADEXAsync.
        if ((emisDetailsResponse.emisOrganisationId == null && string.IsNullOrEmpty(databaseOveride)) 
            || emisDetailsResponse.supplierId == null || emisDetailsResponse.environmentEndpoint == null)
        {
            // null fields? user/password is wrong
            return false;
        }

        // The override takes priority. For example, override "A" with payload organisation "B"
        // gives databaseName "A". An empty or absent override gives "B".
        databaseName = !string.IsNullOrEmpty(databaseOveride)
            ? databaseOveride
            : emisDetailsResponse.emisOrganisationId;
        // Both values are stored only after validation passes, so a failed call leaves any earlier
        // details untouched.
        SupplierID = emisDetailsResponse.supplierId;
        environmentEndpoint = emisDetailsResponse.environmentEndpoint;
        return true;
    }

    /// <summary>
    ///     Obtains access to the EMIS API
    /// </summary>
    /// <returns>
    ///     Returns GARRADEX outcome object
    /// </returns>
    public override async Task<GARRADEXOutcome> InitialiseGARRADEXAsync()
    {
        // A fresh outcome is created for every call, so no error text carries over from a previous
        // attempt.
        var garradexOutcome = new GARRADEXOutcome();

        // All three details must be set, by the auth-details step, before a session is opened;
        // LogOutGARRADEXAsync clears them, so this also stops a call after logout.
        if (string.IsNullOrEmpty(SupplierID) || string.IsNullOrEmpty(environmentEndpoint) || string.IsNullOrEmpty(databaseName))
        {
            // will be the first time user using this system
            var outcome = new EmisOutcome(GARRADEXRequest.InitializeWithId, null, string.Empty, EmisErrorType.MissingConnectionDetails,  string.Empty);
            // The error wording comes from EmisOutcome's handling of MissingConnectionDetails. No
            // provider call is made on this path.
            garradexOutcome.errorDescriptionFromGARRADEX = outcome.emisErrorDetails.errorDescriptionFromEmis;
            garradexOutcome.extraExplanationForUser = outcome.emisErrorDetails.errorDescriptionForUser;
            garradexOutcome.success = false;
            return garradexOutcome;
        }

        // Of the seven values returned, only the session ID, the error details and the return code
        // are used. cdb, productName, version and loginID are discarded.
        try
        {
            // run the Emis EMIS API
            var (cdb, productName, version, loginID, errDetails, sourceAppReturnCode, sessionid) =
                await _patientAccessProvider.InitializeWithIDAsync(AcitApiId, environmentEndpoint,
                    AcitApiDevKey, StrSource, databaseName, SupplierID);

            // Stored as an object but cast to string by every later call. A non-string value would
            // raise InvalidCastException in those calls, which their catch blocks report as
            // failures.
            sessionID = sessionid;

            // process response
            var idResult = intObjToInt(sourceAppReturnCode, "ConfigId in InitialiseGARRADEX");
            // EmisOutcome decides success from the converted return code. Only the success flag is
            // taken from it here, and the error text fields keep their defaults.
            var outcome = new EmisOutcome(GARRADEXRequest.InitializeWithId, idResult, errDetails?.ToString(), EmisErrorType.NoError,  string.Empty);
            garradexOutcome.success = outcome.success;
        }
        catch (Exception e)
        {
            // Any exception from the provider or the conversion is reported as InitializeFailed,
            // carrying the exception message as the EMIS-side description.
            var outcome = new EmisOutcome(GARRADEXRequest.InitializeWithId, null, e.Message, EmisErrorType.InitializeFailed,  string.Empty);

            garradexOutcome.errorDescriptionFromGARRADEX = outcome.emisErrorDetails.errorDescriptionFromEmis;
            garradexOutcome.extraExplanationForUser = outcome.emisErrorDetails.errorDescriptionForUser;
            garradexOutcome.success = false;
        }

        return garradexOutcome;
    }

    /// <summary>
    ///     Gets the current patients ID to be used latter
    /// </summary>
    /// <returns>Patient ID number</returns>
    public override async Task<GARRADEXOutcome> GetCurrentPatientIDAsync()
    {
        // The caller reads currentPatientId from garradexData only when success is set.
        var garradexOutcome = new GARRADEXOutcome();

        try
        {
            // Uses the session stored by InitialiseGARRADEXAsync. After logout sessionID is an
            // empty string, and the provider receives that.
            var (patientId, message, retCode) =
                await _patientAccessProvider.GetCurrentPatientIdAsync((string) sessionID);
            // The reason text is used only in intObjToInt's warning log. A return code that cannot
            // be converted becomes 0.
            var idResult = intObjToInt(retCode, "ConfigId in GetPatientDemographic");

            // store what patient we are dealing with
            var outcome = new EmisOutcome(GARRADEXRequest.GetCurrentPatientID, idResult, message?.ToString(), EmisErrorType.NoError,  string.Empty);
            garradexOutcome.success = outcome.success;
            // Stored as a string because the other patient methods take the ID as a string and
            // convert it back with Utils.StringToInt32.
            garradexOutcome.garradexData.currentPatientId = patientId.ToString();
        }
        catch (Exception e)
        {
            // Exceptions become GetCurrentPatientIDFailed with the exception message, and success
            // stays false.
            var outcome = new EmisOutcome(GARRADEXRequest.GetCurrentPatientID, null, e.Message, EmisErrorType.GetCurrentPatientIDFailed,  string.Empty);

            garradexOutcome.errorDescriptionFromGARRADEX = outcome.emisErrorDetails.errorDescriptionFromEmis;
            garradexOutcome.extraExplanationForUser = outcome.emisErrorDetails.errorDescriptionForUser;
            garradexOutcome.success = false;
        }

        return garradexOutcome;
    }

    /// <summary>
    ///     Looks for the current patient demographics using present patient ID
    /// </summary>
    /// <param name="strPatientID"></param>
    /// <returns>GARRADEXOutcome containing Patient demographics</returns>
    public override async Task<GARRADEXOutcome> GetPatientDemographicAsync(string strPatientID)
    {
        var garradexOutcome = new GARRADEXOutcome();

        try
        {
            // Runs inside the try, so whatever the conversion throws is reported as a technical
            // error instead of escaping.
            var patientId = Utils.StringToInt32(strPatientID);
            // Returns the demographics XML, a message and the return code for the patient in the
            // current session.
            var (result, message, retCode) =
                await _patientAccessProvider.GetPatientDemographicsAsync((string)sessionID, patientId);
            var idResult = intObjToInt(retCode, "ConfigId in GetPatientDemographic");


            var outcome = new EmisOutcome(GARRADEXRequest.GetPatientDemographics, idResult, message?.ToString(), EmisErrorType.NoError,  string.Empty);

            // The XML is parsed before success is judged, so a malformed reply throws into the
            // catch even when the return code was good.
            var patient = _myEmisXmlParser.ParsePatientDemographicXml(result);
            // Success comes from the return code. The patient fields below are copied whatever it
            // says.
            garradexOutcome.success = outcome.success;
            // Values are copied into the outcome's existing patientRecord and its Address object,
            // field by field, rather than replacing those objects.
            garradexOutcome.garradexData.patientRecord.DBID = patient.DBID;
            garradexOutcome.garradexData.patientRecord.DateOfBirth = patient.DateOfBirth;
            garradexOutcome.garradexData.patientRecord.FirstNames = patient.FirstNames;
            garradexOutcome.garradexData.patientRecord.FamilyName = patient.FamilyName;
            garradexOutcome.garradexData.patientRecord.HomeTelephone = patient.HomeTelephone;
            garradexOutcome.garradexData.patientRecord.Mobile = patient.Mobile;
            garradexOutcome.garradexData.patientRecord.Address.HouseNameFlat = patient.Address.HouseNameFlat;
            garradexOutcome.garradexData.patientRecord.Address.Town = patient.Address.Town;
            garradexOutcome.garradexData.patientRecord.Address.Village = patient.Address.Village;
            garradexOutcome.garradexData.patientRecord.Address.County = patient.Address.County;
            garradexOutcome.garradexData.patientRecord.Address.Street = patient.Address.Street;
            garradexOutcome.garradexData.patientRecord.Address.PostCode = patient.Address.PostCode;
        }
        catch (Exception ex)
        {
            // Reported as GetPatientDemographicTechnicalError. The patient record stays as created
            // with the outcome.
            var outcome = new EmisOutcome(GARRADEXRequest.GetPatientDemographics, null, ex.Message, EmisErrorType.GetPatientDemographicTechnicalError,  string.Empty);


            garradexOutcome.errorDescriptionFromGARRADEX = outcome.emisErrorDetails.errorDescriptionFromEmis;
            garradexOutcome.extraExplanationForUser = outcome.emisErrorDetails.errorDescriptionForUser;
            garradexOutcome.success = false;
        }

        return garradexOutcome;
    }

    /// <summary>
    ///     Gets the Patient matching the search criteria.
    /// </summary>
    /// <param name="search"></param>
    /// <returns>GARRADEXOutcome containing a garradexData object with patientSearch field populated with a list of Patient objects</returns>
    public override async Task<GARRADEXOutcome> GetMatchedPatientsAsync(string search)
    {
        // Handed to ParsePatientsXml together with the XML. The loop works on whatever sequence
        // the parser returns.
        var patients = new List<Patient>();
        // Keeps the provider's message so the empty-result outcome below can reuse it after the
        // first outcome is replaced.
        object errMessage;
        var garradexOutcome = new GARRADEXOutcome();

        try
        {
            var (result, message, retCode) = await _patientAccessProvider.GetMatchedPatientAsync((string)sessionID, search);
            var idResult = intObjToInt(retCode, "ConfigId in GetPatientDemographic");

            errMessage = message;
            // This first outcome is not used for success. It is replaced only when no patients
            // survive the filter.
            var outcome = new EmisOutcome(GARRADEXRequest.GetMatchedPatients, idResult, message?.ToString(), EmisErrorType.NoError,  string.Empty);

            foreach (var patient in _myEmisXmlParser.ParsePatientsXml(patients, result))
            {
                // A patient counts as deceased only when the status code equals
                // CurrentStateValues.DEATH. A missing status, code or value counts as current.
                var patientStat = patient.CurrentStatus?.Code?.Value is CurrentStateValues.DEATH ? PatientState.Deceased : PatientState.Current;
                // Only current patients reach the search results. Deceased matches are logged by
                // DBID and left out.
                if (patientStat is PatientState.Current)
                {
                    // Builds a base-namespace Patient from the EMIS record: DBID, title, names,
                    // date of birth and the computed state.
                    garradexOutcome.garradexData.patientSearch.Add(new Services.GARRADEXCommunicationsBase.Patient(patient.DBID,  patient.Title, patient.FirstNames, patient.FamilyName,  patient.DateOfBirth, patientStat));
                }
                else
                {
                    StoreLog(Strings.PatientDeceased+ patient.DBID);
                }
            }

            // Success rests on having matches, not on the provider return code, which feeds only
            // the logged value and the empty-result check.
            garradexOutcome.success = true;
            // With no current matches, the outcome is rebuilt with NoResult, which supplies the
            // user message and the success flag. For example, a search whose only hit is deceased
            // ends here.
            if (garradexOutcome.garradexData.patientSearch.Count == 0)
            {
                idResult = EmisOutcomeValues.NoResult;
                // The cast requires the provider's message to be a string or null. Any other type
                // throws and is reported as GetMatchedPatientsFailed.
                outcome = new EmisOutcome(GARRADEXRequest.GetMatchedPatients, idResult, (string)errMessage, EmisErrorType.NoError,  string.Empty);

                garradexOutcome.errorDescriptionFromGARRADEX = outcome.emisErrorDetails.errorDescriptionFromEmis;
                garradexOutcome.extraExplanationForUser = outcome.emisErrorDetails.errorDescriptionForUser;
                garradexOutcome.success = outcome.success;
            }

            // Logs NoResult instead of the provider code when the list is empty, followed by the
            // matched patients as formatted by Utils.EditPatientsDetails.
            StoreLog(Strings.GetMatchedPatient + idResult+ Strings.MatchedPatients +
                               Utils.EditPatientsDetails(garradexOutcome.garradexData.patientSearch));

        }
        catch (Exception ex)
        {
            // Any exception, including a failed parse or cast, discards partial results in the
            // success flag, which stays false.
            var outcome = new EmisOutcome(GARRADEXRequest.GetMatchedPatients, null, ex.Message, EmisErrorType.GetMatchedPatientsFailed,  string.Empty);

            garradexOutcome.errorDescriptionFromGARRADEX = outcome.emisErrorDetails.errorDescriptionFromEmis;
            garradexOutcome.extraExplanationForUser = outcome.emisErrorDetails.errorDescriptionForUser;
            garradexOutcome.success = false;
        }

        return garradexOutcome;
    }

    /// <summary>
    ///     Selects a patient that is already in the EMIS system
    /// </summary>
    /// <param name="strPatientID"></param>
    /// <returns>GARRADEXOutcome which confirms if it was successful or not</returns>
    public override async Task<GARRADEXOutcome> SwapPatientAsync(string strPatientID)
    {
        var garradexOutcome = new GARRADEXOutcome();

        try
        {
            // Converted inside the try, so an unusable ID is reported as SwapPatientFailed.
            var patientId = Utils.StringToInt32(strPatientID);
            // Only a message and a return code come back. There is no data to copy.
            var (errMessage, sourceAppReturnCode) =
                await _patientAccessProvider.SwapPatientAsync((string)sessionID, patientId);
            var idResult = intObjToInt(sourceAppReturnCode, "ConfigId in GetPatientDemographic");

            // The outcome decides success from the return code.
            var outcome = new EmisOutcome(GARRADEXRequest.SwapPatient, idResult, errMessage?.ToString(), EmisErrorType.NoError,  string.Empty);
            garradexOutcome.success = outcome.success;
            // Error texts are copied even on success, using null-conditional access in case
            // EmisOutcome provides no error details.
            garradexOutcome.errorDescriptionFromGARRADEX = outcome.emisErrorDetails?.errorDescriptionFromEmis;
            garradexOutcome.extraExplanationForUser = outcome.emisErrorDetails?.errorDescriptionForUser;
        }
        catch (Exception ex)
        {
            // Exceptions are reported as SwapPatientFailed with the exception message.
            var outcome = new EmisOutcome(GARRADEXRequest.SwapPatient, null, ex.Message, EmisErrorType.SwapPatientFailed,  string.Empty);

            garradexOutcome.errorDescriptionFromGARRADEX = outcome.emisErrorDetails.errorDescriptionFromEmis;
            garradexOutcome.extraExplanationForUser = outcome.emisErrorDetails.errorDescriptionForUser;
            garradexOutcome.success = false;
        }

        return garradexOutcome;
    }

    /// <summary>
    ///     get the current patient appointment details
    /// </summary>
    /// <param name="strPatientId"></param>
    /// <returns>GARRADEXOutcome including an appointment</returns>
    public override async Task<GARRADEXOutcome> GetPatientAppointmentsAsync(string strPatientId)
    {
        var garradexOutcome = new GARRADEXOutcome();

        try
        {
            // The query window starts at the current local time and ends 90 days later, both
            // formatted with Constants.DateFormat. For example, a call on day D asks for
            // appointments from D to D plus 90.
            var strStartDate = DateTime.Now.ToString(Constants.DateFormat);
            var strEndDate = DateTime.Now.AddDays(90).ToString(Constants.DateFormat);

            // Logged before the awaited call, so a hang or failure can be placed relative to the
            // request.
            StoreLog(Strings.AwaitingAPIGetPAtientAppointment);

            // Unlike the other patient calls, the patient ID is passed to the provider as the
            // original string, with no int conversion.
            var (result, message, retCode) = await _patientAccessProvider.GetPatientAppointmentsAsync((string)sessionID,
                    strPatientId, strStartDate, strEndDate);

            // The converted code is used for logging and is replaced by NoResult when no
            // appointments come back.
            var idResult = intObjToInt(retCode, "ConfigId in GetPatientDemographic");

            var outcome = new EmisOutcome(GARRADEXRequest.GetPatientAppointments, idResult, message?.ToString(), EmisErrorType.NoError,  string.Empty);

            // A null parse result, or a null Appointments list, is treated as no appointments
            // through the fallback below.
            var patientAppointmentsDetails = _myEmisXmlParser.ParsePatientAppointmentsXml(result);

            // A new container replaces any default, so the list starts empty for every call.
            garradexOutcome.garradexData.patientAppointments = new Services.GARRADEXCommunicationsBase.PatientAppointments();
            var appointments =
                patientAppointmentsDetails?.Appointments ?? new List<Appointment>();
            foreach (var appointment in appointments)
            {
                // Copies the scalar appointment fields. The nested SlotType and HolderList stay at
                // their defaults unless present in the source.
                var addApp = new Services.GARRADEXCommunicationsBase.Appointment
                {
                    SlotID = appointment.SlotID,
                    SiteID = appointment.SiteID,
                    Date = appointment.Date,
                    StartTime = appointment.StartTime,
                    Duration = appointment.Duration,
                    Notes = appointment.Notes,
                    Reason = appointment.Reason,
                    SessionName = appointment.SessionName,
                    SessionDBID = appointment.SessionDBID,
                    Status = appointment.Status
                };

                // SlotType is copied only when present, so consumers must allow a missing slot
                // type.
                if (appointment.SlotType != null)
                {
                    addApp.SlotType = new Services.GARRADEXCommunicationsBase.SlotType
                    {
                        ID = appointment.SlotType.ID,
                        Display = appointment.SlotType.Display,
                        Description = appointment.SlotType.Description,
                        Bookable = appointment.SlotType.Bookable,
                        EMISAccess = appointment.SlotType.EMISAccess
                    };
                }

                // Holders are copied only when the source list exists. An existing but empty list
                // still yields an empty HolderList.
                if (appointment.HolderList?.Holders != null)
                {
                    addApp.HolderList = new Services.GARRADEXCommunicationsBase.HolderList();
                    foreach (var hold in appointment.HolderList.Holders)
                    {
                        addApp.HolderList.Holders.Add(new Services.GARRADEXCommunicationsBase.Holder
                        {
                            DBID = hold.DBID,
                            RefID = hold.RefID,
                            Title = hold.Title,
                            FirstNames = hold.FirstNames,
                            LastName = hold.LastName
                        });
                    }
                }

                // Appointments are kept in the order the parser produced them.
                garradexOutcome.garradexData.patientAppointments.Appointments.Add(addApp);
            }

            // Logs the return code and the number of appointments mapped.
            StoreLog(Strings.RetCodeFromGetPatientApp +
                        idResult +
                        Strings.Appointments +
                        garradexOutcome.garradexData.patientAppointments.Appointments.Count
            );

            // As in the patient search, success depends on having results, not on the return code.
            garradexOutcome.success = true;
            // An empty list switches the code to NoResult, and the outcome for that code supplies
            // the messages and the success flag.
            if (garradexOutcome.garradexData.patientAppointments.Appointments.Count == 0)
            {
                StoreLog(Strings.RetCodeFromGetPatientApp +
                            idResult);

                idResult = EmisOutcomeValues.NoResult;
                // The provider message must be a string or null for this cast. Any other type
                // throws into the catch below.
                outcome = new EmisOutcome(GARRADEXRequest.GetPatientAppointments, idResult, (string)message,
                    EmisErrorType.NoError,  string.Empty);

                garradexOutcome.errorDescriptionFromGARRADEX = outcome.emisErrorDetails?.errorDescriptionFromEmis;
                garradexOutcome.extraExplanationForUser = outcome.emisErrorDetails?.errorDescriptionForUser;
                garradexOutcome.success = outcome.success;
            }
        }
        catch (Exception ex)
        {
            // Failures are reported as GetPatientAppointmentsFailed and also logged with the
            // exception message.
            var outcome = new EmisOutcome(GARRADEXRequest.GetPatientAppointments,
                null, ex.Message, EmisErrorType.GetPatientAppointmentsFailed,  string.Empty);
            garradexOutcome.errorDescriptionFromGARRADEX = outcome.emisErrorDetails?.errorDescriptionFromEmis;
            garradexOutcome.extraExplanationForUser = outcome.emisErrorDetails?.errorDescriptionForUser;
            garradexOutcome.success = false;
            StoreLog(Strings.GetPatientAppointsFailed + ex.Message);
        }

        return garradexOutcome;
    }

    /// <summary>
    ///     Gets the contents of a patient journal returning specific information such as
    ///     prescriptions.
    /// </summary>
    /// <param name="patientId"></param>
    /// <returns></returns>
    public override async Task<PatientJournal> GetPatientJournalAsync(string patientId)
    {
        // Returned as is, with its collections at their defaults, whenever the coded record cannot
        // be fetched or any step throws.
        var pj = new PatientJournal();
            
        // Each of the four filters is loaded on first use and kept for later calls. The loads sit
        // outside the try, so a failing load propagates to the caller.
        if (_patientAlertFilter == null)
        {
            _patientAlertFilter = FilterConfigurationService.LoadPatientAlertFilter();
        }

        if (_patientReminderFilter == null)
        {
            _patientReminderFilter = FilterConfigurationService.LoadPatientReminderFilter();
        }

        if (_patientAllergyFilter == null)
        {
            _patientAllergyFilter = FilterConfigurationService.LoadPatientAllergyFilter();
        }

        if (_patientReferralFilter == null)
        {
            _patientReferralFilter = FilterConfigurationService.LoadPatientReferralFilter();
        }

        try
        {
            // Fetches and maps the full coded record. The journal is only a filtered view of it.
            var outcome = await GetPatientCodedRecordAsync(patientId);
        
            // A failed fetch, or a record that did not parse, gives an empty journal, not an
            // error.
            if (!outcome.success || outcome.garradexData?.codedRecord == null)
                return pj;

            var codedRecord = outcome.garradexData.codedRecord;

            // Apply filters
            var alertsFiltered = _patientAlertFilter.PatientAlerts(codedRecord);
            // Each filter reads the same coded record and returns the strings to display for its
            // category.
            var repsFiltered = _patientReminderFilter.PatientReminders(codedRecord);
            var allergiesFiltered = _patientAllergyFilter.PatientAllergy(codedRecord);
            var referralsFiltered = _patientReferralFilter.PatientReferrals(codedRecord);

            // Convert to ObservableCollection for UI binding
            pj.Alerts = new ObservableCollection<string>(alertsFiltered);
            // Each list is wrapped in a new ObservableCollection, replacing the journal's initial
            // collections.
            pj.Reminders = new ObservableCollection<string>(repsFiltered);
            pj.Allergies = new ObservableCollection<string>(allergiesFiltered);
            pj.Referrals = new ObservableCollection<string>(referralsFiltered);
        }
        catch (Exception)
        {
            // don't throw - return the journal as it stands
        }

        // Errors are swallowed by the catch above, so callers cannot tell an empty journal from a
        // failed one.
        return pj;
    }

    /// <summary>
    ///     Get Patient Journal for doctor
    /// </summary>
    /// <param name="strPatientID"></param>
    /// <returns>GARRADEXOutcome containing a garradexData object with codedRecord field populated</returns>
    public async Task<GARRADEXOutcome> GetPatientCodedRecordAsync(string strPatientID)
    {
        var garradexOutcome = new GARRADEXOutcome();

        try
        {
            // Converted inside the try, so an unusable ID is reported as a technical error.
            var patientId = Utils.StringToInt32(strPatientID);

            // Logs the converted numeric ID before the provider call.
            StoreLog("Current Patient ID: " + patientId);

            // Returns the coded record XML for the patient in the current session.
            var (result, message, retCode) =
                await _patientAccessProvider.GetPatientCodedRecordAsync((string)sessionID, patientId);
            var idResult = intObjToInt(retCode, "ConfigId in GetPatientDemographic");

            // The outcome is tagged as a demographics request, so its error wording follows that
            // request kind.
            var outcome = new EmisOutcome(GARRADEXRequest.GetPatientDemographics, idResult, message?.ToString(), EmisErrorType.NoError, string.Empty);
            
            #region get xml responce and coded records

            // Success follows the return code. A reply that then fails to parse still leaves
            // success true with a null codedRecord, which GetPatientJournalAsync treats as empty.
            garradexOutcome.success = outcome.success;
            if (outcome.success)
            {
                // Parsing happens only on success, so an error reply is never handed to the XML
                // parser.
                var codedRecordGarradex = _myEmisXmlParser.ParseCodedRecordXml(result);

                if (codedRecordGarradex != null)
                {
                    // Only PatientID is set directly. Each section below is filled by adding to
                    // the lists on this new record.
                    garradexOutcome.garradexData.codedRecord = new Services.GARRADEXCommunicationsBase.CodedRecord
                    {
                        PatientID = codedRecordGarradex.PatientID
                    };

                    // Events are copied with the same mapping ParseEvent uses: scalar fields
                    // first, then each nested object only when present.
                    if (codedRecordGarradex.EventList?.Events != null)
                    {
                        foreach (var evt in codedRecordGarradex.EventList.Events)
                        {
                            var garradexEvent = new Services.GARRADEXCommunicationsBase.Event
                            {
                                DBID = evt.DBID,
                                RefID = evt.RefID,
                                GUID = evt.GUID,
                                FileStatus = evt.FileStatus,
                                AssignedDate = evt.AssignedDate,
                                DatePart = evt.DatePart,
                                AssignedTime = evt.AssignedTime,
                                DisplayTerm = evt.DisplayTerm,
                                DescriptiveText = evt.DescriptiveText,
                                PolicyID = evt.PolicyID,
                                GroupID = evt.GroupID,
                                Abnormal = evt.Abnormal,
                                EventType = evt.EventType
                            };

                            // Nested identification objects are rebuilt as new instances rather
                            // than shared with the parsed EMIS record.
                            if (evt.AuthorID != null)
                            {
                                garradexEvent.AuthorID = new Services.GARRADEXCommunicationsBase.IdentificationCode
                                {
                                    DBID = evt.AuthorID.DBID,
                                    RefID = evt.AuthorID.RefID,
                                    GUID = evt.AuthorID.GUID
                                };
                            }

                            // The author's user is copied only when the original author itself
                            // exists.
                            if (evt.OriginalAuthor != null)
                            {
                                garradexEvent.OriginalAuthor = new OriginalAuthor
                                {
                                    SystemDate = evt.OriginalAuthor.SystemDate
                                };
                                if (evt.OriginalAuthor.User != null)
                                {
                                    garradexEvent.OriginalAuthor.User = new OriginalAuthorUser
                                    {
                                        DBID = evt.OriginalAuthor.User.DBID,
                                        RefID = evt.OriginalAuthor.User.RefID,
                                        GUID = evt.OriginalAuthor.User.GUID
                                    };
                                }
                            }

                            // Code and TermID share the MedicalCode shape, with value, scheme,
                            // term and the mapped code and scheme.
                            if (evt.Code != null)
                            {
                                garradexEvent.Code = new MedicalCode
                                {
                                    Value = evt.Code.Value,
                                    Scheme = evt.Code.Scheme,
                                    Term = evt.Code.Term,
                                    MapCode = evt.Code.MapCode,
                                    MapScheme = evt.Code.MapScheme
                                };
                            }

                            if (evt.TermID != null)
                            {
                                garradexEvent.TermID = new MedicalCode
                                {
                                    Value = evt.TermID.Value,
                                    Scheme = evt.TermID.Scheme,
                                    Term = evt.TermID.Term,
                                    MapCode = evt.TermID.MapCode,
                                    MapScheme = evt.TermID.MapScheme
                                };
                            }

                            if (evt.NumericValue != null)
                            {
                                garradexEvent.NumericValue = new NumericValue
                                {
                                    Value = evt.NumericValue.Value,
                                    Units = evt.NumericValue.Units
                                };
                            }

                            // Events keep their parsed order.
                            garradexOutcome.garradexData.codedRecord.EventList.Events.Add(garradexEvent);
                        }
                    }

                    // Consultations are mapped with a new empty ElementList, so elements can be
                    // added even when the source has none.
                    if (codedRecordGarradex.ConsultationList?.Consultations != null)
                    {
                        foreach (var consult in codedRecordGarradex.ConsultationList.Consultations)
                        {
                            var addCons = new Services.GARRADEXCommunicationsBase.Consultation
                            {
                                DBID = consult.DBID,
                                RefID = consult.RefID,
                                GUID = consult.GUID,
                                FileStatus = consult.FileStatus,
                                AssignedDate = consult.AssignedDate,
                                DatePart = consult.DatePart,
                                Duration = consult.Duration,
                                TravelTime = consult.TravelTime,
                                PolicyID = consult.PolicyID,
                                PfsVisible = consult.PfsVisible,
                                ElementList = new Services.GARRADEXCommunicationsBase.ElementList()
                            };
                            // User, location and location type IDs are each copied only when
                            // present.
                            if (consult.UserID != null)
                            {
                                addCons.UserID = new Services.GARRADEXCommunicationsBase.IdentificationCode
                                {
                                    DBID = consult.UserID.DBID,
                                    RefID = consult.UserID.RefID,
                                    GUID = consult.UserID.GUID
                                };
                            }

                            if (consult.LocationID != null)
                            {
                                addCons.LocationID = new Services.GARRADEXCommunicationsBase.IdentificationCode
                                {
                                    DBID = consult.LocationID.DBID,
                                    RefID = consult.LocationID.RefID,
                                    GUID = consult.LocationID.GUID
                                };
                            }

                            if (consult.LocationTypeID != null)
                            {
                                addCons.LocationTypeID = new Services.GARRADEXCommunicationsBase.IdentificationCode
                                {
                                    DBID = consult.LocationTypeID.DBID,
                                    RefID = consult.LocationTypeID.RefID,
                                    GUID = consult.LocationTypeID.GUID
                                };
                            }

                            if (consult.OriginalAuthor != null)
                            {
                                addCons.OriginalAuthor = new OriginalAuthor
                                {
                                    SystemDate = consult.OriginalAuthor.SystemDate
                                };
                                if (consult.OriginalAuthor.User != null)
                                {
                                    addCons.OriginalAuthor.User = new OriginalAuthorUser
                                    {
                                        DBID = consult.OriginalAuthor.User.DBID,
                                        RefID = consult.OriginalAuthor.User.RefID,
                                        GUID = consult.OriginalAuthor.User.GUID
                                    };
                                }
                            }

                            // Each element copies its ordering and status fields. The header term
                            // and the event are copied only when present.
                            if (consult.ElementList?.ConsultationElements != null)
                            {
                                foreach (var element in consult.ElementList.ConsultationElements)
                                {
                                    var elementToAdd =
                                        new Services.GARRADEXCommunicationsBase.ConsultationElement
                                        {
                                            FileStatus = element.FileStatus,
                                            DisplayOrder = element.DisplayOrder,
                                            ProblemSection = element.ProblemSection
                                        };

                                    if (element.Header != null)
                                    {
                                        elementToAdd.Header = new Services.GARRADEXCommunicationsBase.ConsultationHeader
                                        {
                                            Term = element.Header.Term
                                        };
                                    }

                                    if (element.Event != null)
                                    {
                                        // Events inside a consultation go through ParseEvent, the
                                        // same mapping used for top-level events.
                                        elementToAdd.Event = ParseEvent(element.Event);
                                    }

                                    // Elements keep their parsed order within the consultation.
                                    addCons.ElementList.ConsultationElements.Add(elementToAdd);
                                }
                            }

                            garradexOutcome.garradexData.codedRecord.ConsultationList.Consultations.Add(addCons);
                        }
                    }

                    // The remaining sections go through helpers, each of which returns without
                    // change when its source list is missing.
                    ParseDiary(codedRecordGarradex, garradexOutcome.garradexData.codedRecord);
                    ParsePeople(codedRecordGarradex, garradexOutcome.garradexData.codedRecord);
                    ParseLocation(codedRecordGarradex, garradexOutcome.garradexData.codedRecord);
                    ParseLocationTypes(codedRecordGarradex, garradexOutcome.garradexData.codedRecord);

                    // Counts fall back to 0 through null-conditional access, so the log line
                    // cannot fail on a missing list.
                    StoreLog("retcode from GetPatientDemographics: " + idResult +
                                     "\nevents: " + (garradexOutcome.garradexData.codedRecord.EventList?.Events?.Count ?? 0) +
                                     "\nconsults: " + (garradexOutcome.garradexData.codedRecord.ConsultationList?.Consultations?.Count ?? 0) +
                                     "\ndiaries: " + (garradexOutcome.garradexData.codedRecord.DiaryList?.Diaries?.Count ?? 0));
                }
                else
                {
                    StoreLog("retcode from GetPatientDemographics: " + idResult + " failed to parse");
                }
            }
            else
            {
                // On an error code, the EMIS-side and user-facing texts are copied, and success is
                // already false from the outcome.
                StoreLog("retcode from GetPatientDemographics: " + idResult + " " +
                                 outcome.emisErrorDetails.errorDescriptionFromEmis);
                garradexOutcome.errorDescriptionFromGARRADEX = outcome.emisErrorDetails.errorDescriptionFromEmis;
                garradexOutcome.extraExplanationForUser = outcome.emisErrorDetails.errorDescriptionForUser;
            }

            #endregion
        }
        catch (Exception ex)
        {
            // Any exception, from conversion, the provider or the mapping, becomes
            // GetPatientDemographicTechnicalError and is logged.
            var outcome = new EmisOutcome(GARRADEXRequest.GetPatientDemographics, null, ex.Message, EmisErrorType.GetPatientDemographicTechnicalError,  string.Empty);
            garradexOutcome.errorDescriptionFromGARRADEX = outcome.emisErrorDetails.errorDescriptionFromEmis;
            garradexOutcome.extraExplanationForUser = outcome.emisErrorDetails.errorDescriptionForUser;
            garradexOutcome.success = false;
            StoreLog(Strings.GP + ex.Message);
        }

        return garradexOutcome;
    }

    /// <summary>
    /// Adds a mapped Diary to the target record for each parsed diary entry, copying nested author
    /// and code objects only when present.
    /// </summary>
    private void ParseDiary(CodedRecord codedRecords,
        Services.GARRADEXCommunicationsBase.CodedRecord garradexCodedRecord)
    {
        // A missing diary list leaves the target's diaries untouched.
        if (codedRecords.DiaryList?.Diaries == null)
            return;

        foreach (var diary in codedRecords.DiaryList.Diaries)
        {
            var garradexDiary = new Services.GARRADEXCommunicationsBase.Diary
            {
                DBID = diary.DBID,
                RefID = diary.RefID,
                GUID = diary.GUID,
                FileStatus = diary.FileStatus,
                AssignedDate = diary.AssignedDate,
                DatePart = diary.DatePart,
                AssignedTime = diary.AssignedTime,
                DisplayTerm = diary.DisplayTerm,
                PolicyID = diary.PolicyID
            };

            if (diary.AuthorID != null)
            {
                garradexDiary.AuthorID = new Services.GARRADEXCommunicationsBase.IdentificationCode
                {
                    DBID = diary.AuthorID.DBID,
                    RefID = diary.AuthorID.RefID,
                    GUID = diary.AuthorID.GUID
                };
            }

            if (diary.OriginalAuthor != null)
            {
                garradexDiary.OriginalAuthor = new OriginalAuthor
                {
                    SystemDate = diary.OriginalAuthor.SystemDate
                };
                if (diary.OriginalAuthor.User != null)
                {
                    garradexDiary.OriginalAuthor.User = new OriginalAuthorUser
                    {
                        DBID = diary.OriginalAuthor.User.DBID,
                        RefID = diary.OriginalAuthor.User.RefID,
                        GUID = diary.OriginalAuthor.User.GUID
                    };
                }
            }

            if (diary.Code != null)
            {
                garradexDiary.Code = new MedicalCode
                {
                    Value = diary.Code.Value,
                    Scheme = diary.Code.Scheme,
                    Term = diary.Code.Term,
                    MapCode = diary.Code.MapCode,
                    MapScheme = diary.Code.MapScheme
                };
            }

            if (diary.TermID != null)
            {
                garradexDiary.TermID = new MedicalCode
                {
                    Value = diary.TermID.Value,
                    Scheme = diary.TermID.Scheme,
                    Term = diary.TermID.Term,
                    MapCode = diary.TermID.MapCode,
                    MapScheme = diary.TermID.MapScheme
                };
            }

            // Appends to the target's existing DiaryList.
            garradexCodedRecord.DiaryList.Diaries.Add(garradexDiary);
        }
    }

    /// <summary>
    /// Copies each person, with identity, codes, contract and contact fields, into the target's
    /// PeopleList.
    /// </summary>
    private void ParsePeople(CodedRecord codedRecords,
        Services.GARRADEXCommunicationsBase.CodedRecord garradexCodedRecord)
    {
        // A missing people list is a no-op.
        if (codedRecords.PeopleList?.People == null)
            return;

        foreach (var person in codedRecords.PeopleList.People)
        {
            var pers = new Services.GARRADEXCommunicationsBase.Person
            {
                Security1 = person.Security1,
                DBID = person.DBID,
                RefID = person.RefID,
                GUID = person.GUID,
                FileStatus = person.FileStatus,
                Mnemonic = person.Mnemonic,
                PCSUser = person.PCSUser,
                ActiveEMISUser = person.ActiveEMISUser,
                Title = person.Title,
                FirstNames = person.FirstNames,
                LastName = person.LastName,
                NationalCode = person.NationalCode,
                PrescriptionCode = person.PrescriptionCode,
                GmcCode = person.GmcCode,
                ContractStart = person.ContractStart,
                ContractualRelationship = person.ContractualRelationship,
                Telephone1 = person.Telephone1,
                Email = person.Email
            };

            // The category is rebuilt only when present and otherwise stays at its default.
            if (person.Category != null)
            {
                pers.Category = new ZalsaTor.Services.GARRADEXCommunicationsBase.Category
                {
                    DBID = person.Category.DBID,
                    RefID = person.Category.RefID,
                    GUID = person.Category.GUID,
                    Mnemonic = person.Category.Mnemonic,
                    Description = person.Category.Description
                };
            }

            // Appends to the target's existing PeopleList.
            garradexCodedRecord.PeopleList.People.Add(pers);
        }
    }

    /// <summary>
    /// Copies each location and, when present, its type ID and address into the target's
    /// LocationList.
    /// </summary>
    private void ParseLocation(CodedRecord codedRecords,
        Services.GARRADEXCommunicationsBase.CodedRecord garradexCodedRecord)
    {
        // A missing location list is a no-op.
        if (codedRecords.LocationList?.Locations == null)
            return;

        foreach (var location in codedRecords.LocationList.Locations)
        {
            var loc = new Services.GARRADEXCommunicationsBase.Location
            {
                DBID = location.DBID,
                RefID = location.RefID,
                GUID = location.GUID,
                FileStatus = location.FileStatus,
                LocationName = location.LocationName,
                Telephone2 = location.Telephone2,
                Email = location.Email
            };

            if (location.LocationTypeID != null)
            {
                loc.LocationTypeID = new Services.GARRADEXCommunicationsBase.IdentificationCode
                {
                    DBID = location.LocationTypeID.DBID,
                    RefID = location.LocationTypeID.RefID,
                    GUID = location.LocationTypeID.GUID
                };
            }

            // The address maps field by field into the base namespace's address type.
            if (location.Address != null)
            {
                loc.Address = new ZalsaTor.Services.GARRADEXCommunicationsBase.address
                {
                    HouseNameFlat = location.Address.HouseNameFlat,
                    Street = location.Address.Street,
                    Village = location.Address.Village,
                    Town = location.Address.Town,
                    County = location.Address.County,
                    PostCode = location.Address.PostCode
                };
            }

            garradexCodedRecord.LocationList.Locations.Add(loc);
        }
    }

    /// <summary>
    /// Copies each location type's identity, file status and description into the target's
    /// LocationTypeList.
    /// </summary>
    private void ParseLocationTypes(CodedRecord codedRecords,
        Services.GARRADEXCommunicationsBase.CodedRecord garradexCodedRecord)
    {
        // A missing location type list is a no-op.
        if (codedRecords.LocationTypeList?.LocationTypes == null)
            return;

        foreach (var locType in codedRecords.LocationTypeList.LocationTypes)
        {
            var loc = new Services.GARRADEXCommunicationsBase.LocationType
            {
                DBID = locType.DBID,
                RefID = locType.RefID,
                GUID = locType.GUID,
                FileStatus = locType.FileStatus,
                Description = locType.Description
            };
            garradexCodedRecord.LocationTypeList.LocationTypes.Add(loc);
        }
    }

    /// <summary>
    /// Maps one parsed event into a new base-namespace Event and returns it. Used for events nested
    /// in consultation elements.
    /// </summary>
    private Services.GARRADEXCommunicationsBase.Event ParseEvent(Event evt)
    {
        // make hl7 object to garradex object
        var garradexEvent = new Services.GARRADEXCommunicationsBase.Event
        {
            DBID = evt.DBID,
            RefID = evt.RefID,
            GUID = evt.GUID,
            FileStatus = evt.FileStatus,
            AssignedDate = evt.AssignedDate,
            DatePart = evt.DatePart,
            AssignedTime = evt.AssignedTime,
            DisplayTerm = evt.DisplayTerm,
            DescriptiveText = evt.DescriptiveText,
            PolicyID = evt.PolicyID,
            GroupID = evt.GroupID,
            Abnormal = evt.Abnormal,
            EventType = evt.EventType
        };

        if (evt.AuthorID != null)
        {
            garradexEvent.AuthorID = new Services.GARRADEXCommunicationsBase.IdentificationCode
            {
                DBID = evt.AuthorID.DBID,
                RefID = evt.AuthorID.RefID,
                GUID = evt.AuthorID.GUID
            };
        }

        if (evt.OriginalAuthor != null)
        {
            garradexEvent.OriginalAuthor = new OriginalAuthor
            {
                SystemDate = evt.OriginalAuthor.SystemDate
            };
            if (evt.OriginalAuthor.User != null)
            {
                garradexEvent.OriginalAuthor.User = new OriginalAuthorUser
                {
                    DBID = evt.OriginalAuthor.User.DBID,
                    RefID = evt.OriginalAuthor.User.RefID,
                    GUID = evt.OriginalAuthor.User.GUID
                };
            }
        }

        if (evt.Code != null)
        {
            garradexEvent.Code = new MedicalCode
            {
                Value = evt.Code.Value,
                Scheme = evt.Code.Scheme,
                Term = evt.Code.Term,
                MapCode = evt.Code.MapCode,
                MapScheme = evt.Code.MapScheme
            };
        }

        if (evt.TermID != null)
        {
            garradexEvent.TermID = new MedicalCode
            {
                Value = evt.TermID.Value,
                Scheme = evt.TermID.Scheme,
                Term = evt.TermID.Term,
                MapCode = evt.TermID.MapCode,
                MapScheme = evt.TermID.MapScheme
            };
        }

        if (evt.NumericValue != null)
        {
            garradexEvent.NumericValue = new NumericValue
            {
                Value = evt.NumericValue.Value,
                Units = evt.NumericValue.Units
            };
        }

        // Optional parts missing from the source stay at the Event's defaults.
        return garradexEvent;
    }

    /// <summary>
    /// Ends the provider session and then clears the local session and connection details. The
    /// provider's return values are discarded.
    /// </summary>
    public override async Task LogOutGARRADEXAsync()
    {
        try
        {
            (object result, object errMessage) = await _patientAccessProvider.LogoutAsync();

            // Cleared only after LogoutAsync returns. If it throws, the session ID and details are
            // kept and only a log entry is written.
            sessionID = string.Empty;

            // Clearing the details makes InitialiseGARRADEXAsync report MissingConnectionDetails
            // until the auth details are supplied again.
            SupplierID = null;
            databaseName = null;
            environmentEndpoint = null;
        }
        catch (Exception ex)
        {
            StoreLog("unable to logout " + ex.Message);
        }
    }

    /// <summary>
    /// Sends a message to the shared logger, tagged as coming from GARRADEX.
    /// </summary>
    private void StoreLog(string log)
    {
        Logger.StoreLog(log, LoggingEventFrom.GARRADEX);
    }

    /// <summary>
    /// Reads a value from the app's local settings container. A missing key, or any exception while
    /// reading, gives null, which the auth step treats as no override.
    /// </summary>
    private object? GetLocalSetting(string baseName)
    {
        try
        {
            var localSettings = ApplicationData.Current.LocalSettings;
            return localSettings.Values.ContainsKey(baseName) ? localSettings.Values[baseName] : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Converts a provider return code to int, giving 0 when conversion fails. Convert.ToInt32
    /// turns null into 0 and the string "12" into 12. "abc" throws FormatException, and a value
    /// beyond the int range throws OverflowException; both are logged as warnings with the reason
    /// text and give 0. InvalidCastException is not caught, so it propagates to the calling
    /// method's catch block.
    /// </summary>
    public int intObjToInt(object intToChange, string reason)
    {
        var result = 0;
        try
        {
            result = Convert.ToInt32(intToChange);
        }
        catch (FormatException)
        {
            _logger.Warn(Strings.WarningFormatException + reason + "`" + Strings.cannotConvert);
        }
        catch (OverflowException)
        {
            _logger.Warn(Strings.WarningFormatException + reason + "`" +
                             Constants.OverflowsInt);
        }

        return result;
    }
}
