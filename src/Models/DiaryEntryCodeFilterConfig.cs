/*
 * Holds three unvalidated strings that configure a diary entry code filter.
 */
namespace ZalsaTor.Models;

public class DiaryEntryCodeFilterConfig
{
    public string Value { get; set; }
    public string Scheme { get; set; }
    public string MapScheme { get; set; }
}
