namespace ConConnect.Services;

using System;
using System.Linq;
using System.Net.WebSockets;
using System.Net;

internal class WebSocketHelper
{
    private HttpWebRequestResponseData _httpWebRequestResponseData;

    // Contructor to save http request and response data
    public WebSocketHelper(HttpWebRequestResponseData requestResponseData)
    {
        _httpWebRequestResponseData = requestResponseData;
    }

    // Apply cookies and headers to client websocket
    public void SetClientWebSocketHeadersAndCookies(ClientWebSocket clientWebSocket)
    {
        // Apply request headers to clientWebSocket headers
        if (_httpWebRequestResponseData?.RequestHeaders != null && _httpWebRequestResponseData.RequestHeaders.Count > 0)
        {
            for (int i = 0; i < _httpWebRequestResponseData.RequestHeaders.Count; i++)
            {
                string headerName = _httpWebRequestResponseData.RequestHeaders.GetKey(i);
                // Only the first value of a multi-valued header is copied; a missing value list
                // becomes null.
                string headerValue = (_httpWebRequestResponseData.RequestHeaders.GetValues(i) ?? Array.Empty<string>()).FirstOrDefault();

                // Restricted headers such as Host or Connection are managed by the websocket
                // handshake itself, and setting them there would throw.
                if (!WebHeaderCollection.IsRestricted(headerName))
                {
                    clientWebSocket.Options.SetRequestHeader(headerName, headerValue);
                }
            }
        }

        // Apply http request cookies to client websocket cookies
        clientWebSocket.Options.Cookies = _httpWebRequestResponseData?.CookieContainer;
    }
}
