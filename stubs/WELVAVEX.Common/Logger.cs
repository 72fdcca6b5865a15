// Stand-in for the WELVAVEX.Common library (WELVAVEX.Common.Logger), which is not available:
// written from its callers here, with only the members they use.
using global::Serilog.Events;
using WELVAVEX.Common.Logger.Enums;

namespace WELVAVEX.Common.Logger
{
    /// <summary>
    ///     Writes the program's messages and statistics.
    /// </summary>
    public interface ILogger
    {
        void LogMessage(LogTo logTo, MessageLevel level, string source, string message);

        void LogStatistic(string name, string value);
    }
}

namespace WELVAVEX.Common.Logger.Enums
{
    /// <summary>
    ///     Where a message is meant to go.
    /// </summary>
    public enum LogTo
    {
        NotSet,
        Console,
        Log,
        ETW,
        Both
    }

    /// <summary>
    ///     How important a message is.
    /// </summary>
    public enum MessageLevel
    {
        Trace,
        Debug,
        Verbose,
        Information,
        Important,
        System,
        Warning,
        Error
    }
}

namespace WELVAVEX.Common.Logger.Serilog
{
    /// <summary>
    ///     The logger that writes every message through Serilog's <c>Log.Logger</c>.
    /// </summary>
    public class Serilogger : ILogger
    {
        private Serilogger()
        {
        }

        public static ILogger Instance { get; } = new Serilogger();

        public void LogMessage(LogTo logTo, MessageLevel level, string source, string message)
        {
            global::Serilog.Log.Logger.Write(ToEventLevel(level), "[{Source:l}] {Message:l}", source, message);
        }

        public void LogStatistic(string name, string value)
        {
            global::Serilog.Log.Logger.Information("{Statistic:l}: {Value:l}", name, value);
        }

        private static LogEventLevel ToEventLevel(MessageLevel level)
        {
            switch (level)
            {
                case MessageLevel.Trace:
                case MessageLevel.Verbose:
                    return LogEventLevel.Verbose;
                case MessageLevel.Debug:
                    return LogEventLevel.Debug;
                case MessageLevel.Warning:
                    return LogEventLevel.Warning;
                case MessageLevel.Error:
                    return LogEventLevel.Error;
                default:
                    return LogEventLevel.Information;
            }
        }
    }
}
