using System;
using System.IO;
using Windows.Storage;
using NLog;
using NLog.Layouts;
using NLog.Targets;

namespace ZalsaTor.Services;

/// <summary>
/// Static NLog front end: a daily rolling log.txt plus numbered archives under the local app data
/// folder.
/// </summary>
public static class Logger
{
    private static ILogger? _LoggerConsult;
    private static ILogger? _LoggerGen;

    /// <summary>
    /// Resolved once in the static initializer, so every path below shares the same root.
    /// </summary>
    private static readonly string _rootPath = GetLocalAppDataPath();
    private static readonly string _logFilePath = Path.Combine(_rootPath, "ZalsaTor", "Data", "Logs", "log.txt");
    private static readonly string _logArchiveFilePath = Path.Combine(_rootPath, "ZalsaTor", "Data", "Logs", "LogArchives", "{#####}.txt");
    private static readonly string _layout = @"${longdate} ${level} ${message}";

    private static readonly FileArchivePeriod _archiveEvery = FileArchivePeriod.Day;
    private static readonly ArchiveNumberingMode _archiveNumbering = ArchiveNumberingMode.DateAndSequence;
    private static readonly string _archiveDateFormat = "yyyy-MM-dd";
    /// <summary>
    /// Up to 21 archives are kept; with daily rolling and size splits above 1 MB, a busy day can
    /// use several of them.
    /// </summary>
    private static readonly int _maxArchiveFiles = 21;
    private static readonly long _archiveAboveSize = 1048576; //equates to 1MB


    public static ILogger GenLogger
    {
        get
        {
            if (_LoggerGen == null)
            {
                _LoggerGen = LogManager.GetLogger("GenLogger");
            }
            return _LoggerGen;
        }
    }

    public static void SetupLogging()
    {
        // The level is read once at setup, so a settings change takes effect only when
        // SetupLogging runs again.
        var loggingLevel = GetLoggingLevel();

        // Directory errors are caught and written to the console, so setup continues and relies on
        // CreateDirs on the target.
        EnsureLogDirectoryExists();
        LogManager.Setup().LoadConfiguration(builder =>
        {
            builder.ForLogger().FilterMinLevel(loggingLevel).WriteTo(CreateLogFileTarget());
        });

        // Both loggers are re-fetched after configuration is loaded so they write to the new file
        // target.
        _LoggerConsult = LogManager.GetLogger("ConsultLogger");
        _LoggerGen = LogManager.GetLogger("GenLogger");
    }

    private static void EnsureLogDirectoryExists()
    {
        try
        {
            var logDir = Path.GetDirectoryName(_logFilePath);
            if (!string.IsNullOrEmpty(logDir) && !Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }

            var archiveDir = Path.GetDirectoryName(_logArchiveFilePath);
            if (!string.IsNullOrEmpty(archiveDir) && !Directory.Exists(archiveDir))
            {
                Directory.CreateDirectory(archiveDir);
            }
        }
        catch (Exception ex)
        {
            // Can't use Logger here - it's being initialized
            // Writing to console as last resort
            Console.WriteLine($"Warning: Could not create log directories: {ex.Message}");
        }
    }

#pragma warning disable SYSLIB1045
    private static string GetLocalAppDataPath()     // this method needs explanation.  You cannot use windows.storage in a unit testing project, and it will throw an error
    {                                               // where windows.storage cannot be found (only in testing project).  Trick is to try windows.storage auto fetch and catch
        try                                         // the exception and resolve using System.Environment
        {
            // Off Windows the call cannot load, and trying leaves a WinRT module whose finalizer
            // fails later and ends the process.
            if (!OperatingSystem.IsWindows()) return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return ApplicationData.Current.LocalFolder.Path;
        }
        catch (Exception)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }
    }
#pragma warning restore SYSLIB1045

    private static FileTarget CreateLogFileTarget()
    {
        return new FileTarget
        {
            Layout = _layout,
            FileName = _logFilePath,
            ArchiveFileName = _logArchiveFilePath,
            ArchiveEvery = _archiveEvery,
            ArchiveNumbering = _archiveNumbering,
            ArchiveDateFormat = _archiveDateFormat,
            MaxArchiveFiles = _maxArchiveFiles,
            ArchiveAboveSize = _archiveAboveSize,
            ConcurrentWrites = true,
            CreateDirs = true
        };
    }

    /// <summary>
    /// Does nothing until SetupLogging or WriteLogSeparatorLine has assigned the consult logger.
    /// </summary>
    public static void StoreLog(string message, LoggingEventFrom from)
    {
        string origin = from switch
        {
            LoggingEventFrom.CONTACT => "CALL: ",
            LoggingEventFrom.GARRADEX => "WEB: ",
            LoggingEventFrom.USER => "USER: ",
            _ => string.Empty
        };

        // The origin strings already end in ": ", so an entry looks like "CALL: message"; an
        // unknown source gives the message alone.
        _LoggerConsult?.Info(origin + message);
    }

    public static void WriteLogSeparatorLine()
    {
        if (_LoggerConsult == null)
        {
            _LoggerConsult = LogManager.GetLogger("ConsultLogger");
        }

        _LoggerConsult.Info(new string('~', 130));
    }
    private static LogLevel GetLoggingLevel()
    {
        var settings = new DefaultSettingsProvider();
        // Matching ignores case, and any unrecognised value falls back to Warn.
        return settings.LogLevel.ToUpper() switch
        {
            "TRACE" => LogLevel.Trace,
            "DEBUG" => LogLevel.Debug,
            "INFO" => LogLevel.Info,
            "WARN" => LogLevel.Warn,
            "ERROR" => LogLevel.Error,
            "FATAL" => LogLevel.Fatal,
            _ => LogLevel.Warn
        };
    }
}
