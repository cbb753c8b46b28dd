namespace ZalsaTor.Services;

/// <summary>
/// API paths, relative to AppSettings.APIPath, that the contact-method calls share.
/// </summary>
public static class LocationConfig
{
    public const string ContactMethodEndpoint = "contactMethod";
}
