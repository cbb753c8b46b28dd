namespace ZalsaTor;

/// <summary>
/// Stand-in for the app's hidden message lookup: hands back the key it is given.
/// </summary>
public static class m
{
    public static string msg(string key) => key;

    public static string msg(string section, string key) => key;
}

/// <summary>
/// Stand-in for the app's hidden string table: hands back the number it is given as text.
/// </summary>
public static class l
{
    public static string ls(int key) => key.ToString();
}
