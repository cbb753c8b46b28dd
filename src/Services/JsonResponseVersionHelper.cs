/*
 * Parses a string such as "1.2.3" into a Version; on null or bad input it logs a warning naming
 * versionName and returns null.
 */
using System;
using System.Diagnostics.Contracts;
using NLog;

namespace ZalsaTor.Services
{
    public static class JsonResponseVersionHelper
    {
        [Pure]
        public static Version? TryParseOrNull(string? versionString, string versionName, ILogger logger)
        {
            if (Version.TryParse(versionString, out var result)) 
            {
                return result;
            }

            logger.Warn("Failed to parse " + versionName + ": " + versionString);
            return null;
        }
    }
}
