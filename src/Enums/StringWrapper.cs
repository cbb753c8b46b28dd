namespace ZalsaTor.Enums;

/// <summary>
/// Stand-in for the hidden register-request strings: each member hands back its own name.
/// </summary>
public static class StringWrapper
{
    public static string LoginType => nameof(LoginType);
    public static string OatType => nameof(OatType);
    public static string Type => nameof(Type);
    public static string ResType => nameof(ResType);
}
