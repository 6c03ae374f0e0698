/*
 * Captures an error for later reporting, stamped with local time at construction; the properties
 * are set only in the constructor.
 */
using System;
using System.Text;

namespace IxroNor {
    public class PluginError {

        public String ErrorText { get; private set; }
        public String StackTrace { get; private set; }
        public DateTime DateOccured { get; private set; }

        public PluginError(string errorText, Exception error) {
            this.DateOccured = DateTime.Now;
            this.ErrorText = errorText ?? "";
            // A null exception gives an empty StackTrace. Otherwise StackTrace holds the message,
            // a line break, then the stack trace.
            if (error == null) { this.StackTrace = ""; return; }

            StringBuilder sb=new StringBuilder(error.Message);
            sb.AppendLine();
            sb.AppendLine(error.StackTrace);

            StackTrace = sb.ToString();
        }
    }
}
