/*
 * Supplies the running version, preferring the packaged app identity and falling back to the
 * assembly version. It also parses version strings from settings, logging a warning and returning
 * null when a string is invalid.
 */
using ZalsaTor.Interfaces;
using NLog;
using System;
using System.Reflection;
using Windows.ApplicationModel;
using ILogger = NLog.ILogger;

namespace ZalsaTor.Services
{
    public class ApplicationVersionProvider : IApplicationVersionProvider
    {
        public Version GetRunningVersion()
        {
            try
            {
                PackageVersion windowsPackageVersion = Package.Current.Id.Version;
                return new Version(windowsPackageVersion.Major, windowsPackageVersion.Minor, windowsPackageVersion.Build, windowsPackageVersion.Revision);
            }
            catch
            {
                // Package.Current throws when the app runs without package identity, so any
                // failure falls back to the assembly version, then to 1.0.0.0.
                return Assembly.GetExecutingAssembly().GetName().Version ?? new Version(1, 0, 0, 0);
            }
        }

        public Version TryParseOrNull(string versionString, string versionName, ILogger logger)
        {
            // Version.TryParse needs two to four numeric parts, so "1" or "1.x" fails and reaches
            // the warning below.
            if (Version.TryParse(versionString, out Version result))
            {
                return result;
            }

            logger.Warn("The version specified in the AgentSettings for " + versionName + " is invalid: " + versionString);
            return null;
        }
    }
}
