using Xunit;
using ZalsaTor.Models;
using ZalsaTor.Services;

namespace ZalsaTor.Tests;

/// <summary>
/// The jobs of the Search, Patient and History pages. Their view models report to
/// MainWindowViewModel, which is not in the build yet; until it is, the call is checked where the
/// Patient page hands it on: at the commander.
/// </summary>
public class PagesTests
{
    [Fact]
    public async Task CallingAPatientDialsItsE164NumberOnTheChosenQueue()
    {
        var socket = new SentMessages();

        await new WebSocketCommander(socket).CallCurrentPatient(18, new ParsedPhoneNumber("07400 123456"));

        var (json, outdial) = Assert.Single(socket.Sent);
        Assert.Equal("dialCall", (string?)json["type"]);
        Assert.Equal("447400123456", (string?)json["destination"]);
        Assert.Equal(18, (int)json["queueId"]!);
        Assert.True(outdial);
    }
}
