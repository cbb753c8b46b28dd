namespace ZalsaTor.Services;

/// <summary>
/// Named by CallService's <c>using static</c>, which uses none of its members; logging itself is
/// set up by <see cref="Logger"/>.
/// </summary>
public static class LogConfiguration
{
}
