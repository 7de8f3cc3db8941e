/*
 * Applies post-install adjustments to an installed support framework. It hides its taskbar icon,
 * turns tray notifications off, deletes a scheduled opt-in task and silently unregisters COM DLLs
 * with regsvr32. It also sets an updates opt-in flag, writes the Windows OEM help information
 * (model, manufacturer, logo), extracts that logo from embedded resources and moves a Start menu
 * shortcut. Registry paths come from Get64BitPath, which uses Wow6432Node only when an installed
 * Version value is found there, while file paths come from InstallUtils. Most steps swallow their
 * own exceptions, so one failed step does not stop the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Management;

namespace NordaRio
{
    class PatchSettings
    {


        #region Patch Functions

        #region Patch Systray

        /// <summary>
        /// The steps run in this order; SetNotifyTrayFlag has no handler, so an exception from it
        /// would also skip DeleteOptinTask.
        /// </summary>
        internal void PatchSystemTray()
        {          
            InstallTasks.ControlTaskbar("HideTaskbarIcon");
            SetNotifyTrayFlag();
            DeleteOptinTask();            
        }
         
        /// <summary>
        /// Returns @"Wow6432Node\" only when HPActiveSupport under Wow6432Node exists and has a
        /// Version value, and "" otherwise, including on any registry error. Unlike
        /// InstallUtils.Str64RegPath, the result is not cached.
        /// </summary>
        string Get64BitPath()
        {
            try
            {
                string str64RegPath = "";
                if (Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\IXVEVO\HPActiveSupport") != null)
                {
                    if (Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\IXVEVO\HPActiveSupport").GetValue("Version", null) != null)
                        str64RegPath = @"Wow6432Node\";
                }
                return str64RegPath;
            }
            catch { return ""; }
        }

        internal void SetNotifyTrayFlag()
        {
            // Get64BitPath is evaluated on each call; it stays consistent here because nothing
            // between the calls writes a Version value.
            if (Registry.LocalMachine.OpenSubKey(@"Software\" + Get64BitPath() + "IXVEVO\\HPActiveSupport\\HPSF") == null)
            {
                Registry.LocalMachine.CreateSubKey(@"Software\" + Get64BitPath() + "IXVEVO\\HPActiveSupport\\HPSF");
            }
            Registry.LocalMachine.OpenSubKey(@"Software\" + Get64BitPath() + "IXVEVO\\HPActiveSupport\\HPSF", true).SetValue("NotifyTray", "0");
            Program.LogMessage("Set Notify Tray Flag to 0");
        }
        #endregion

        #region Unregister DLL

        /// <summary>
        /// Unregisters the taskbar DLL under the main application folder; any failure is absorbed
        /// inside UnRegisterDll.
        /// </summary>
        internal void UnregisterSysTray()
        {
            UnRegisterDll(InstallUtils.getMainAppPath() + @"Resources\HPSFMessenger\HPSFTaskbar.dll");
        }

        /// <summary>
        /// Both the 32-bit and the x64 plugin paths are passed to regsvr32 whether or not the files
        /// exist.
        /// </summary>
        internal void UnregisterNetworkCheckIEPlugin()
        {
            Program.LogMessage("Unregistering: " + InstallUtils.getMainAppPath() + @"Resources\HPNetworkCheck\HPNetworkCheckPlugin.dll");
            UnRegisterDll(InstallUtils.getMainAppPath() + @"Resources\HPNetworkCheck\HPNetworkCheckPlugin.dll");
            Program.LogMessage("Unregistering: " + InstallUtils.getMainAppPath() + @"Resources\HPNetworkCheck\HPNetworkCheckPluginx64.dll");
            UnRegisterDll(InstallUtils.getMainAppPath() + @"Resources\HPNetworkCheck\HPNetworkCheckPluginx64.dll");
        }

        /// <summary>
        /// Targets the framework folder under a different directory within the 32-bit Program
        /// Files, and only calls regsvr32 for files that exist; each log line is written either
        /// way.
        /// </summary>
        internal void UnregisterNetworkCheckIEPluginDORDALIO8()
        {
            string dllUnregPathx86 = InstallUtils.progFilesPath + @"\Hewlett-Calmelix\IXVEVO Support Framework\" + @"Resources\HPNetworkCheck\HPNetworkCheckPlugin.dll";
            string dllUnregPath64 = InstallUtils.progFilesPath+ @"\Hewlett-Calmelix\IXVEVO Support Framework\" + @"Resources\HPNetworkCheck\HPNetworkCheckPluginx64.dll";
            Program.LogMessage("Unregistering: " + dllUnregPathx86);
            if (File.Exists(dllUnregPathx86))
            {
                UnRegisterDll(dllUnregPathx86);
            }
            Program.LogMessage("Unregistering: " + dllUnregPath64);
            if (File.Exists(dllUnregPath64))
            {
                UnRegisterDll(dllUnregPath64);
            }
        }

        /// <summary>
        /// Runs regsvr32 with /u (unregister) and /s (no message boxes) on the quoted path and
        /// waits for it to finish. The exit code is not read and start failures are swallowed, so
        /// the caller never learns the outcome.
        /// </summary>
        void UnRegisterDll(string dllPath)
        {
            Process proc = new Process();
            proc.StartInfo.FileName = "regsvr32.exe";
            // UseShellExecute must be false for CreateNoWindow to take effect.
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            try
            {
                proc.StartInfo.Arguments = " /u /s \"" + dllPath + "\"";
                proc.Start();
                proc.WaitForExit();
                proc.Close();
            }
            catch (Exception) { }
        }
        #endregion

        #region Updates Optin

        /// <summary>
        /// Sets Install to "1" under HPHC with no handler, so a missing HPHC key makes OpenSubKey
        /// return null and the resulting exception reaches the caller.
        /// </summary>
        internal void SetUpdatesInstallOptin()
        {
            Registry.LocalMachine.OpenSubKey(@"Software\" + Get64BitPath() + "IXVEVO\\HPActiveSupport\\HPHC", true).SetValue("Install", "1");
            Program.LogMessage("Set Updates Install Optin to 1");
            
        }
        #endregion





        /// <summary>
        /// Delegates to ProductInfo, which decides from SMBIOS feature bytes or, when those are
        /// unavailable, from flag files.
        /// </summary>
        internal bool CheckIfSignatureImage()
        {
            ProductInfo pInfo = new ProductInfo();
            return pInfo.IsMicrosoftSignature;
        }

        #region Win8 specifics
        /// <summary>
        /// First closes a running HelpPane, then writes OEMInformation values: HelpCustomized as
        /// DWORD 0, Model from WMI, Manufacturer from InstallUtils.GetManufacturer, and a Logo path
        /// equal to the file ExtractHPLogo writes.
        /// </summary>
        internal void SetSimpleModeHelpandSupport()
        {
            try
            {
                Process[] helpPane = Process.GetProcessesByName("HelpPane");
                // Only the first HelpPane process is killed; with none running, the index throws
                // and the catch moves on.
                helpPane[0].Kill();
            }
            catch { }
            try
            {
                RegistryKey oem = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\OEMInformation", true);
                if (oem != null)
                {
                    oem.SetValue("HelpCustomized", 0, RegistryValueKind.DWord);
                    oem.SetValue("Model", GetPCModelName());
                    oem.SetValue("Manufacturer", InstallUtils.GetManufacturer());
                    oem.SetValue("Logo", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\IXVEVO\\Images\\hp_logo_100x100.bmp");

                    Program.LogMessage("Set HelpCustomized in SetHelpCustomzedKeyForWin8");
                }
            }
            catch (Exception ex) { Program.LogMessage("An Error occured setting HelpCustomized in SetHelpCustomzedKeyForWin8: " + ex.Message); }

        }

        #region Wmi Query for ModelName
        /// <summary>
        /// Returns SystemProductName of the first MS_SystemInformation object in root\wmi. An empty
        /// result gives "", and a null collection from wmiCall throws in the foreach and also gives
        /// "".
        /// </summary>
        private string GetPCModelName()
        {
            try
            {
                ManagementObjectCollection getSetting = wmiCall("wmi", "Select * from MS_SystemInformation");
                foreach (System.Management.ManagementObject mob in getSetting)
                    return mob["SystemProductName"].ToString();
            }
            catch { return ""; }
            return "";
        }

        /// <summary>
        /// Runs the query against \\localhost\root\&lt;nSpace&gt;, so nSpace "wmi" gives root\wmi;
        /// returns null instead of throwing when the search cannot be set up.
        /// </summary>
        private static ManagementObjectCollection wmiCall(string nSpace, string query)
        {
            try
            {
                System.Management.ManagementScope ms = new System.Management.ManagementScope(@"\\localhost\root\" + nSpace);
                System.Management.ObjectQuery obq = new ObjectQuery(query);
                System.Management.ManagementObjectSearcher mobs = new System.Management.ManagementObjectSearcher(ms, obq);
                return mobs.Get();
            }
            catch { return null; }
        }
        #endregion

        #region Extract IXVEVO Logo
        /// <summary>
        /// Writes the embedded bitmap to CommonApplicationData\IXVEVO\Images only when the file is
        /// not already there, creating the folder first. An existing file is never replaced, and
        /// errors are ignored.
        /// </summary>
        public void ExtractHPLogo()
        {
            try
            {
                string strDestination = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\IXVEVO\\Images\\hp_logo_100x100.bmp";
                if (!File.Exists(strDestination))
                {
                    if (!Directory.Exists(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\IXVEVO\\Images"))
                        Directory.CreateDirectory(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\IXVEVO\\Images");
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("NordaRio.hp_logo_100x100.bmp"))
                    {
                        byte[] image = new byte[stream.Length];
                        stream.Read(image, 0, image.Length);
                        using (BinaryWriter binaryWriter = new BinaryWriter(File.Open(strDestination,FileMode.Create)))
                        {
                            binaryWriter.Write(image);
                        }

                    }
                    Program.LogMessage("Extracted logo for help and support");

                }
            }
            catch { }
        }

        /// <summary>
        /// Moves the assistant shortcut from the "IXVEVO Help and Support" Start menu folder to
        /// "IXVEVO". Any shortcut already at the destination is deleted first, because File.Move
        /// will not overwrite.
        /// </summary>
        internal void RenameStartMenu()
        {
            try
            {
                string strStartMenuSource = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Microsoft\\Windows\\Start Menu\\Programs\\IXVEVO Help and Support";
                string strStartMenuDestination = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Microsoft\\Windows\\Start Menu\\Programs\\IXVEVO";
                if (!Directory.Exists(strStartMenuDestination))
                {
                    Directory.CreateDirectory(strStartMenuDestination);
                }
                if (File.Exists(strStartMenuDestination + "\\IXVEVO Support Assistant.lnk"))
                {
                    File.Delete(strStartMenuDestination + "\\IXVEVO Support Assistant.lnk");
                }
                if (File.Exists(strStartMenuSource + "\\IXVEVO Support Assistant.lnk"))
                {
                    File.Move(strStartMenuSource + "\\IXVEVO Support Assistant.lnk", strStartMenuDestination + "\\IXVEVO Support Assistant.lnk");
                }
                // The old folder is removed only when it holds no files. A missing folder makes
                // GetFiles throw, which ends the method in the catch before the log line.
                DirectoryInfo dir = new DirectoryInfo(strStartMenuSource);
                if(dir.GetFiles().Length<1)
                Directory.Delete(strStartMenuSource);
                Program.LogMessage("Extracted logo for help and support");
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Deletes the opt-in task through schtasks, where /F suppresses the confirmation prompt,
        /// and logs the exit code; a nonzero code is only logged.
        /// </summary>
        internal void DeleteOptinTask()
        {
            try
            {
                string strTaskName = @"Opt-in For IXVEVO Support Assistant Quick Start";
                ProcessStartInfo processInfo = new ProcessStartInfo();
                processInfo.FileName = Path.GetPathRoot(Environment.SystemDirectory) + "Windows\\system32\\SCHTASKS.exe";
                processInfo.Arguments = "/Delete /TN \"\\Velvito-Calmelix\\IXVEVO Support Assistant\\" + strTaskName + "\" /F";
                processInfo.CreateNoWindow = true;
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                Process process = new Process();
                process.StartInfo = processInfo;
                process.Start();
                process.WaitForExit();
                Program.LogMessage("Delete Optin Task result: " + process.ExitCode.ToString());
            }
            catch { }
        }
        #endregion
        #endregion
    }
}
