/*
 * Compares the running application version against the minimum and warning versions from settings.
 * It returns whether an update is required, recommended or not needed, along with message and
 * caption text for the user. The running version comes from an injected provider, and the
 * parameterless constructor supplies ApplicationVersionProvider.
 */
using System;
using ZalsaTor.Interfaces;

namespace ZalsaTor.Services
{
    public class ApplicationVersionChecker
    {
        private readonly IApplicationVersionProvider _versionProvider;

        public ApplicationVersionChecker()
            : this(new ApplicationVersionProvider())
        {
        }

        public ApplicationVersionChecker(IApplicationVersionProvider applicationVersionProvider)
        {
            _versionProvider = applicationVersionProvider;
        }

        public ApplicationVersionCheckerResult CheckAndHandleVersion(
            ISettingsProvider settingsProvider,
            out string message,
            out string caption)
        {
            var runningVersion = _versionProvider.GetRunningVersion();
            caption = $"{settingsProvider.AgentType} - Update Available";

            if (runningVersion.CompareTo(settingsProvider.MinimumClientVersion) < 0)
            {
                message = $"Your installed version of the application {_versionProvider.GetRunningVersion()} is outdated. " +
                          "Please update immediately.";
                return ApplicationVersionCheckerResult.UpdateRequired;
            }

            // The comparison is <=, so running exactly the warning version still gets the
            // recommendation.
            if (runningVersion.CompareTo(settingsProvider.WarningClientVersion) <= 0)
            {
                message = $"A newer version of the software is available - your version {runningVersion} will continue to function " +
                          $"for a period of time. Please update to stay secure and up to date.";

                return ApplicationVersionCheckerResult.UpdateRecommended;
            }

            // Both outputs are null when the version is up to date, so the caption set above does
            // not leak out.
            message = null;
            caption = null;
            return ApplicationVersionCheckerResult.UpToDate;
        }
    }
}
