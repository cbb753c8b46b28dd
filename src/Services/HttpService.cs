/*
 * Sends a single HTTP GET or JSON POST with HttpWebRequest and returns the body of a 200 response
 * as a string, or null for other statuses that come back without an exception. Get and Post first
 * reject anything but absolute http or https URLs, then build the request and share GetResponse.
 * GetResponse bounds the wait with both the caller's token and a timer, aborting the request when
 * either fires, and refuses bodies over 255 KB. Post stamps its user agent and version header from
 * the injected providers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using ZalsaTor.Interfaces;

namespace ZalsaTor.Services
{
    public class HttpService : IHttpService
    {
        private readonly ISettingsProvider _settingsProvider;
        private readonly IApplicationVersionProvider _applicationVersionProvider;

        /// <summary>
        /// The shorter constructors fill in default providers, so all three paths end in the last
        /// constructor.
        /// </summary>
        public HttpService() 
            : this(new DefaultSettingsProvider(), new ApplicationVersionProvider()) { }
        public HttpService(ISettingsProvider settingsProvider) 
            : this(settingsProvider, new ApplicationVersionProvider()) { }
        public HttpService(ISettingsProvider settingsProvider, IApplicationVersionProvider applicationVersionProvider)
        {
            _settingsProvider = settingsProvider;
            _applicationVersionProvider = applicationVersionProvider;
        }

        public string Get(string url, int timeout, out HttpStatusCode statusCode, out string contentType, CancellationToken cancellationToken)
        {
            if (!IsValidUrl(url)) 
            {
                throw new ArgumentException($"Invalid {nameof(url)} provided", nameof(url));
            }

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = timeout;
            return GetResponse(request, timeout, cancellationToken, out statusCode, out contentType);
        }
        /// <summary>
        /// Each call gets a new CookieContainer, so no cookies carry over between posts; cookies
        /// from the response can be read through the returned request. With AgentType "Desktop" and
        /// version 1.2.3, the User-Agent becomes "Desktop API V1.2.3".
        /// </summary>
        public string Post(string url, string body, int timeout, out HttpStatusCode statusCode, out string contentType, out HttpWebRequest request, CancellationToken cancellationToken)
        {
            if (!IsValidUrl(url)) 
            {
                throw new ArgumentException("Invalid URL provided", nameof(url));
            }

            var agentType = _settingsProvider.AgentType;
            var version = _applicationVersionProvider.GetRunningVersion();

            request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = timeout;
            request.CookieContainer = new CookieContainer();
            request.UserAgent = $"{agentType} API V{version}";
            request.Headers["x-app-version"] = version.ToString();

            // ContentLength must be the UTF-8 byte count, not body.Length: "é" is one char but two
            // bytes.
            var byteArray = Encoding.UTF8.GetBytes(body);
            request.ContentLength = byteArray.Length;
            
            // The body is written before GetResponse sets up its token sources, so only
            // request.Timeout bounds this upload.
            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(byteArray, 0, byteArray.Length);
            }

            return GetResponse(request, timeout, cancellationToken, out statusCode, out contentType);
        }

        private string GetResponse(HttpWebRequest request, int timeoutInMilliseconds, CancellationToken cancellationToken,
            out HttpStatusCode responseStatusCode, out string responseContentType)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A timeout of 0 or less falls back to 10 s for the abort timer.
            var resolvedTimeoutInMilliseconds = timeoutInMilliseconds > 0 ? timeoutInMilliseconds : 10000;

            using (var timeoutCancellationTokenSource = new CancellationTokenSource(resolvedTimeoutInMilliseconds))
            using (var linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCancellationTokenSource.Token))
            using (linkedCancellationTokenSource.Token.Register(() => request.Abort()))
            {
                try
                {
                    using (var httpResponse = (HttpWebResponse)request.GetResponse())
                    {
                        responseStatusCode = httpResponse.StatusCode;
                        responseContentType = httpResponse.ContentType;

                        if (responseStatusCode == HttpStatusCode.OK)
                        {
                            using (var responseStream = httpResponse.GetResponseStream())
                            using (var responseData = new MemoryStream())
                            {
                                var buffer = new byte[8192];
                                long responseLength = 0;

                                int bytesRead;
                                while ((bytesRead = responseStream.ReadAsync(buffer, 0, buffer.Length, linkedCancellationTokenSource.Token).GetAwaiter().GetResult()) > 0)
                                {
                                    responseLength += bytesRead;
                                    // The limit is 261120 bytes, checked before each write. A
                                    // response of exactly 261120 bytes passes; one more byte
                                    // throws. This exception is not caught below, because the
                                    // filter only matches after cancellation.
                                    if (responseLength > 255 * 1024)
                                    {
                                        throw new InvalidDataException("HTTP response exceeded the maximum supported application buffer size of 255 KB.");
                                    }

                                    responseData.Write(buffer, 0, bytesRead);
                                }

                                responseData.Position = 0;
                                // StreamReader defaults to UTF-8 and honours a byte order mark if
                                // present.
                                using (var responseReader = new StreamReader(responseData))
                                {
                                    return responseReader.ReadToEnd();
                                }
                            }
                        }

                        return null;
                    }
                }
                catch (Exception ex) when (linkedCancellationTokenSource.IsCancellationRequested && IsRequestCancellationException(ex))
                {
                    // The caller's token is checked first, so if both fire, the result is
                    // cancellation rather than a timeout.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException("The HTTP request was cancelled.", ex, cancellationToken);
                    }

                    throw new WebException(
                        $"The HTTP request to {request.RequestUri} timed out after {resolvedTimeoutInMilliseconds} ms.",
                        ex,
                        WebExceptionStatus.Timeout,
                        null);
                }
            }
        }

        private static bool IsRequestCancellationException(Exception ex)
        {
            // These are the forms an aborted HttpWebRequest or cancelled read can surface as.
            // TaskCanceledException is included because it derives from
            // OperationCanceledException.
            return ex is WebException { Status: WebExceptionStatus.RequestCanceled } ||
                   ex is IOException ||
                   ex is ObjectDisposedException ||
                   ex is OperationCanceledException;
        }

        [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Allow only URL's, not file URI's")]
        private bool IsValidUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            if (!System.Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return false;
            }

            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(uri.Host))
            {
                return false;
            }

            return true;
        }
    }
}
