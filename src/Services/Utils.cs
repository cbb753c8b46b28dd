using System.Xml.Linq;
using ZalsaTor.Services.GARRADEXCommunicationsBase;

namespace ZalsaTor.Services;

/// <summary>
/// Small helpers shared by the GP-system links.
/// </summary>
public static class Utils
{
    /// <summary>
    /// Text that is not a whole number gives 0, which no patient has.
    /// </summary>
    public static int StringToInt32(string text) => int.TryParse(text, out var number) ? number : 0;

    /// <summary>
    /// Patients as they may go to the log: their ids only, no names or dates.
    /// </summary>
    public static string EditPatientsDetails(List<Patient> patients) => string.Join(", ", patients.Select(p => p.DBID));

    /// <summary>
    /// Replaces the last count characters with '*', e.g. ("07700900123", 4) gives "0770090****".
    /// </summary>
    public static string HideLastCharacters(string? text, int count)
    {
        text ??= string.Empty;
        var shown = Math.Max(0, text.Length - count);
        return text[..shown] + new string('*', text.Length - shown);
    }

    /// <summary>
    /// The text of an element given as XML, e.g. "&lt;n&gt;123&lt;/n&gt;" gives "123".
    /// </summary>
    public static string GetValueFromXMLStringElement(string xmlElement) => XElement.Parse(xmlElement).Value;

    public static Version? GetRunningVersion() => new ApplicationVersionProvider().GetRunningVersion();

    public static string GetStringFromElement(XElement element) => element.ToString(SaveOptions.DisableFormatting);
}
