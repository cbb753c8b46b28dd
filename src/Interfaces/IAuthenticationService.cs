using ConConnect.Services;
using ZalsaTor.Models.Responses;

namespace ZalsaTor.Interfaces;

/// <summary>
/// Holds the signed-in session: token, login time, login response and the login's cookies.
/// </summary>
public interface IAuthenticationService
{
    string Token { get; }

    string Username { get; }

    DateTime LoginTime { get; }

    LoginResponse LoginResponse { get; }

    void SetAuthenticatedSession(string username, string token, DateTime loginTime,
        HttpWebRequestResponseData httpRequestResponseData, LoginResponse loginResponse);

    HttpWebRequestResponseData GetHttpWebRequestResponseData();

    void ClearToken();

    Task EnsureContactMethodAsync();

    void Disconnect();
}
