using System.Net;
using Newtonsoft.Json;
using System.Text;
using ZalsaTor.Interfaces;
using ZalsaTor.Models.Responses;
using ConConnect.Services;
using System.Net.Http;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace ZalsaTor.Services
{
    /// <summary>
    /// Issues bearer-authenticated JSON requests against the current endpoint; every call needs a
    /// non-empty token in the authentication service or it throws before any network I/O.
    /// </summary>
    public class AuthenticatedApiClient : IAuthenticatedApiClient
    {
        private readonly IEndpointManager _endpointManager;
        private readonly IAuthenticationService _authenticationService;

        public AuthenticatedApiClient(IEndpointManager endpointManager, IAuthenticationService authenticationService)
        {
            _endpointManager = endpointManager ?? throw new ArgumentNullException(nameof(endpointManager));
            _authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
        }

        /// <summary>
        /// Asynchronous GET method for API requests
        /// </summary>
        public Task<string> GetAsync(string relativePath, CancellationToken cancellationToken = default)
        {
            var request = PrepareRequest(relativePath, Strings.MethodGet);
            return ExecuteRequestAsync(request, cancellationToken);
        }

        /// <summary>
        /// Asynchronous POST method for API requests
        /// </summary>
        public async Task<string> PostAsync(string relativePath, object body, CancellationToken cancellationToken = default)
        {
            var request = PrepareRequest(relativePath, Strings.MethodPost);

            // Serialize the body to JSON
            var jsonBody = JsonConvert.SerializeObject(body);
            var bodyBytes = Encoding.UTF8.GetBytes(jsonBody);
            // ContentLength must be set before the request stream is opened and must equal the
            // bytes written, or HttpWebRequest throws.
            request.ContentLength = bodyBytes.Length;

            // Write the body content
            using (var stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
            {
                // The cancellation token only stops this write; HttpWebRequest.GetResponseAsync
                // takes no token, so cancellation is not honoured while waiting for the reply.
                await stream.WriteAsync(bodyBytes, 0, bodyBytes.Length, cancellationToken).ConfigureAwait(false);
            }

            return await ExecuteRequestAsync(request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Prepares a WebRequest with authentication and headers
        /// </summary>
        private HttpWebRequest PrepareRequest(string relativePath, string method)
        {
            // Get the token from authentication service
            var token = _authenticationService.Token;
            if (string.IsNullOrEmpty(token))
            {
                throw new InvalidOperationException(Strings.ExceptionNotAuthentication);
            }

            // The host address and APIPath are joined as given, but leading slashes on
            // relativePath are trimmed so "/users" and "users" build the same URL; assumes APIPath
            // ends with a separator.
            var fullUrl = _endpointManager.GetHttpsAddress() + AppSettings.APIPath + relativePath.TrimStart('/');
            var request = (HttpWebRequest)WebRequest.Create(fullUrl);

            request.Method = method;
            request.ContentType = Strings.ContentType;
            // LogonTimeoutMillis also bounds ordinary API calls, covering the wait for the
            // response but not ReadWriteTimeout on body streams.
            request.Timeout = AppSettings.LogonTimeoutMillis;
            request.Headers.Add(Strings.HeaderAuthorization, Strings.AuthBearer + token);

            // Include CookieContainer if available
            HttpWebRequestResponseData httpRequestResponseData = _authenticationService.GetHttpWebRequestResponseData();
            // Reuses the login's cookie container so server session cookies travel with the bearer
            // token; without login cookie data the request goes out token-only.
            if (httpRequestResponseData?.CookieContainer != null)
            {
                request.CookieContainer = httpRequestResponseData.CookieContainer;
            }

            return request;
        }

        /// <summary>
        /// Makes the HTTP call and returns the response as a string.
        /// </summary>
        private static async Task<string> ExecuteRequestAsync(HttpWebRequest request, CancellationToken cancellationToken)
        {
            // Any non-2xx status surfaces here as a WebException and propagates to the caller; use
            // PostForResponseAsync when the status code and error body are needed.
            var webResponse = await request.GetResponseAsync().ConfigureAwait(false);
            using (var response = (HttpWebResponse)webResponse)
            {
                return await ReadResponseContentAsync(response, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends the HTTP request and processes the response.
        /// </summary>
        public async Task<AuthenticatedApiResponse> PostForResponseAsync(
    string relativePath,
    object body,
    CancellationToken cancellationToken = default)
        {
            var request = PrepareRequest(relativePath, Strings.MethodPost);

            // Write body
            var json = JsonConvert.SerializeObject(body);
            var bytes = Encoding.UTF8.GetBytes(json);
            request.ContentLength = bytes.Length;

            using (var stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
            {
                await stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken).ConfigureAwait(false);
            }

            return await SendForResponseAsync(request, cancellationToken).ConfigureAwait(false);
        }

        private static async Task<AuthenticatedApiResponse> SendForResponseAsync(
            HttpWebRequest request,
            CancellationToken cancellationToken)
        {
            HttpWebResponse response = null;
            try
            {
                var webResponse = await request.GetResponseAsync().ConfigureAwait(false);
                response = (HttpWebResponse)webResponse;

                return await HandleResponseAsync(response, cancellationToken).ConfigureAwait(false);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse httpError)
            {
                // Handle non-2xx responses gracefully
                response = httpError;
                return await HandleResponseAsync(httpError, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                // Disposes whichever response was read, success or error, exactly once.
                response?.Dispose();
            }
        }

        private static async Task<AuthenticatedApiResponse> HandleResponseAsync(
            HttpWebResponse response,
            CancellationToken cancellationToken)
        {
            var result = new AuthenticatedApiResponse
            {
                StatusCode = (int)response.StatusCode
            };

            var content = await ReadResponseContentAsync(response, cancellationToken).ConfigureAwait(false);
            result.Content = content;

            return result;
        }


        /// <summary>
        /// Reads the content of an HTTP response.
        /// </summary>
        private static async Task<string> ReadResponseContentAsync(HttpWebResponse response, CancellationToken cancellationToken)
        {
            // A null stream yields a null Content instead of an empty string.
            using (var stream = response.GetResponseStream())
            {
                if (stream == null)
                    return null;

                using (var reader = new System.IO.StreamReader(stream))
                {
                    // Cancellation is checked only once before reading; ReadToEndAsync here takes
                    // no token, so a read already under way runs to completion.
                    cancellationToken.ThrowIfCancellationRequested();
                    return await reader.ReadToEndAsync().ConfigureAwait(false);
                }
            }
        }
    }

}
