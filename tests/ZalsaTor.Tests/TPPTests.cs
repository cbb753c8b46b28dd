using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;
using ZalsaTor.Interfaces;
using ZalsaTor.Services.TPPCommunications;
using ZalsaTor.Services.TPPCommunications.TPPErrors;
using Xunit;

namespace ZalsaTor.Tests;

/// <summary>
/// TPPComms reads the Windows Credential Manager when built, so its requests, socket and replies
/// are tested one below it, with the sample replies of TPPTemplates.
/// </summary>
public class TPPTests
{
    private const string RecordId = "<GARRADEXNumber>7835438275</GARRADEXNumber>";
    private readonly TPPXmlParser _parser = new();
    private readonly TPPXMLRequests _requests = new("key", "device", "1.0");

    [Fact]
    public async Task SearchGoesOverTheSocketToTheHostAndFindsThePatients()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var server = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            var request = new byte[25600];
            var length = await stream.ReadAsync(request);
            // The reply comes in two reads, and the connection stays open until the client has it whole.
            await stream.WriteAsync(Encoding.ASCII.GetBytes(TPPTemplates.PatientSearch[..100]));
            await Task.Delay(200);
            await stream.WriteAsync(Encoding.ASCII.GetBytes(TPPTemplates.PatientSearch[100..]));
            await stream.ReadAsync(new byte[1]);
            return Encoding.ASCII.GetString(request, 0, length);
        });

        var reply = TPPSocket.TPPConnect(_requests.TPPPatientSearchRequest("01632960001", "F") + "\n", 5000, "localhost", ((IPEndPoint)listener.LocalEndpoint).Port);
        listener.Stop();

        Assert.Contains("<HomeTelephone>01632960001</HomeTelephone>", await server);
        Assert.False(_parser.CheckForErrorResponse(reply).isError);
        Assert.Equal("392752167bd7f69b", _parser.TPPGetDeviceIDKey(reply));
        var patient = Assert.Single(_parser.ParsePatientsXml(reply));
        Assert.Equal(("<PseudoNumber>0001980947</PseudoNumber>", "Sam", "Carter", "1929-09-01"), (patient.DBID, patient.FirstNames, patient.FamilyName, patient.DateOfBirth));
    }

    [Fact]
    public async Task TheWebSocketReturnsEveryByteOfAReplyThatComesInSeveralReads()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var server = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            await client.GetStream().ReadAsync(new byte[100]);
            await client.GetStream().WriteAsync(Encoding.ASCII.GetBytes("first part, "));
            await Task.Delay(200);
            await client.GetStream().WriteAsync(Encoding.ASCII.GetBytes("second part"));
        });
        // Its host is fixed, so the class is handed a socket already connected to this server.
        var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        socket.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        var webSocket = Activator.CreateInstance(typeof(TPPSocket).Assembly.GetType("ZalsaTor.Services.TPPCommunications.TPPWebsocket")!)!;
        foreach (var (field, value) in new (string, object)[] { ("init", true), ("socket", socket) })
            webSocket.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(webSocket, value);

        var reply = (byte[])webSocket.GetType().GetMethod("sendMessage")!.Invoke(webSocket, [Encoding.ASCII.GetBytes("request")])!;
        listener.Stop();

        await server;
        Assert.Equal("first part, second part", Encoding.ASCII.GetString(reply));
    }

    private class RecordServer : ITPPSocketProvider
    {
        public readonly List<string> Sent = new();
        public string TPPConnect(string message, int receiveTimeout)
        {
            Sent.Add(message);
            return TPPTemplates.PatientRecord;
        }
    }

    [Fact]
    public async Task TheRecordReplyServesAppointmentsAndJournalOfItsOwnPatientOnly()
    {
        var server = new RecordServer();
        var tpp = (TPPComms)RuntimeHelpers.GetUninitializedObject(typeof(TPPComms));
        typeof(TPPComms).GetField("_socketProvider", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(tpp, server);
        // The replies' own device id, so that no Credential Manager call is made.
        tpp.DeviceID = "392752167bd7f69b";

        await tpp.GetPatientAppointmentsAsync(RecordId);
        await tpp.GetPatientJournalAsync(RecordId);
        await tpp.GetPatientAppointmentsAsync("<GARRADEXNumber>1234567890</GARRADEXNumber>");

        Assert.Equal(2, server.Sent.Count);
        Assert.Contains("<GARRADEXNumber>1234567890</GARRADEXNumber>", server.Sent[1]);
    }

    [Fact]
    public void DemographicsComeFromTheRecordReply()
    {
        var record = _parser.ParsePatientDemographicXml(TPPTemplates.PatientRecord);

        Assert.Equal((RecordId, "Mary", "Brook", "1933-01-01"), (record.DBID, record.FirstNames, record.FamilyName, record.DateOfBirth));
        Assert.Equal(("01632960001", "01632960002", "07700900001"), (record.HomeTelephone, record.WorkTelephone, record.Mobile));
        Assert.Equal(("425", "Sample Street", "Testwick", "ZZ99 9ZZ"), (record.Address.HouseNameFlat, record.Address.Street, record.Address.Village, record.Address.PostCode));
    }

    [Fact]
    public void AppointmentsComeFromTheRecordReply()
    {
        var appointment = Assert.Single(_parser.ParsePatientAppointmentsXml(TPPTemplates.PatientRecord).Appointments);

        Assert.Equal(("2014-03-26", "14:55:00", 10, "The Real Surgery", "Booked"), (appointment.Date, appointment.StartTime, appointment.Duration, appointment.SiteID, appointment.Status));
        Assert.Equal("HALE, Chris", Assert.Single(appointment.HolderList.Holders).LastName);
    }

    [Fact]
    public void JournalListsTheDrugSensitivitiesAsAllergies()
    {
        var journal = _parser.ParsePatientJournalXml(TPPTemplates.PatientRecord);

        Assert.Equal(new[] { "None known - LATEX FOAM - ADHESIVE (Assigned: 2017-12-19)" }, journal.Allergies);
    }

    [Fact]
    public void ErrorRepliesAndSocketFailuresAreErrorsWithTheirText()
    {
        var error = _parser.CheckForErrorResponse(TPPTemplates.errorResponse);
        var socket = _parser.CheckForErrorResponse("SocketException");

        Assert.Equal((true, true, "At least two search parameters must be specified"), (error.isError, error.isPermanent, error.error));
        Assert.Equal((true, "SocketException"), (socket.isError, socket.error));
    }

    [Fact]
    public void SwitchAsksTheSwitchServiceOnceAndTheOpenRecordNamesThePatient()
    {
        var request = XElement.Parse(_requests.TPPSwitchPatientRecord(RecordId));

        Assert.Equal("SwitchPatient", request.Element("PatientMatchingService")!.Value);
        Assert.Equal(RecordId, request.Element("ParameterValues")!.Element("GARRADEXNumber")!.FirstNode!.ToString());
        Assert.Single(request.Element("ParameterValues")!.Elements("BornAt"));
        Assert.True(_parser.CheckForOpenRecordResponse(TPPTemplates.PatientRecord));
        Assert.Equal(RecordId, _parser.ParseCurrentPatientID(TPPTemplates.PatientRecord));
        var retrieved = XElement.Parse(TPPTemplates.IsPatientRetrieved);
        Assert.Equal(("IsPatientRetrieved", "true"), (retrieved.Element("Function")!.Value, retrieved.Element("Response")!.Element("IsPatientRetrieved")!.Value));
    }
}
