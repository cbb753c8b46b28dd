using System.Net;
using ZalsaTor.Models.Responses;

namespace ZalsaTor.Models;

/// <summary>
/// The outcome of a login attempt on one domain: a login, a request for the contact method, or a
/// failure with the exception that caused it.
/// </summary>
public class EndPointResult
{
    public EndPointResult(LoginResponse? loginResponse, ContactMethodResponse? contactMethodResponse, HttpWebRequest? httpWebRequest, Exception? responseException)
    {
        LoginResponse = loginResponse;
        ContactMethodResponse = contactMethodResponse;
        HttpWebRequest = httpWebRequest;
        ResponseException = responseException;
    }

    public EndPointResult(LoginResponse? loginResponse, HttpWebRequest? httpWebRequest, Exception? responseException)
        : this(loginResponse, null, httpWebRequest, responseException)
    {
    }

    public LoginResponse? LoginResponse { get; }

    public ContactMethodResponse? ContactMethodResponse { get; }

    public HttpWebRequest? HttpWebRequest { get; }

    public Exception? ResponseException { get; }

    public bool IsSuccess => LoginResponse != null && ResponseException == null;

    public bool IsContactMethodRequired => ContactMethodResponse?.RequestContactMethod == true;
}
