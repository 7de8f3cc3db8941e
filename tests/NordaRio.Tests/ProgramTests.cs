/*
 * Runs the built NordaRio.exe under Mono as a separate silent process with a /log argument, then
 * checks both the log it wrote to the temp folder and the tray flag it left in the registry.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace NordaRio.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void SilentRunWritesItsLogUnderItsFileNameInTempAndTheTraySetting()
        {
            string logName = "nordario-test-" + Guid.NewGuid().ToString("N") + ".txt";
            string logPath = Path.Combine(Path.GetTempPath(), logName);
            try
            {
                // /log: gets a full path in the test folder, yet the log is read from the temp
                // folder, so only its file name is used.
                ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NordaRio.exe") + "\" /s /log:" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, logName));
                info.UseShellExecute = false;
                // MONO_IOMAP=all lets Mono map the program's backslashed Windows paths.
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process proc = Process.Start(info))
                {
                    proc.WaitForExit();
                }

                // The log must contain the installer version, an IsPreinstall line and the tray
                // message written by PatchSystemTray.
                string log = File.ReadAllText(logPath);
                Assert.Contains("1.0.0.0", log);
                Assert.Contains("IsPreinstall", log);
                Assert.Contains("Set Notify Tray Flag to 0", log);
                Assert.Equal("0", TestMachine.Value(@"Software\IXVEVO\HPActiveSupport\HPSF", "NotifyTray"));
            }
            finally
            {
                File.Delete(logPath);
                TestMachine.DeleteKey(@"Software\IXVEVO");
            }
        }
    }
}
