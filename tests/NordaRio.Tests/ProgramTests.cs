using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace NordaRio.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void SilentRunWritesItsLogAndTheTraySetting()
        {
            string logName = "nordario-test-" + Guid.NewGuid().ToString("N") + ".txt";
            string logPath = Path.Combine(Path.GetTempPath(), logName);
            try
            {
                ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NordaRio.exe") + "\" /s /log:" + logName);
                info.UseShellExecute = false;
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process proc = Process.Start(info))
                {
                    proc.WaitForExit();
                }

                string log = File.ReadAllText(logPath);
                Assert.Contains("1.0.0.0", log);
                Assert.Contains("IsPreinstall", log);
                Assert.Contains("Set Notify Tray Flag to 0", log);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\IXVEVO\HPActiveSupport\HPSF"))
                {
                    Assert.Equal("0", key.GetValue("NotifyTray"));
                }
            }
            finally
            {
                File.Delete(logPath);
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\IXVEVO", false);
            }
        }
    }
}
