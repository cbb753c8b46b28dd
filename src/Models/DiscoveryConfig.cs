using System.Collections.Generic;

namespace ZalsaTor.Models;

public class DiscoveryConfig
{
    [Newtonsoft.Json.JsonProperty("domains")]
    public List<DomainInfo> Domains { get; set; }
    
    /// <summary>
    /// Milliseconds, as the JSON name says; zero is kept as zero if the key is absent.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("login_timeout_ms")]
    public int LoginTimeout { get; set; }
    
    [Newtonsoft.Json.JsonProperty("login_retries")]
    public int LoginRetries { get; set; }

    [Newtonsoft.Json.JsonProperty("warning_client_version")]
    public string WarningClientVersion { get; set; }

    [Newtonsoft.Json.JsonProperty("minimum_client_version")]
    public string MinimumClientVersion { get; set; }
}

/// <summary>
/// The discovery JSON nests its settings under "zalsator", so this wrapper must be deserialised
/// first.
/// </summary>
public class DiscoveryConfigWrapper
{
    /// <summary>
    /// Null when the "zalsator" key is absent.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("zalsator")]
    public DiscoveryConfig XConn { get; set; }
}

public class DomainInfo
{

    [Newtonsoft.Json.JsonProperty("domain")]
    public string Domain { get; set; }
    
    [Newtonsoft.Json.JsonProperty("description")]
    public string Description { get; set; }
}
