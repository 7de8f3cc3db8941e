using System;
using System.Diagnostics;

namespace NordaRio
{
    class InstallTasks
    {
        /// <summary>
        /// Hands the command to the framework's taskbar component through rundll32, hidden, and
        /// waits for it. The exit code is logged; any failure is logged and the caller goes on.
        /// </summary>
        internal static void ControlTaskbar(string command)
        {
            try
            {
                Process proc = new Process();
                proc.StartInfo.FileName = "rundll32.exe";
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.StartInfo.Arguments = "\"" + InstallUtils.getMainAppPath() + @"Resources\HPSFMessenger\HPSFTaskbar.dll" + "\",ControlTaskbar " + command;
                proc.Start();
                proc.WaitForExit();
                Program.LogMessage("ControlTaskbar " + command + " result: " + proc.ExitCode.ToString());
                proc.Close();
            }
            catch (Exception ex)
            {
                Program.LogMessage("InstallTasks::ControlTaskbar: Error: " + ex.Message);
            }
        }
    }
}
