using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Management;

namespace NordaRio
{
        #region Start Installation Logs Region
        /// <summary>
        /// Class that creates installation log
        /// </summary>
        class Log
        {

            private static object _locker = new object();
            private static Log _instance = null;
            private static StringBuilder sbInstall;

            public static Log Instance
            {

                get
                {
                    // Double-checked lock so concurrent first calls create a single instance. The
                    // buffer itself is appended without locking.
                    if (_instance == null)
                    {
                        lock (_locker)
                        {
                            if (_instance == null)
                            {
                                _instance = new Log();
                            }
                        }
                    }
                    return _instance;
                }
            }

            private Log()
            {
                sbInstall = new StringBuilder();
            }

            internal void LogMessage(string message)
            {
                // Null or empty messages are skipped, so LogMessage("") never adds a blank line.
                if (!string.IsNullOrEmpty(message))
                {
                    sbInstall.AppendLine(DateTime.Now.ToString() + ": " + message);
                }
            }
       
            /// <summary>
            /// With an empty logFile a timestamped name is written into the temp folder; otherwise
            /// logFile's file name is appended to there. That file is copied to the first existing
            /// system.sav logs folder. When neither folder exists pathToLog stays empty, File.Copy
            /// throws and that copy is skipped by the catch.
            /// </summary>
            internal void WriteLogToFile(string logFile)
            {
                try
                {
                    string strFileName = "DORDALIO_Setup_" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".txt";
                    if (logFile != "")
                        strFileName = Path.GetFileName(logFile);

                    File.AppendAllText(Path.GetTempPath() + strFileName, sbInstall.ToString());

                    string pathToLog = string.Empty;
                    if (Directory.Exists(Path.Combine(Path.GetPathRoot(Environment.SystemDirectory) + @"system.sav\logs")))
                    {
                        pathToLog = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), @"system.sav\logs\" + strFileName);
                    }
                    else if (Directory.Exists(
                                        Path.Combine(Path.GetPathRoot(Environment.SystemDirectory) + @"Recovery\OEM\LOGS\SYSTEM.SAV\logs")))
                    {
                        pathToLog = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), @"Recovery\OEM\LOGS\SYSTEM.SAV\logs\" + strFileName);
                    }
                    File.Copy(Path.GetTempPath() + strFileName, pathToLog, true);
                }
                catch (Exception)
                {
                    //just continue... not critical
                }
            }
        }
        #endregion
} 
