using System.Net;

namespace ZalsaTor.Interfaces;

/// <summary>
/// Defines methods for handling HTTP GET and POST requests, including support for timeouts, cancellation, and content
/// type retrieval.
/// </summary>
public interface IHttpService
{
    /// <summary>
    /// Sends an HTTP GET request to the specified URL and returns the response content, HTTP status code, and content
    /// type.
    /// </summary>
    /// <param name="url">The URL to which the GET request is sent. Cannot be null or empty.</param>
    /// <param name="timeout">The time, in milliseconds, to wait for the request to complete before timing out. Must be greater than zero.</param>
    /// <param name="statusCode">When this method returns, contains the HTTP status code returned by the server.</param>
    /// <param name="contentType">When this method returns, contains the content type of the response, or null if unavailable.</param>
    /// <param name="cancellationToken">A token that can be used to request cancellation of the request.</param>
    /// <returns>The content of the response as a string. Returns null if the response does not indicate success.</returns>
    string? Get(string url, int timeout, out HttpStatusCode statusCode, out string? contentType, CancellationToken cancellationToken);

    /// <summary>
    /// Sends an HTTP POST request to the specified URL with the provided body content and returns the server's
    /// response.
    /// </summary>
    /// <param name="url">The URL to which the POST request is sent. Must be a valid absolute URL.</param>
    /// <param name="body">The content to include in the body of the POST request. Typically a JSON or form-encoded string.</param>
    /// <param name="timeout">The request timeout, in milliseconds. Must be greater than zero.</param>
    /// <param name="statusCode">When this method returns, contains the HTTP status code returned by the server.</param>
    /// <param name="contentType">When this method returns, contains the content type of the response, or null if unavailable.</param>
    /// <param name="request">When this method returns, contains the HttpWebRequest instance used to send the request.</param>
    /// <param name="cancellationToken">A token that can be used to request cancellation of the operation.</param>
    /// <returns>The response body as a string. Returns null if the response cannot be read or included.</returns>
    string? Post(string url, string body, int timeout, out HttpStatusCode statusCode, out string? contentType, out HttpWebRequest? request, CancellationToken cancellationToken);
}
