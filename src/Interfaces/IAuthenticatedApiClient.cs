using ZalsaTor.Models.Responses;

namespace ZalsaTor.Interfaces;

/// <summary>
/// Bearer-authenticated JSON requests to the contact-centre API.
/// </summary>
public interface IAuthenticatedApiClient
{
    Task<string> GetAsync(string relativePath, CancellationToken cancellationToken = default);

    Task<string> PostAsync(string relativePath, object body, CancellationToken cancellationToken = default);

    Task<AuthenticatedApiResponse> PostForResponseAsync(string relativePath, object body, CancellationToken cancellationToken = default);
}
