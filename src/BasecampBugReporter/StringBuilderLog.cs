using System;
using System.Text;

namespace Valvanix.BasecampBugReporter
{
    /// <summary>
    /// Keeps the reporter's log lines in memory and echoes each to the console.
    /// </summary>
    public static class StringBuilderLog
    {
        private static readonly StringBuilder _builder = new StringBuilder();

        /// <summary>
        /// Logs string.Format(format, args); a format given no args (an interpolated string) is logged as it is.
        /// </summary>
        public static void Log(string format, params object[] args)
        {
            LogNoFormatting(args.Length == 0 ? format : string.Format(format, args));
        }

        public static void LogNoFormatting(string text)
        {
            lock (_builder)
            {
                _builder.AppendLine(text);
            }
            Console.WriteLine(text);
        }
    }
}
