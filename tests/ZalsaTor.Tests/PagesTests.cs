using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Xunit;
using ZalsaTor.Enums;
using ZalsaTor.Interfaces;
using ZalsaTor.Models;
using ZalsaTor.Models.Data;
using ZalsaTor.Models.Requests;
using ZalsaTor.Models.Responses;
using ZalsaTor.Services;
using ZalsaTor.Services.GARRADEXCommunicationsBase;
using ZalsaTor.ViewModels;
using PhoneNumber = ZalsaTor.Models.PhoneNumber;

namespace ZalsaTor.Tests;

/// <summary>
/// A GP system holding patient records: it finds them by telephone number or family name, swaps
/// the open record and reports which one is open.
/// </summary>
internal sealed class GpSystem : INHSComms
{
    public List<PatientRecord> Records { get; } = new();
    public string Open { get; private set; } = "0";

    public double clickToDialOriginalHeight { get; set; }
    public string gpSystem { get; set; } = "EMIS";
    public string DetailsAPIRequest { get; set; } = "";
    public string databaseName { get; set; } = "";
    public string SupplierID { get; set; } = "";
    public string environmentEndpoint { get; set; } = "";

    public Task<GARRADEXOutcome> GetMatchedPatientsAsync(string search)
    {
        var outcome = new GARRADEXOutcome { success = true };
        foreach (var r in Records.Where(r => r.Mobile == search.Replace(" ", "") || r.FamilyName == search))
            outcome.garradexData.patientSearch.Add(new Patient(r.DBID, "", r.FirstNames, r.FamilyName, r.DateOfBirth));
        return Task.FromResult(outcome);
    }

    public Task<GARRADEXOutcome> SwapPatientAsync(string patientID)
    {
        var outcome = new GARRADEXOutcome { success = Records.Any(r => r.DBID == patientID) };
        if (outcome.success) Open = patientID;
        return Task.FromResult(outcome);
    }

    public Task<GARRADEXOutcome> GetCurrentPatientIDAsync()
    {
        var outcome = new GARRADEXOutcome { success = true };
        outcome.garradexData.currentPatientId = Open;
        return Task.FromResult(outcome);
    }

    public Task<GARRADEXOutcome> GetPatientDemographicAsync(string patientId)
    {
        var outcome = new GARRADEXOutcome { success = true };
        outcome.garradexData.patientRecord = Records.Single(r => r.DBID == patientId);
        return Task.FromResult(outcome);
    }

    public Task<GARRADEXOutcome> InitialiseGARRADEXAsync() => throw new NotSupportedException();
    public Task<GARRADEXOutcome> GetPatientAppointmentsAsync(string patientId) => throw new NotSupportedException();
    public Task LogOutGARRADEXAsync() => throw new NotSupportedException();
    public Task<PatientJournal?> GetPatientJournalAsync(string patientId) => throw new NotSupportedException();
    public bool GARRADEXAuthDetailsObtainedCorrectly(string? authDetailsJson) => throw new NotSupportedException();
}

/// <summary>
/// The contact-centre API as the SMS send reaches it: keeps each post and answers with one status.
/// </summary>
internal sealed class ApiPosts(int statusCode, string? content = null) : IAuthenticatedApiClient
{
    public List<(string Path, object Body)> Posts { get; } = new();

    public Task<AuthenticatedApiResponse> PostForResponseAsync(string relativePath, object body, CancellationToken cancellationToken = default)
    {
        Posts.Add((relativePath, body));
        return Task.FromResult(new AuthenticatedApiResponse { StatusCode = statusCode, Content = content });
    }

    public Task<string> GetAsync(string relativePath, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<string> PostAsync(string relativePath, object body, CancellationToken cancellationToken = default) => throw new NotSupportedException();
}

/// <summary>
/// The Search, Patient and History view models over the services App gives them. The
/// MainWindowViewModel they report to is taken without its constructor, which asks WinUI for the
/// thread's DispatcherQueue and cannot load here.
/// </summary>
public class PagesTests
{
    private readonly MainWindowViewModel _main = (MainWindowViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainWindowViewModel));
    private readonly GpSystem _gp = new();
    private readonly SentMessages _socket = new();
    private readonly AuthenticationService _authentication = new();

    public PagesTests()
    {
        _gp.Records.Add(new PatientRecord("101", "Ann", "Smith", "01/02/1960", new address("", "1 High St", "", "Leeds", "", "LS1 1AA"), "", "07400123456"));
        _gp.Records.Add(new PatientRecord("102", "Bob", "Jones", "03/04/1970", new address(), "", "07400999999"));
        _main.Agent = new AgentModel { myQueues = [new Queue { id = 17, name = "Reception" }, new Queue { id = 18, name = "Results" }] };
    }

    private PatientViewModel Patient(IAuthenticatedApiClient api)
    {
        var settings = new DefaultSettingsProvider();
        var rtc = new WebRTCWebSocketService(new EndpointManager(new HttpService(settings), settings), _authentication, settings);
        var calls = new CallService(new WebRTCWebSocketCommander(rtc), rtc);
        return new PatientViewModel(new WebSocketCommander(_socket), _gp, settings, calls, api, _authentication, _main);
    }

    [Fact]
    public async Task SearchFindsTheCallersPatientAndSelectingItOpensItsRecordInTheGpSystem()
    {
        var search = new SearchViewModel(_gp, _main) { SearchNumber = "07400123456" };

        await search.Search();
        var found = Assert.Single(search.Patients);
        Assert.Equal("Ann Smith", found.FullName);

        await search.SelectPatient(found);
        Assert.Equal("101", _gp.Open);
        Assert.Equal(PageType.Patient, _main.CurrentPage);
        Assert.Equal(("101", "01/02/1960", "LS1 1AA"), (_main.Patient!.Id, _main.Patient.DateOfBirth, _main.Patient.Address!.PostCode));
        Assert.Equal("+447400123456", Assert.Single(_main.Patient.PhoneNumbers!).Number!.E164);
    }

    [Fact]
    public async Task ASearchForANameAsksTheGpSystemForThatName()
    {
        var search = new SearchViewModel(_gp, _main) { SearchNumber = "Jones" };

        await search.Search();

        Assert.Equal("Bob Jones", Assert.Single(search.Patients).FullName);
    }

    [Fact]
    public async Task APatientGoneFromTheGpSystemIsNotOpenedAndTheAgentIsTold()
    {
        var search = new SearchViewModel(_gp, _main) { SearchNumber = "07400 123456" };
        await search.Search();
        _gp.Records.RemoveAt(0);

        await search.SelectPatient(search.Patients[0]);

        Assert.Null(_main.Patient);
        Assert.NotEqual(PageType.Patient, _main.CurrentPage);
        Assert.False(search.Patients[0].IsLoadingPatient);
        Assert.StartsWith("GARRADEX records were likely changed", _main.ErrorMessageGARRADEX);
    }

    [Fact]
    public async Task CallingAPatientDialsItsE164NumberOnTheChosenQueue()
    {
        _main.Patient = new PatientModel { PhoneNumbers = [new PhoneNumber { Label = "Mobile", Number = new ParsedPhoneNumber("07400 123456") }] };
        var patient = Patient(new ApiPosts(200));
        patient.SelectedQueue = _main.Agent.myQueues[1];
        patient.SelectedPhoneNumber = _main.Patient.PhoneNumbers[0];
        var raised = new List<string?>();
        patient.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        _main.Agent.agentState = AgentState.AVAILABLE;
        Assert.True(patient.CanCallButton);
        Assert.Contains(nameof(PatientViewModel.CanCallButton), raised);

        await patient.MakeCall();

        var (json, outdial) = Assert.Single(_socket.Sent);
        Assert.Equal("dialCall", (string?)json["type"]);
        Assert.Equal("447400123456", (string?)json["destination"]);
        Assert.Equal(18, (int)json["queueId"]!);
        Assert.True(outdial);
    }

    private PatientViewModel SmsReady(ApiPosts api)
    {
        _authentication.SetAuthenticatedSession("agent", "t", DateTime.Now, null!, new LoginResponse
        {
            features = [new LoginFeature { id = 111, level = 1 }],
            userPrivileges = new() { ["77"] = 0 }
        });
        _main.Agent.SmsQueues = [new SMSQueue { id = 5, name = "Surgery", templates = [9] }];
        _main.Agent.SmsOriginationAddresses = [new SMSOriginationAddress { id = 3, name = "Surgery", smsOriginationAddress = "ZalsaTorGP" }];
        _main.Agent.SmsTemplates = [new TextBlock { id = 9, name = "Reminder", text = "<hc>Your</hc> <b>appointment</b> is due" }];
        _main.Patient = new PatientModel { PhoneNumbers = [new PhoneNumber { Label = "Mobile", Number = new ParsedPhoneNumber("07400 123456") }] };
        var patient = Patient(api);
        patient.SelectedSmsDestinationPhoneNumber = patient.SmsDestinationOptions[0];
        return patient;
    }

    [Fact]
    public async Task AnSmsPostsTheTemplateTextToThePatientsNumber()
    {
        var api = new ApiPosts(200);
        var patient = SmsReady(api);

        await patient.SendSms();

        var (path, body) = Assert.Single(api.Posts);
        var request = Assert.IsType<SendSmsRequest>(body);
        Assert.Equal("/sms/v1/send", path);
        Assert.Equal(("447400123456", "ZalsaTorGP", 9L), (request.receiver, request.originator, request.templateUsed));
        Assert.Equal("Your appointment is due", request.message);
        Assert.Equal("SMS sent.", patient.SmsSendStatusMessage);
    }

    [Fact]
    public async Task AnSmsTheServerRefusesShowsItsReason()
    {
        var patient = SmsReady(new ApiPosts(400, """{"statusCode":400,"message":"Number is barred"}"""));

        await patient.SendSms();

        Assert.False(patient.SmsSendSucceeded);
        Assert.Equal("Number is barred", patient.SmsSendStatusMessage);
    }

    [Fact]
    public void TheCallHistoryResponseFillsTheListAndAFilterNarrowsIt()
    {
        var response = JsonConvert.DeserializeObject<CallHistoryResponse>("""
            {"type":"response","request":"call_history_response","status":"success","data":{"statusInfo":[
              {"callId":"c1","outcome":"answered","callInfo":{"callerInfo":{"cli":"+447400123456"}}},
              {"callId":"c2","outcome":"outboundAnswered","callInfo":{"callerInfo":{"cli":"+447400999999"}}},
              {"callId":"c3","outcome":"noPickup","callInfo":{"callerInfo":{"cli":"+447400555555"}}}]}}
            """)!;
        response.data!.statusInfo!.ForEach(_main.Agent.callHistory.Add);
        var history = new HistoryViewModel(_main);

        history.LoadData();
        Assert.Equal(["c1", "c2", "c3"], history.LocalCallHistory.Select(c => c.callId));
        Assert.Equal("+447400123456", history.SelectedCallHistoryItem.PhoneNumber.E164);

        history.RecentFilters.Single(f => f.Title == "Outbound").IsSelected = true;
        history.ApplyFilters();
        Assert.Equal("c2", Assert.Single(history.LocalCallHistory).callId);
    }
}
