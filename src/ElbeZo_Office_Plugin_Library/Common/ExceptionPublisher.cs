/*
 * PublishEx always logs first and, unless told otherwise, then shows "Error: " plus the message.
 * PublishConsole prints only the message, with no log line.
 */
using System;

namespace ElbeZo_Office_Plugin_Library.Common
{
    // The add-in's messages go to standard output, its log to standard error: the Excel program shows both.
    public static class ExceptionPublisher
    {
        public static void PublishEx(Exception ex)
        {
            PublishEx(ex, true);
        }

        public static void PublishEx(Exception ex, bool showMessage)
        {
            LogEx(ex);
            if (showMessage)
            {
                PublishMessage("Error: " + ex.Message);
            }
        }

        public static void PublishMessage(string text)
        {
            Console.WriteLine(text);
        }

        public static void PublishDebug(string text)
        {
            Console.Error.WriteLine("debug: " + text);
        }

        public static void PublishConsole(Exception ex)
        {
            Console.WriteLine(ex.Message);
        }

        public static void LogEx(Exception ex)
        {
            // Log lines carry the exception's type name and message but no stack trace.
            Console.Error.WriteLine("log: " + ex.GetType().Name + ": " + ex.Message);
        }
    }
}
