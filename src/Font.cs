namespace ZalsaTor;

/// <summary>
/// Keys of the font resources in App.xaml.
/// </summary>
public static class Font
{
    public const string OpenSansSemibold = "OpenSansSemibold";
    public const string OpenSansRegular = "OpenSansRegular";
}
