/*
 * Declares getting the running Version and parsing a named version string with a logger.
 */
using System;
using NLog;

namespace ZalsaTor.Services
{
    public interface IApplicationVersionProvider
    {
        Version GetRunningVersion();
        Version TryParseOrNull(string versionString, string versionName, ILogger logger);
    }
}
