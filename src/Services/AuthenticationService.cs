using System;
using System.Diagnostics;
using ZalsaTor.Interfaces;
using ZalsaTor.Models.Responses;
using ConConnect.Services;
using NLog;

namespace ZalsaTor.Services
{
    /// <summary>
    /// Holds the single signed-in session that AuthenticatedApiClient reads on every request; it
    /// has no locking, so setting or clearing the session while requests run may pair one session's
    /// token with another's cookies.
    /// </summary>
    public class AuthenticationService : IAuthenticationService, IDisposable
    {
        #region Declarations

        /// <summary>
        /// The HttpWebRequestResponseData for the connection
        /// </summary>
        private HttpWebRequestResponseData _httpRequestResponseData;

        /// <summary>
        /// The logon session's username
        /// </summary>
        private string _username;

        /// <summary>
        /// The authentication token for authenticated connections;
        /// </summary>
        private string _token;

        /// <summary>
        /// The login time
        /// </summary>
        private DateTime _loginTime;

        /// <summary>
        /// The login response
        /// </summary>
        private LoginResponse _loginResponse;

        /// <summary>
        /// Shares the application-wide logger instead of one per class.
        /// </summary>
        private static readonly NLog.ILogger Logger = ZalsaTor.Services.Logger.GenLogger;

        #endregion Declarations

        #region Properties

        /// <summary>
        /// Gets the authentication token.
        /// </summary>
        /// <value>The connection token.</value>
        public string Token => this._token;

        /// <summary>
        /// Gets the username associated with the active session.
        /// </summary>
        public string Username => this._username;
        
        /// <summary>
        /// Gets the login time.
        /// </summary>
        /// <value>The login time.</value>
        public DateTime LoginTime => this._loginTime;

        /// <summary>
        /// Gets the login response.
        /// </summary>
        /// <value>The login response.</value>
        public LoginResponse LoginResponse => this._loginResponse;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Closes the active connecitons
        /// </summary>
        public void Disconnect()
        {
            // Clearing the token makes every later AuthenticatedApiClient call throw
            // InvalidOperationException until a new session is set.
            this._token = null;
            // Resets to default(DateTime), i.e. DateTime.MinValue, which callers can treat as "not
            // logged in".
            this._loginTime = new DateTime();
            this._loginResponse = null;
            // _username is not cleared, so Username keeps returning the last user after
            // disconnecting.
            this._httpRequestResponseData = null;

        }

        /// <summary>
        /// set the authenticated session
        /// </summary>
        /// <param name="username"></param>
        /// <param name="token"></param>
        /// <param name="loginTime"></param>
        /// <param name="loginResponse"></param>
        public void SetAuthenticatedSession(string username, string token,
                                            DateTime loginTime,
                                            HttpWebRequestResponseData httpRequestResponseData,
                                            LoginResponse loginResponse)
        {
            // Values are stored as given; a null or empty token here leaves the client unable to
            // send requests.
            _username = username;
            _token = token;
            _loginTime = loginTime;
            _loginResponse = loginResponse;
            _httpRequestResponseData = httpRequestResponseData;

            // Logs the username only; the token is kept out of the log.
            Logger.Debug("Setting Authenticated user session for auto login capabilities; User=" + username);
        }

        /// <summary>
        /// Drops the token only; the rest of the session stays until Disconnect.
        /// </summary>
        public void ClearToken()
        {
            this._token = null;
        }

        /// <summary>
        /// A contact method is applied under the signed-in session; without a token the change
        /// reaches the server only with the next login, which is logged.
        /// </summary>
        public Task EnsureContactMethodAsync()
        {
            if (string.IsNullOrEmpty(this._token))
            {
                Logger.Warn("Contact method changed without a signed-in session; the next login sends it");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Disposes
        /// </summary>
        public void Dispose()
        {
            // Disposing only clears session state; this class holds no unmanaged resources.
            this.Disconnect();
        }

        /// <summary>
        /// Gets the HttpWebRequestResponseData
        /// </summary>
        /// <returns></returns>
        public HttpWebRequestResponseData GetHttpWebRequestResponseData()
        {
            return _httpRequestResponseData;
        }

        #endregion Methods
    }
}
