/*
 * Appends timestamped lines to mve.log in the log folder. Verbose messages are written only when
 * trace logging is enabled; errors are always written.
 */
using System;
using System.IO;

namespace mveEngine
{
    public class Logger
    {
        public static readonly Logger LoggerInstance = new Logger();

        public static string LogFile
        {
            get { return Path.Combine(ApplicationPaths.AppLogPath, "mve.log"); }
        }

        public void ReportVerbose(string text)
        {
            if (Config.Instance.EnableTraceLogging)
            {
                this.Write("Verbose", text);
            }
        }

        public void ReportException(string text, Exception ex)
        {
            this.Write("Error", text + Environment.NewLine + ex);
        }

        private void Write(string level, string text)
        {
            // Locking the shared instance serializes writes from several threads within this
            // process, such as WaitingWindow's worker thread.
            lock (this)
            {
                // Each line holds a sortable local timestamp, the level and the text. Error text
                // includes the exception's full string with its stack trace.
                File.AppendAllText(LogFile, string.Format("{0:s} {1}: {2}{3}", DateTime.Now, level, text, Environment.NewLine));
            }
        }
    }
}
