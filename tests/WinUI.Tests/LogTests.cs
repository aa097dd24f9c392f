using CSInterface;
using System;
using System.IO;
using Xunit;

namespace WinUI.Tests
{
    public class LogTests
    {
        [Fact]
        public void DebugAndErrorReachTheLogFile()
        {
            // A fresh mark means lines from earlier runs in the same log cannot pass the asserts.
            string mark = Guid.NewGuid().ToString("N");
            UILog.Debug("debug " + mark);
            UILog.Error("error " + mark);
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "ui.log");
            // ReadWrite sharing is needed because the logger still holds the file open for
            // writing.
            using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string text = reader.ReadToEnd();
                Assert.Contains("|DEBUG|ui|debug " + mark, text);
                Assert.Contains("|ERROR|ui|error " + mark, text);
            }
        }
    }
}
