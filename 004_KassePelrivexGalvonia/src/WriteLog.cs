/*
 * Logging for the bridge. WriteLogFile prefixes the text with the local time and appends that line
 * to the log file under a lock. It then raises LogLine with the same line, even when the file
 * write failed, since that exception is swallowed. OnLogFileEvent turns a LogFileArgs error into
 * one "Fehler Class.Method: message" entry, adding the stack trace when there is an exception. It
 * puts the workstation in front only when the sender is a GalvoniaDevice.
 */
using System;
using System.IO;

namespace KassePelrivexGalvonia
{
    /// <summary>
    /// An error reported by one of the terminal classes.
    /// </summary>
    public class LogFileArgs : EventArgs
    {
        public Exception Error;
        public string Method;
        public string Message;
        public string ClassName;

        public LogFileArgs(Exception e, string method, string message, string className)
        {
            Error = e;
            Method = method;
            Message = message;
            ClassName = className;
        }
    }

    /// <summary>
    /// Writes the bridge's log file (KassePelrivexGalvonia.log in clsVariablen.Path) and hands
    /// every line to LogLine, which frmOM shows.
    /// </summary>
    internal static class WriteLog
    {
        public static event EventHandler<string> LogLine;

        private static readonly object sync = new object();

        public static void WriteLogFile(string text)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text;
            try
            {
                lock (sync) File.AppendAllText(clsVariablen.GetPath + "KassePelrivexGalvonia.log", line + Environment.NewLine);
            }
            catch (Exception)
            {
            }
            // The handler is copied first, so one removed after the null check (as frmOM.Dispose
            // does) is not called through a null reference.
            EventHandler<string> handler = LogLine;
            if (handler != null) handler(null, line);
        }

        public static void WriteLogFile(string text, IGalvoniaState state)
        {
            WriteLogFile(text + " " + (state == null ? string.Empty : state.GetType().Name));
        }

        public static void OnLogFileEvent(object sender, LogFileArgs e)
        {
            GalvoniaDevice OD = sender as GalvoniaDevice;
            WriteLogFile((OD != null ? OD.WS + " " : string.Empty) + "Fehler " + e.ClassName + "." + e.Method + ": " + e.Message
                + (e.Error != null ? Environment.NewLine + e.Error.StackTrace : string.Empty));
        }
    }
}
