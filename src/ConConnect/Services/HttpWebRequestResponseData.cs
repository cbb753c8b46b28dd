using System.Net;

namespace ConConnect.Services;

// Class to save http request and response data
public class HttpWebRequestResponseData
{
    private WebHeaderCollection _requestHeaders;
    private Uri _httpWebRequestUri;
    private CookieContainer _cookieContainer;

    // Constructor to save http request and response data
    public HttpWebRequestResponseData(HttpWebRequest request)
    {
        // Keeps the request's own header collection and cookie container objects, so later changes
        // to them on the request show up here.
        _httpWebRequestUri = request.RequestUri;
        _requestHeaders = request.Headers;
        // CookieContainer is null unless one was set on the request; that null is later passed to
        // the websocket as no cookies.
        _cookieContainer = request.CookieContainer;
    }

    // Http web request
    public Uri HttpWebRequestUri => _httpWebRequestUri;
    // Request headers
    public WebHeaderCollection RequestHeaders => _requestHeaders;
    // Cookie container
    public CookieContainer CookieContainer => _cookieContainer;
}
