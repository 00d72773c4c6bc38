/*
 * STAND-IN for the customer-feedback service (Evritra.TVT.CustomerFeedback.Manager). It sends
 * nothing: each event is recorded as one line in CustomerFeedback.log in the temporary folder
 * (Path.GetTempPath()): the time, the provider, then every field as name=value, tab-separated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Evritra.TVT.CustomerFeedback.Manager
{
    public static class CustomerFeedbackManager
    {
        private static readonly object s_lock = new object();

        private static readonly string s_logPath = Path.Combine(Path.GetTempPath(), "CustomerFeedback.log");

        public static string UserId
        {
            get { return Environment.UserName; }
        }

        public static string MachineId
        {
            get { return Environment.MachineName; }
        }

        public static void LogEvent(string provider, IDictionary<string, string> data)
        {
            StringBuilder line = new StringBuilder();
            line.Append(DateTime.Now.ToString("o", CultureInfo.InvariantCulture)).Append('\t').Append(provider);
            foreach (KeyValuePair<string, string> field in data)
            {
                line.Append('\t').Append(field.Key).Append('=').Append(field.Value);
            }
            lock (s_lock)
            {
                File.AppendAllText(s_logPath, line.ToString() + Environment.NewLine);
            }
        }
    }
}
