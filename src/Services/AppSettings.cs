namespace ZalsaTor.Services
{
    /// <summary>
    /// Static settings used across ZalsaTor.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Generic time getting logged on to ZalsaTor.
        /// </summary>
        public static int LogonTimeoutMillis => 20_000;

        /// <summary>
        /// Period between UI refreshes, under a second so timers look live.
        /// </summary>
        public static int UIUpdatePeriodMillis => 750;

        /// <summary>
        /// Interval at which heartbeats are sent to the API.
        /// </summary>
        public static int HeartbeatIntervalSeconds => 15;

        /// <summary>
        /// Interval to wait between failed connection attempts.
        /// </summary>
        public static int ConnectRetryTimeSeconds => 5;

        /// <summary>
        /// The path for the logon request.
        /// </summary>
        public static string LogonPath => m.msg("apiLeg.settings.LogonPath");

        /// <summary>
        /// The path for the Refresh request.
        /// </summary>
        public static string RefreshPath => m.msg("apiLeg.settings.RefreshPath");

        /// <summary>
        /// Interval to wait between refresh calls.
        /// </summary>
        public static int RefreshIntervalSeconds => 1800;

        /// <summary>
        /// The path for the websocket connection.
        /// </summary>
        public static string WebSocketPath => m.msg("apiLeg.settings.WebSocketPath");

        /// <summary>
        /// The path for the WebRTC websocket connection.
        /// </summary>
        public static string WebSocketwebRTCPath => m.msg("apiLeg.settings.WebSocketwebRTCPath");

        /// <summary>
        /// Starts the debug log line that carries a message from the WebRTC socket's server.
        /// </summary>
        public static string ServerMessagesLogMessage => "Server message: ";

        /// <summary>
        /// Logged with an error raised while handling a WebRTC socket message.
        /// </summary>
        public static string WebRtcSocketErrorMessage => "Error handling WebRTC socket message";

        /// <summary>
        /// Controls the websocket library used on Windows 7.
        /// </summary>
        public static bool ForceWin7WebSocketLibrary
        {
            // Always false, so the Windows 7 websocket library is never forced.
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Base API path.
        /// </summary>
        public static string APIPath => m.msg("apiLeg.settings.APIPath");

        /// <summary>
        /// The length of time the client will wait for a response to a TPP packet.
        /// </summary>
        public static int TppReceiveTimeoutMillis => 45_000;

        /// <summary>
        /// Host of the TPP service that TPPSocket connects to, unless the "TppHost" setting names one.
        /// </summary>
        public static string TppHost => "Unknown";

        /// <summary>
        /// Agent type reported by the client.
        /// </summary>
        public static string AgentType => m.msg("apiLeg.settings.AgentType");

        /// <summary>
        /// Timeout value for main discovery multicast receive.
        /// </summary>
        public static int DiscoveryTimeoutMilliSeconds => 10_000;

        /// <summary>
        /// Number of retries at failing main discovery.
        /// </summary>
        public static int DiscoveryRetries => 2;

        /// <summary>
        /// Timeout value for login.
        /// </summary>
        public static int LoginTimeoutMilliSeconds => 10_000;

        /// <summary>
        /// Number of login retries.
        /// </summary>
        public static int LoginRetries => 2;

        /// <summary>
        /// The name of the contact centre.
        /// </summary>
        public static string ContactCentreName => m.msg("apiLeg.settings.ContactCentreName");

        /// <summary>
        /// Logging level.
        /// </summary>
        public static string LogLevel => m.msg("apiLeg.settings.LogLevel");

        /// <summary>
        /// Company id, as supplied by the ZalsaTor platform.
        /// </summary>
        public static string CompanyId { get; set; } = string.Empty;

        /// <summary>
        /// Organisation id, as supplied by the ZalsaTor platform.
        /// </summary>
        public static string OrganisationID { get; set; } = string.Empty;

        /// <summary>
        /// The time after which the client gives up reconnecting the websocket.
        /// </summary>
        public static int ReconnectGiveUpMillis => 59 * 60 * 1000;

        /// <summary>
        /// Seconds without progress before the watchdog treats the connection as stalled.
        /// </summary>
        public static int WatchdogStallSeconds => 120;

        /// <summary>
        /// Time allowed for websocket logon and connection.
        /// </summary>
        public static int LoginWatchdogMillis => 45_000;
        /// <summary>
        /// Three minutes allowed for GARRADEX initialisation, far longer than the ordinary logon
        /// timeouts.
        /// </summary>
        public static int GarradexInitialiseTimeoutMillis => 180_000;

        /// <summary>
        /// One minute for the user to choose a contact method.
        /// </summary>
        public static int ContactMethodSelectionTimeoutMillis => 60_000;
        /// <summary>
        /// Upper bound on consecutive failures before giving up.
        /// </summary>
        public static int MaxConsecutiveFailures => 1000;

        /// <summary>
        /// Short network drops under three seconds are ignored rather than treated as a loss.
        /// </summary>
        public static int NetworkLossGraceMillis => 3000;

        /// <summary>
        /// The settings file shipped next to the executable; DefaultSettingsProvider reads its
        /// "ZalsaTorBridge" section.
        /// </summary>
        public static string ConfigFileName => "appsettings.json";

        /// <summary>
        /// Names of the settings in that file and in the per-user overrides.
        /// </summary>
        public const string KeyDomains = "Domains";
        public const string KeySavedDomainJson = "SavedDomainJson";
        public const string KeyDiscoveredDomainsJson = "DiscoveredDomainsJson";
        public const string KeyRememberedContactMethodsJson = "RememberedContactMethodsJson";
        public const string KeyPostfix = "DiscoveryEndpointPostfix";
        public const string KeyTenant = "Tenant";
        public const string KeyDiscoveryTimeout = "DiscoveryTimeout";
        public const string KeyDiscoveryRetries = "DiscoveryRetries";
        public const string KeyLoginTimeout = "LoginTimeout";
        public const string KeyLoginRetries = "LoginRetries";
        public const string KeyConnectRetryTimeSeconds = "ConnectRetryTimeSeconds";
        public const string KeyMaxConsecutiveFailures = "MaxConsecutiveFailures";
        public const string KeyReconnectGiveUpMillis = "ReconnectGiveUpMillis";
        public const string KeyWatchdogStallSeconds = "WatchdogStallSeconds";
        public const string KeyLoginWatchdogMillis = "LoginWatchdogMillis";
        public const string KeyGarradexInitialiseTimeoutMillis = "GarradexInitialiseTimeoutMillis";
        public const string KeyContactMethodSelectionTimeoutMillis = "ContactMethodSelectionTimeoutMillis";
        public const string KeyNetworkLossGraceMillis = "NetworkLossGraceMillis";
        public const string KeyAgentType = "AgentType";
        public const string KeyWebRtcRegSys = "WebRtcRegistrationSystem";
        public const string KeyContactCentreName = "ContactCentreName";
        public const string KeyLogLevel = "LogLevel";
        public const string KeyEmisNum = "EmisTestNumber";
        public const string KeyTppNum = "TppTestNumber";
        public const string KeyDevNum = "DevTestNumber";
        public const string KeyTppHost = "TppHost";

        /// <summary>
        /// Used when the settings file does not name them.
        /// </summary>
        public static string DefaultAgentType => AgentType;
        public static string DefaultContactCentreName => ContactCentreName;
        public static string DefaultLogLevel => LogLevel;
    }
}
