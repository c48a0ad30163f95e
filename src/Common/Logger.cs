using System;
using System.IO;
using Serilog;

namespace zenmerio.rdr.common
{
    /// <summary>
    /// The daemon's log, over Serilog
    /// </summary>
    public static class Logger
    {
        public static ILogger _logger = Serilog.Core.Logger.None;

        /// <summary>
        /// The folder of the log file, where collected data is written too
        /// </summary>
        internal static string LogFolder = Directory.GetCurrentDirectory();

        public static void Init(string fileName, bool console)
        {
            LogFolder = Path.GetDirectoryName(fileName);
            var config = new LoggerConfiguration().WriteTo.RollingFile(fileName);
            if (console)
                config.WriteTo.Console();
            _logger = config.CreateLogger();
        }

        public static void Information(string message)
        {
            _logger.Information(message);
        }

        public static void Warning(string message)
        {
            _logger.Warning(message);
        }

        public static void Error(string message)
        {
            _logger.Error(message);
        }

        public static void Error(Exception ex)
        {
            _logger.Error(ex.GetFullMessage());
        }

        /// <summary>
        /// Logs the exception with its stack trace
        /// </summary>
        public static void ErrorEx(Exception ex)
        {
            _logger.Error(ex, ex.GetFullMessage());
        }
    }
}
