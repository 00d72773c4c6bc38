/*
 * STAND-IN for the logging library (Evritra.TVT.Core.Logging). Each call appends one dated line to
 * SimpleTap.log in the temporary folder (Path.GetTempPath()).
 */
using System;
using System.Globalization;
using System.IO;

namespace Evritra.TVT.Core.Logging
{
    public static class CLog
    {
        private static readonly object s_lock = new object();

        private static readonly string s_logPath = Path.Combine(Path.GetTempPath(), "SimpleTap.log");

        public static void writeError(string message, string source)
        {
            Write("ERROR", message, source, null);
        }

        public static void writeWarning(string message, string source)
        {
            Write("WARNING", message, source, null);
        }

        public static void writeException(string message, string source, Exception exception)
        {
            Write("EXCEPTION", message, source, exception);
        }

        public static void writeException(string message, string source, Exception exception, int level, object context, object data)
        {
            Write("EXCEPTION", message, source, exception);
        }

        private static void Write(string kind, string message, string source, Exception exception)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} {1} [{2}] {3}{4}",
                DateTime.Now, kind, source, message, exception == null ? string.Empty : " | " + exception);
            try
            {
                lock (s_lock)
                {
                    File.AppendAllText(s_logPath, line + Environment.NewLine);
                }
            }
            catch (IOException)
            {
                // A log that cannot be written must not stop the caller.
            }
        }
    }
}
