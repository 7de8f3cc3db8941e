/*
 * Main parses its arguments, then runs a fixed sequence of setup steps inside one try block, so
 * the first step that throws skips all the steps after it and is only logged. After that block,
 * whether it failed or not, the messages buffered by HelpAndSupport are added to the log and the
 * whole log is written to the named file. Finally, unless the run is silent, the Completed dialog
 * shows the exit code of the main installation. LogMessage only forwards to the Log singleton,
 * which holds messages until WriteLogToFile runs.
 */
using System;
using System.Windows.Forms;

namespace NordaRio
{
    static class Program
    {
        /// <summary>
        /// Messages only collect in the Log singleton; nothing reaches disk until Main calls
        /// WriteLogToFile at its end.
        /// </summary>
        internal static void LogMessage(string message)
        {
            Log.Instance.LogMessage(message);
        }

        /// <summary>
        /// Arguments come in any order: /s runs silently, /log:name names the log file, and any
        /// other argument is the exit code of the main installation that the dialog reports.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool isSilent = false;
            string logFile = "";
            string exitCode = "0";
            // A later argument overrides an earlier one: "1603", "/S", "3010" leave isSilent true
            // and exitCode "3010". Only the switch names ignore case; the text after "/log:" keeps
            // its case.
            foreach (string arg in args)
            {
                if (arg.ToLowerInvariant() == "/s")
                    isSilent = true;
                else if (arg.ToLowerInvariant().StartsWith("/log:"))
                    logFile = arg.Substring("/log:".Length);
                else
                    exitCode = arg;
            }

            try
            {
                LogMessage("Installer version: " + InstallUtils.GetCurrentInstallerVersion());
                InstallUtils.SetOOBEMode(isSilent);
                InstallUtils.setAslLanguage();

                PatchSettings patchSettings = new PatchSettings();
                patchSettings.PatchSystemTray();
                patchSettings.SetUpdatesInstallOptin();
                patchSettings.UnregisterSysTray();
                patchSettings.UnregisterNetworkCheckIEPlugin();
                patchSettings.UnregisterNetworkCheckIEPluginDORDALIO8();

                // On a signature image CIPOptin is set to "1", as the tests assert; otherwise it
                // is taken from the existing value or the ini files.
                if (patchSettings.CheckIfSignatureImage())
                    CIPOptIn.setCIPForMSImage();
                else
                    CIPOptIn.setCIPOptin();

                // These branding and Help and Support steps run only when IsHPMachine is true.
                if (InstallUtils.IsHPMachine)
                {
                    patchSettings.ExtractHPLogo();
                    patchSettings.SetSimpleModeHelpandSupport();
                    patchSettings.RenameStartMenu();
                    HelpAndSupport.CleanupHSC();
                    HelpAndSupport.SetNewEscPageKeys();
                    HelpAndSupport.SetOEMInformation();
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, and every step after the one that threw is skipped.
                LogMessage("Program::Main: Error: " + ex.Message);
            }

            // HelpAndSupport collects its own messages; they reach the log file only through here.
            LogMessage(HelpAndSupport.sbInstall.ToString());
            // This sits outside the try block, so the log is written even after a failed step.
            Log.Instance.WriteLogToFile(logFile);

            if (!isSilent)
                Application.Run(new Completed(exitCode));
        }
    }
}
