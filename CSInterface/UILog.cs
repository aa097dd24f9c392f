using System;
using System.IO;
using NLog;

namespace CSInterface
{
    public class UILog
    {
        /// <summary>
        /// Stays null when no NLog.config exists, which turns every UILog call into a no-op.
        /// </summary>
        private static Write Write;
        static UILog()
        {
            // The check runs once, in the static constructor, so a config file added after first
            // use is not picked up until the process restarts.
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\NLog.config"))
            {
                Write = new Write();
            }
        }
        public static void Debug(string message)
        {
            if (Write != null)
                Write.Debug(message);
        }
        public static void Error(Exception err)
        {
            if (Write != null)
                Write.Error(err);
        }
        public static void Error(string msg)
        {
            if (Write != null)
                Write.Error(msg);
        }
    }
    class Write
    {
        public Logger log;
        public Write()
        {
            // All messages go through the logger named "ui".
            log = LogManager.GetLogger("ui");
        }
        public void Debug(string message)
        {
            log.Debug(message);
        }
        public void Error(Exception err)
        {
            log.Error(err);
        }
        public void Error(string message)
        {
            log.Error(message);
        }
    }
}
