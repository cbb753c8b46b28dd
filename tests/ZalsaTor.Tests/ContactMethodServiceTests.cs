using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalsaTor.Enums;
using ZalsaTor.Interfaces;
using ZalsaTor.Models.Responses;
using ZalsaTor.Services;

namespace ZalsaTor.Tests;

/// <summary>
/// The contact-centre API as the contact-method calls reach it: answers the read and keeps each post.
/// </summary>
internal sealed class ContactMethodApi(string offer) : IAuthenticatedApiClient
{
    public List<(string Path, JObject Body)> Posts { get; } = new();

    public Task<string> GetAsync(string relativePath, CancellationToken cancellationToken = default) =>
        Task.FromResult(relativePath == LocationConfig.ContactMethodEndpoint ? offer : string.Empty);

    public Task<string> PostAsync(string relativePath, object body, CancellationToken cancellationToken = default)
    {
        Posts.Add((relativePath, JObject.Parse(JsonConvert.SerializeObject(body))));
        return Task.FromResult(string.Empty);
    }

    public Task<AuthenticatedApiResponse> PostForResponseAsync(string relativePath, object body, CancellationToken cancellationToken = default) =>
        throw new NotSupportedException();
}

public class ContactMethodServiceTests
{
    [Fact]
    public async Task TheOfferIsReadByMethodNameAndAFullNumberIsSentWithItsMethod()
    {
        var api = new ContactMethodApi("""
            {"availableMethods":{"WEB_RTC":true,"FULL_NUMBER":true,"DEFAULT_NUMBER":false},"defaultNumber":"2001",
             "webRtcClients":[{"ClientId":"c1","AgentType":"browser","Preferred":true,"Type":"WebRTC"}]}
            """);
        var service = new ContactMethodService(api);

        var offer = await service.GetContactMethodAsync();
        await service.SetContactMethodNumberAsync(ContactMethod.FULL_NUMBER, "447400123456");

        Assert.Equal([ContactMethod.WEB_RTC, ContactMethod.FULL_NUMBER], offer.ContactMethods.Where(m => m.Value).Select(m => m.Key));
        Assert.Equal("WebRTC", Assert.Single(offer.WebRtcClients).Type);
        var (path, body) = Assert.Single(api.Posts);
        Assert.Equal(LocationConfig.ContactMethodEndpoint, path);
        Assert.Equal(((int)ContactMethod.FULL_NUMBER, "447400123456"), ((int)body["ContactMethod"]!, (string?)body["Number"]));
    }
}
