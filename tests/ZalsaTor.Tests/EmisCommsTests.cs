using NLog;
using NLog.Targets;
using ZalsaTor.Interfaces;
using ZalsaTor.Services;
using ZalsaTor.Services.EmisCommunications;
using ZalsaTor.Services.GARRADEXCommunicationsBase;
using Xunit;

namespace ZalsaTor.Tests;

/// <summary>
/// EMIS Web as EmisComms sees it: every lookup hands back Xml with the outcome code Outcome.
/// </summary>
public class FakeEmis : IEmisPatientAccessProvider
{
    public string Xml = "";
    public int Outcome = 1;
    public string? Searched;

    public Task<(dynamic? Cdb, dynamic? ProductName, dynamic? Version, dynamic? LoginID, dynamic? Error, dynamic? Outcome, string SessionID)> InitializeWithIDAsync(int applicationType, string environmentEndpoint, string uci, string volumeGroup, string databaseName, string supplierID)
        => Task.FromResult<(dynamic?, dynamic?, dynamic?, dynamic?, dynamic?, dynamic?, string)>((null, null, null, null, "", 4, "session"));
    public Task<(int PatientID, dynamic? Error, dynamic? Outcome)> GetCurrentPatientIdAsync(string sessionID)
        => Task.FromResult<(int, dynamic?, dynamic?)>((500, "", Outcome));
    public Task<(dynamic? DemographicRecord, dynamic? Error, dynamic? Outcome)> GetPatientDemographicsAsync(string sessionID, int patientId)
        => Task.FromResult<(dynamic?, dynamic?, dynamic?)>((Xml, "", Outcome));
    public Task<(dynamic? Matches, dynamic? Error, dynamic? Outcome)> GetMatchedPatientAsync(string sessionID, string searchString)
    {
        Searched = searchString;
        return Task.FromResult<(dynamic?, dynamic?, dynamic?)>((Xml, "", Outcome));
    }
    public Task<(dynamic? Error, dynamic? Outcome)> SwapPatientAsync(string sessionID, int patientID)
        => Task.FromResult<(dynamic?, dynamic?)>(("EMIS refused the swap", Outcome));
    public Task<(dynamic? Appointments, dynamic? Error, dynamic? Outcome)> GetPatientAppointmentsAsync(string sessionId, string patientId, string startDate, string endDate)
        => Task.FromResult<(dynamic?, dynamic?, dynamic?)>((Xml, "", Outcome));
    public Task<(dynamic? MedicalRecord, dynamic? Error, dynamic? Outcome)> GetPatientCodedRecordAsync(string sessionID, int patientId)
        => Task.FromResult<(dynamic?, dynamic?, dynamic?)>((Xml, "", Outcome));
    public Task<(dynamic? ReleaseSessionData, dynamic? LogoutData)> LogoutAsync()
        => Task.FromResult<(dynamic?, dynamic?)>((null, null));
}

public class EmisCommsTests
{
    private const string Ns = "xmlns=\"http://www.e-mis.com/emisopen/MedicalRecord\"";

    private static string Match(string dbid, string name, int status) =>
        $"<RegistrationDetails><DBID>{dbid}</DBID><FirstNames>{name}</FirstNames><FamilyName>Lee</FamilyName><DateOfBirth>01/02/1950</DateOfBirth><CurrentStatus><Code><Value>{status}</Value></Code></CurrentStatus></RegistrationDetails>";

    private readonly FakeEmis _emis = new();
    private readonly EmisComms _comms;

    public EmisCommsTests() => _comms = new EmisComms(_emis);

    private class EmisFactory(FakeEmis emis) : CommsFactory
    {
        public override INHSComms GetGARRADEXComms(string GARRADEXProvider) => new EmisComms(emis);
    }

    [Fact]
    public async Task TheAppsCommsReachEmisCommsOnceTheConnectionDetailsAreSet()
    {
        var comms = new EmisFactory(_emis).Create(GARRADEXCommChannel.Dispatch, new[] { Strings.EMIS });
        Assert.False((await comms.InitialiseGARRADEXAsync()).success);

        // Accepting the details' JSON reads Windows' local settings, so they are set as it sets them.
        (comms.SupplierID, comms.databaseName, comms.environmentEndpoint) = ("s1", "o1", "e1");

        Assert.Equal(Strings.EMIS, comms.gpSystem);
        Assert.True((await comms.InitialiseGARRADEXAsync()).success);
    }

    [Fact]
    public async Task SearchFindsTheLivingPatientsOfTheMatchesAndLogsThem()
    {
        var log = new MemoryTarget { Layout = "${message}" };
        LogManager.Setup().LoadConfiguration(builder => builder.ForLogger().WriteTo(log));
        Services.Logger.WriteLogSeparatorLine();
        _emis.Xml = $"<PatientMatches {Ns}>{Match("500", "Ann", 1)}{Match("501", "Bob", 11)}{Match("502", "Cy", 1)}</PatientMatches>";

        var outcome = await _comms.GetMatchedPatientsAsync("07700900123");

        Assert.True(outcome.success);
        Assert.Equal("07700900123", _emis.Searched);
        Assert.Equal(new[] { "Ann", "Cy" }, outcome.garradexData.patientSearch.Select(p => p.FirstNames));
        Assert.Equal(PatientState.Current, outcome.garradexData.patientSearch[0].Status);
        Assert.Contains(log.Logs, line => line.EndsWith(Strings.MatchedPatients + "500, 502"));
    }

    [Fact]
    public async Task SearchWithOnlyDeceasedMatchesTellsTheUserNoPatientWasFound()
    {
        _emis.Xml = $"<PatientMatches {Ns}>{Match("501", "Bob", 11)}</PatientMatches>";

        var outcome = await _comms.GetMatchedPatientsAsync("07700900123");

        Assert.False(outcome.success);
        Assert.Equal("No patients found in GARRADEX", outcome.extraExplanationForUser);
    }

    [Fact]
    public async Task DemographicsGiveTheRecordOfThePatient()
    {
        _emis.Xml = $"<RegistrationDetails {Ns}><DBID>500</DBID><FirstNames>Ann</FirstNames><FamilyName>Lee</FamilyName><DateOfBirth>01/02/1950</DateOfBirth><Mobile>07700900123</Mobile><Address><Street>1 High St</Street><PostCode>ZZ1 1ZZ</PostCode></Address></RegistrationDetails>";

        var outcome = await _comms.GetPatientDemographicAsync("500");

        var record = outcome.garradexData.patientRecord;
        Assert.True(outcome.success);
        Assert.Equal(("500", "Ann", "Lee", "01/02/1950", "07700900123"), (record.DBID, record.FirstNames, record.FamilyName, record.DateOfBirth, record.Mobile));
        Assert.Equal(("1 High St", "ZZ1 1ZZ"), (record.Address.Street, record.Address.PostCode));
    }

    [Fact]
    public async Task AppointmentsAreCopiedWithHoldersAndSlotType()
    {
        _emis.Xml = $"<RegistrationAppointmentRecord {Ns}><Appointment><SlotID>7</SlotID><Date>03/04/2026</Date><StartTime>09:30</StartTime><Duration>10</Duration><SessionName>Morning surgery</SessionName><HolderList><Holder><LastName>Hale</LastName></Holder></HolderList><SlotType><Display>Routine</Display></SlotType></Appointment></RegistrationAppointmentRecord>";

        var outcome = await _comms.GetPatientAppointmentsAsync("500");

        var appointment = Assert.Single(outcome.garradexData.patientAppointments.Appointments);
        Assert.True(outcome.success);
        Assert.Equal(("7", "03/04/2026", "09:30", 10, "Morning surgery"), (appointment.SlotID, appointment.Date, appointment.StartTime, appointment.Duration, appointment.SessionName));
        Assert.Equal("Hale", Assert.Single(appointment.HolderList.Holders).LastName);
        Assert.Equal("Routine", appointment.SlotType.Display);
    }

    [Fact]
    public async Task AnEmptyAppointmentWindowTellsTheUser()
    {
        _emis.Xml = $"<RegistrationAppointmentRecord {Ns}/>";

        var outcome = await _comms.GetPatientAppointmentsAsync("500");

        Assert.False(outcome.success);
        Assert.Equal("No appointments found in GARRADEX", outcome.extraExplanationForUser);
    }

    [Fact]
    public async Task JournalHoldsWhatEachFilterKeeps()
    {
        _emis.Xml = $"<MedicalRecord {Ns} PatientID=\"500\"><EventList>"
            + "<Event><DisplayTerm>CONTACT PATIENT urgently</DisplayTerm><EventType>3</EventType><AssignedDate>01/03/2026</AssignedDate></Event>"
            + "<Event><DisplayTerm>Penicillin allergy</DisplayTerm><EventType>11</EventType></Event>"
            + "<Event><DisplayTerm>Referral outcome</DisplayTerm><EventType>1</EventType></Event>"
            + "<Event><DisplayTerm>Blood pressure</DisplayTerm><EventType>1</EventType></Event>"
            + "</EventList><DiaryList><Diary><DisplayTerm>Asthma review</DisplayTerm><Code><Value>123</Value></Code></Diary><Diary><DisplayTerm>No code</DisplayTerm></Diary></DiaryList></MedicalRecord>";

        var journal = await _comms.GetPatientJournalAsync("500");

        Assert.Equal(new[] { "CONTACT PATIENT urgently - 01/03/2026" }, journal.Alerts);
        Assert.Equal(new[] { "Asthma review" }, journal.Reminders);
        Assert.Equal(new[] { "Penicillin allergy" }, journal.Allergies);
        Assert.Equal(new[] { "Referral outcome" }, journal.Referrals);
    }

    [Fact]
    public async Task AnEmisErrorOutcomeReachesTheUserTextWithItsCode()
    {
        _emis.Outcome = -1;
        var refused = await _comms.SwapPatientAsync("500");
        _emis.Outcome = 7;
        var unknown = await _comms.SwapPatientAsync("500");

        Assert.False(refused.success);
        Assert.Equal("EMIS refused the swap", refused.errorDescriptionFromGARRADEX);
        Assert.StartsWith("You are currently logged in. However, we could not establish a link to EmisWeb", refused.extraExplanationForUser);
        Assert.EndsWith(" (Explanation: 7)", unknown.extraExplanationForUser);
    }
}
