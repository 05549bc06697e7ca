using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace PdfEditor.Services
{
    /// <summary>
    /// Centralized logging service for the PDF Editor application.
    /// Logs include file name and line number for easy debugging.
    /// </summary>
    public static class LoggingService
    {
        private static readonly object _lock = new object();
        private static string? _logFilePath;
        private static bool _isInitialized;

        /// <summary>
        /// Initializes the logging service with a log file path.
        /// </summary>
        public static void Initialize(string? logFilePath = null)
        {
            // Without a path the file is named for the day Initialize runs, so a process that
            // stays open past midnight keeps writing to that first day's file.
            _logFilePath = logFilePath ?? GetDefaultLogPath();
            // Set before the directory is created, so if creation fails Log will not call
            // Initialize again and file logging stays off for the rest of the process.
            _isInitialized = true;

            // Ensure directory exists
            try
            {
                var directory = Path.GetDirectoryName(_logFilePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }
            catch
            {
                // If the log directory can't be created, file logging is disabled
                _logFilePath = null;
            }
        }

        /// <summary>
        /// Gets the default log file path in the app data folder.
        /// </summary>
        private static string GetDefaultLogPath()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(appData, "EaglePdfEditor", "logs", $"pdfeditor_{DateTime.Now:yyyy-MM-dd}.log");
        }

        /// <summary>
        /// Logs an informational message.
        /// </summary>
        public static void LogInfo(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            Log(LogLevel.Info, message, null, memberName, filePath, lineNumber);
        }

        /// <summary>
        /// Logs a warning message.
        /// </summary>
        public static void LogWarning(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            Log(LogLevel.Warning, message, null, memberName, filePath, lineNumber);
        }

        /// <summary>
        /// Logs an error message with optional exception details.
        /// </summary>
        public static void LogError(string message, Exception? exception = null, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            Log(LogLevel.Error, message, exception, memberName, filePath, lineNumber);
        }

        /// <summary>
        /// Logs a debug message (only compiled in DEBUG builds).
        /// </summary>
        [Conditional("DEBUG")]
        public static void LogDebug(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            Log(LogLevel.Debug, message, null, memberName, filePath, lineNumber);
        }

        /// <summary>
        /// Logs an exception with full details.
        /// </summary>
        public static void LogException(Exception exception, string? context = null, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            var message = string.IsNullOrEmpty(context)
                ? $"Exception: {exception.Message}"
                : $"{context}: {exception.Message}";

            Log(LogLevel.Error, message, exception, memberName, filePath, lineNumber);
        }

        /// <summary>
        /// Internal logging method.
        /// </summary>
        private static void Log(LogLevel level, string message, Exception? exception, string memberName, string filePath, int lineNumber)
        {
            // The initialized check is not locked, so two threads logging first at the same moment
            // can both run Initialize. They compute the same default path, so this is harmless.
            if (!_isInitialized)
            {
                Initialize();
            }

            var fileName = Path.GetFileName(filePath);
            var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // ToUpper plus PadRight(7) keeps the level column seven characters wide, e.g. "INFO
            // " and "WARNING".
            var levelStr = level.ToString().ToUpper().PadRight(7);
            var location = $"{fileName}:{lineNumber} [{memberName}]";
            
            var logEntry = $"{timestamp} [{levelStr}] {location} - {message}";
            
            if (exception != null)
            {
                // The exception lines start with "\n" but the entry ends with Environment.NewLine,
                // so on Windows one entry mixes LF and CRLF line endings.
                logEntry += $"\n  Exception: {exception.GetType().Name}: {exception.Message}";
                if (exception.StackTrace != null)
                {
                    logEntry += $"\n  StackTrace: {exception.StackTrace}";
                }
            }

            // Write to log file
            if (!string.IsNullOrEmpty(_logFilePath))
            {
                try
                {
                    // The lock serialises appends within this process only. Another process
                    // writing the same file can still make AppendAllText throw, and the catch
                    // below swallows that.
                    lock (_lock)
                    {
                        File.AppendAllText(_logFilePath, logEntry + Environment.NewLine);
                    }
                }
                catch
                {
                    // Silently fail if we can't write to the log file
                    // This prevents logging failures from crashing the app
                }
            }
        }

        /// <summary>
        /// Gets the current log file path.
        /// </summary>
        public static string? GetLogFilePath() => _logFilePath;

        /// <summary>
        /// Cleans up old log files (keeps last N days).
        /// </summary>
        public static void CleanupOldLogs(int daysToKeep = 7)
        {
            if (string.IsNullOrEmpty(_logFilePath)) return;

            try
            {
                var directory = Path.GetDirectoryName(_logFilePath);
                if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory)) return;

                // With the default of 7, a file created more than seven days before now, counted
                // to the current time of day, is deleted. A daysToKeep of zero or less removes
                // every matching file older than now or later, including today's file.
                var cutoffDate = DateTime.Now.AddDays(-daysToKeep);
                var logFiles = Directory.GetFiles(directory, "pdfeditor_*.log");

                foreach (var file in logFiles)
                {
                    try
                    {
                        // Age is judged by the file's creation time, not by the date in its name,
                        // so a copied or restored log counts from when it was recreated.
                        if (File.GetCreationTime(file) < cutoffDate)
                        {
                            File.Delete(file);
                        }
                    }
                    catch
                    {
                        // Ignore errors when deleting individual files
                    }
                }
            }
            catch
            {
                // Ignore cleanup errors
            }
        }
    }
}
