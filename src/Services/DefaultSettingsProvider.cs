/*
 * Settings come from two JSON sources, both loaded once in the constructor. The bundled file's
 * "ZalsaTorBridge" section goes into _configData, and a flat key/value override file goes into
 * _runtimeData. Every getter funnels through GetValue, which checks the override map first and
 * turns the stored JsonElement into a string, int, double, bool or JSON-array string. Writable
 * properties call SetValue, which changes only the override map and then rewrites the whole
 * override file. Getters fall back to an AppSettings default or an empty string when a key is
 * missing or of the wrong kind, and many setters throw NotSupportedException.
 */
using ZalsaTor.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text.Json;
using System.Linq;

namespace ZalsaTor.Services
{
    /// <summary>
    /// Default settings provider that reads settings from a JSON config file
    /// next to the executable and overrides from
    /// %LocalAppData%\ZalsaTorBridge\settings.json, with the overrides taking precedence.
    /// </summary>
    public class DefaultSettingsProvider : ISettingsProvider
    {
        /// <summary>
        /// Keys from the bundled file's section, with values kept as the parsed JsonElements.
        /// </summary>
        private readonly Dictionary<string, object> _configData;
        /// <summary>
        /// Looked up before _configData; holds JsonElements after loading and whatever SetValue was
        /// given afterwards.
        /// </summary>
        private readonly Dictionary<string, object> _runtimeData;
        private readonly string _configFilePath;
        private readonly string _runtimeConfigPath;
        /// <summary>
        /// Guards both dictionaries and the override file; Monitor locks are re-entrant, so
        /// SetValue can call SaveConfig while already holding it.
        /// </summary>
        private readonly object _configLock = new();
        /// <summary>
        /// Set directly or as a side effect of reading Domains.
        /// </summary>
        private bool _testMode;
        private Version _warningClientVersion;
        private Version _minimumClientVersion;

        public DefaultSettingsProvider()
        {
            _configData = new Dictionary<string, object>();
            _runtimeData = new Dictionary<string, object>();

            // 1) packaged config next to exe
            var appDir = AppContext.BaseDirectory;
            _configFilePath = Path.Combine(appDir, AppSettings.ConfigFileName);

            // 2) runtime overrides under LocalAppData
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var runtimeDir = Path.Combine(localAppData, "ZalsaTorBridge");
            // Created up front (a no-op if the folder exists) so SaveConfig's write does not fail
            // on a missing folder.
            Directory.CreateDirectory(runtimeDir);
            _runtimeConfigPath = Path.Combine(runtimeDir, "settings.json");

            // Files are read only here, so edits to either file after construction are not seen by
            // this instance.
            LoadConfig();
        }

        public bool TestMode { get => _testMode; set => _testMode = value; }

        private void LoadConfig()
        {
            lock (_configLock)
            {
                // JSON USES A JSON PARSER SO BE CAREFUL OF FORMATTING

                try
                {
                    // BASE
                    if (File.Exists(_configFilePath))
                    {
                        var json = File.ReadAllText(_configFilePath);
                        // If the root is not a JSON object, TryGetProperty throws and the catch
                        // leaves _configData empty.
                        var root = JsonSerializer.Deserialize<JsonElement>(json);

                        // Only keys under the top-level "ZalsaTorBridge" object are used; other
                        // sections of the bundled file are ignored.
                        if (root.TryGetProperty("ZalsaTorBridge", out var appList))
                        {
                            foreach (var prop in appList.EnumerateObject())
                                _configData[prop.Name] = prop.Value;
                        }
                    }
                }
                catch (Exception)
                {
                }

                // DYNMAMIC OVERRIDE
                try
                {
                    if (File.Exists(_runtimeConfigPath))
                    {
                        var json = File.ReadAllText(_runtimeConfigPath);
                        // The override file is a flat object with no "ZalsaTorBridge" wrapper,
                        // matching what SaveConfig writes; a document that is just null
                        // deserializes to a null dictionary, hence the check.
                        var dict = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json);
                        if (dict != null)
                        {
                            foreach (var kvp in dict)
                                _runtimeData[kvp.Key] = kvp.Value;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private void SaveConfig()
        {
            lock (_configLock)
            {
                try
                {
                    // Only _runtimeData is serialized, so the file is replaced with the overrides
                    // alone and bundled values are never copied into it; a failed write is
                    // swallowed, leaving the in-memory value changed but unsaved.
                    var json = JsonSerializer.Serialize(_runtimeData, new JsonSerializerOptions { WriteIndented = true });
                    File.WriteAllText(_runtimeConfigPath, json);
                }
                catch
                {
                }
            }
        }

        public StringCollection Domains
        {
            get
            {
                // Pull the JSON-array string the config provided
                var raw = GetValue(AppSettings.KeyDomains) as string;

                // No data at all -> empty collection
                if (string.IsNullOrEmpty(raw))
                    return new StringCollection();

                // The value can be a JSON array in a settings file, which GetJsonValue has already
                // turned into a JSON string, or a string that holds one; for example
                // ["hostA","localhost:5000"] yields two entries and sets TestMode to true.
                try
                {
                    // Parse INTO an array of hosts
                    var arr = System.Text.Json.JsonSerializer.Deserialize<string[]>(raw);
                    var sc = new StringCollection();

                    // TestMode is only reassigned when parsing yields an array, so an empty or
                    // missing value leaves it as it was.
                    if (arr != null)
                    {
                        sc.AddRange(arr);

                        // Flip the TestMode flag ON if any entry contains “localhost”
                        TestMode = Array.Exists(arr,
                            d => d.IndexOf("localhost",
                                           StringComparison.OrdinalIgnoreCase) >= 0);
                    }

                    return sc;
                }
                catch
                {
                    // Swallow any JSON errors and fall back to an empty collection
                    return new StringCollection();
                }
            }
            set => throw new NotSupportedException("This setting is read-only in this build");
        }

        /// <summary>
        /// These three are stored as given by SetValue and read back as strings; a stored value of
        /// any other kind reads as an empty string.
        /// </summary>
        public string SavedDomainJson
        {
            get => GetValue(AppSettings.KeySavedDomainJson) as string ?? string.Empty;
            set => SetValue(AppSettings.KeySavedDomainJson, value);
        }

        public string DiscoveredDomainsJson
        {
            get => GetValue(AppSettings.KeyDiscoveredDomainsJson) as string ?? string.Empty;
            set => SetValue(AppSettings.KeyDiscoveredDomainsJson, value);
        }

        public string RememberedContactMethodsJson
        {
            get => GetValue(AppSettings.KeyRememberedContactMethodsJson) as string ?? string.Empty;
            set => SetValue(AppSettings.KeyRememberedContactMethodsJson, value);
        }

        public string DiscoveryEndpointPostfix
        {
            get => GetValue(AppSettings.KeyPostfix) as string ?? string.Empty;
            set => throw new NotSupportedException("This setting is read-only in this build");
        }

        /// <summary>
        /// Built on every read: tenant "T", no postfix, AgentType "A" gives "T/V4/tenant/Agent/A";
        /// with postfix "api" it gives "T/api/A", because a trailing slash is added to tenant and
        /// postfix when missing.
        /// </summary>
        public string DiscoveryEndpoint
        {
            get
            {
                var tenant = GetValue(AppSettings.KeyTenant) as string;
                var agentType = AgentType;
                var postfix = DiscoveryEndpointPostfix;

                // Returns null when no tenant is configured, before any URL is built.
                if (string.IsNullOrWhiteSpace(tenant)) return null;

                var url = tenant;
                if (!url.EndsWith("/")) url += "/";

                if (!string.IsNullOrWhiteSpace(postfix))
                {
                    if (!postfix.EndsWith("/")) postfix += "/";
                    url = url + postfix + agentType;
                }
                else
                {
                    url = url + "V4/tenant/Agent/" + agentType;
                }

                return url;
            }
            set => throw new NotSupportedException("This setting is read-only in this build");
        }

        /// <summary>
        /// Uses the same positive-int rule as ReadInt, with its own key and default.
        /// </summary>
        public int DiscoveryTimeout
        {
            get
            {
                var v = GetValue(AppSettings.KeyDiscoveryTimeout);
                return v is int i && i > 0 ? i : AppSettings.DiscoveryTimeoutMilliSeconds;
            }
            set => throw new NotSupportedException("This setting is read-only in this build");
        }

        public int DiscoveryRetries
        {
            get
            {
                var v = GetValue(AppSettings.KeyDiscoveryRetries);
                return v is int r && r > 0 ? r : AppSettings.DiscoveryRetries;
            }
            set => throw new NotSupportedException("This setting is read-only in this build");
        }

        public int LoginTimeout
        {
            get
            {
                var v = GetValue(AppSettings.KeyLoginTimeout);
                return v is int i && i > 0 ? i : AppSettings.LoginTimeoutMilliSeconds;
            }
            set => throw new NotSupportedException("This setting is read-only in this build");
        }

        public int LoginRetries
        {
            get
            {
                var v = GetValue(AppSettings.KeyLoginRetries);
                return v is int r && r > 0 ? r : AppSettings.LoginRetries;
            }
            set => throw new NotSupportedException("This setting is read-only in this build");
        }

        /// <summary>
        /// Only a positive number that fits an int counts; 0, negatives, 1.5 (read as double) or a
        /// quoted "5000" (read as string) all give the fallback.
        /// </summary>
        private int ReadInt(string key, int fallback)
        {
            var v = GetValue(key);
            return v is int i && i > 0 ? i : fallback;
        }

        /// <summary>
        /// Each of these calls ReadInt with its own key and AppSettings default.
        /// </summary>
        public int ConnectRetryTimeSeconds => ReadInt(AppSettings.KeyConnectRetryTimeSeconds, AppSettings.ConnectRetryTimeSeconds);
        public int MaxConsecutiveFailures => ReadInt(AppSettings.KeyMaxConsecutiveFailures, AppSettings.MaxConsecutiveFailures);
        public int ReconnectGiveUpMillis => ReadInt(AppSettings.KeyReconnectGiveUpMillis, AppSettings.ReconnectGiveUpMillis);
        public int WatchdogStallSeconds => ReadInt(AppSettings.KeyWatchdogStallSeconds, AppSettings.WatchdogStallSeconds);
        public int LoginWatchdogMillis => ReadInt(AppSettings.KeyLoginWatchdogMillis, AppSettings.LoginWatchdogMillis);
        public int GarradexInitialiseTimeoutMillis => ReadInt(AppSettings.KeyGarradexInitialiseTimeoutMillis, AppSettings.GarradexInitialiseTimeoutMillis);
        public int ContactMethodSelectionTimeoutMillis => ReadInt(AppSettings.KeyContactMethodSelectionTimeoutMillis, AppSettings.ContactMethodSelectionTimeoutMillis);
        public int NetworkLossGraceMillis => ReadInt(AppSettings.KeyNetworkLossGraceMillis, AppSettings.NetworkLossGraceMillis);

        /// <summary>
        /// Also supplies the last path segment of DiscoveryEndpoint.
        /// </summary>
        public string AgentType
        {
            get => GetValue(AppSettings.KeyAgentType) as string ?? AppSettings.DefaultAgentType;
            set => throw new NotSupportedException("This setting is read-only in this build");
        }

        public string WebRtcRegistrationSystem
        {
            get => GetValue(AppSettings.KeyWebRtcRegSys) as string ?? string.Empty;
            set => throw new NotSupportedException("This setting is read-only in this build");
        }

        public string ContactCentreName
        {
            get => GetValue(AppSettings.KeyContactCentreName) as string ?? AppSettings.DefaultContactCentreName;
            set => throw new NotSupportedException("This setting is read-only in this build");
        }

        public string LogLevel
        {
            get => GetValue(AppSettings.KeyLogLevel) as string ?? AppSettings.DefaultLogLevel;
            set => throw new NotSupportedException("This setting is read-only in this build");
        }

        public string EmisTestNumber
        {
            get => GetValue(AppSettings.KeyEmisNum) as string ?? string.Empty;
            set => throw new NotSupportedException("This setting is read-only in this build");
        }

        public string TppTestNumber
        {
            get => GetValue(AppSettings.KeyTppNum) as string ?? string.Empty;
            set => throw new NotSupportedException("This setting is read-only in this build");
        }

        public string DevTestNumber
        {
            get => GetValue(AppSettings.KeyDevNum) as string ?? string.Empty;
            set => throw new NotSupportedException("This setting is read-only in this build");
        }

        /// <summary>
        /// Unlike its neighbours this has no setter, so it is read-only by type rather than by
        /// throwing.
        /// </summary>
        public string TppHost => GetValue(AppSettings.KeyTppHost) as string ?? AppSettings.TppHost;

        public bool IsHttps
        {
            // Always true, whatever any settings file holds.
            get => true;
            set => throw new NotSupportedException("This setting is read-only in this build");
        }


        /// <summary>
        /// Held only in memory: never read from or written to either file, and null until set.
        /// </summary>
        public Version WarningClientVersion
        {
            get => _warningClientVersion;
            set => _warningClientVersion = value;
        }

        public Version MinimumClientVersion
        {
            get => _minimumClientVersion;
            set => _minimumClientVersion = value;
        }

        /// <summary>
        /// The override map wins, so a key present in both files returns the override value; any
        /// exception while converting becomes null, which callers treat as a missing key.
        /// </summary>
        private object GetValue(string key)
        {
            lock (_configLock)
            {
                try
                {
                    if (_runtimeData.ContainsKey(key)) return GetJsonValue(_runtimeData[key]);
                    if (_configData.ContainsKey(key)) return GetJsonValue(_configData[key]);
                    return null;
                }
                catch
                {
                    return null; // swallow
                }
            }
        }

        /// <summary>
        /// JsonElements map to plain values so callers can use "as string" and "is int"; objects
        /// and JSON null come back as the JsonElement itself, which those checks reject, and values
        /// stored by SetValue pass through unchanged.
        /// </summary>
        private object GetJsonValue(object value)
        {
            if (value is JsonElement el)
            {
                switch (el.ValueKind)
                {
                    case JsonValueKind.String:
                        return el.GetString();
                    case JsonValueKind.Number:
                        // Numbers with a fraction or outside int range, e.g. 1.5 or 3000000000,
                        // become double, so int settings fall back to their defaults.
                        return el.TryGetInt32(out var i) ? i : el.GetDouble();
                    case JsonValueKind.True: return true;
                    case JsonValueKind.False: return false;
                    case JsonValueKind.Array:
                        // return as a JSON‑encoded string so Domains can re‑parse
                        // Convert stored JSON value into a normalized JSON string
                        return GetJsonArrayString(el);
                    default:
                        return value;
                }
            }
            return value;
        }
        /// <summary>
        /// Keeps only string items, so ["a", 1, null, "b"] is re-serialized as ["a","b"].
        /// </summary>
        private string GetJsonArrayString(JsonElement arr)
        {
            var list = new List<string>();
            foreach (var v in arr.EnumerateArray())
            {
                if (v.ValueKind == JsonValueKind.String)
                {
                    var s = v.GetString();
                    if (s != null) list.Add(s);
                }
            }
            return JsonSerializer.Serialize(list);
        }

        /// <summary>
        /// Updates the override map and saves it at once; the catch only sees failures from the
        /// dictionary write, because SaveConfig swallows its own.
        /// </summary>
        private void SetValue(string key, object value)
        {
            lock (_configLock)
            {
                try
                {
                    _runtimeData[key] = value;
                    SaveConfig();
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException($"Failed to set app large '{key}'", ex);
                }
            }
        }
    }
}
