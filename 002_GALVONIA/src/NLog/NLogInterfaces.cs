/*
 * Defines filter outcomes, the layout contract that formats a log event into a string, a holder
 * for main, header and footer layouts, and delegates for logger reconfiguration and for
 * configuration changes and reloads.
 */
namespace NLog {
    /// <summary>
    /// Neutral is 0, so an unset result is Neutral.
    /// </summary>
    internal enum FilterResult : int {
        Neutral = 0,
        Log = 1,
        Ignore = 2,
        LogFinal = 3,
        IgnoreFinal = 4,
    }
    internal interface ILayout {
        string GetFormattedMessage(LogEventInfo logEvent);
        int NeedsStackTrace();
        bool IsVolatile();
        void Precalculate(LogEventInfo logEvent);
        void Initialize();
        void Close();
        void PopulateLayouts(LayoutCollection layouts);
    }
    internal interface ILayoutWithHeaderAndFooter {
        ILayout Layout {
            get;
            set;
        }
        ILayout Header {
            get;
            set;
        }
        ILayout Footer {
            get;
            set;
        }
    }
    internal delegate void LoggerReconfiguredDelegate(Logger logger);
    internal delegate void LoggingConfigurationChanged(NLog.Config.LoggingConfiguration oldConfig, NLog.Config.LoggingConfiguration newConfig);
    internal delegate void LoggingConfigurationReloaded(bool succeeded, System.Exception ex);
}
