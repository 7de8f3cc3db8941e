/*
 * Maintains the OEM part of the Windows Help and Support registry and content folder, and logs
 * every outcome to the shared sbInstall buffer instead of throwing. CleanupHSC deletes OEM content
 * folders that hold no .h1s files, along with their namespace subkeys. It then drops the home and
 * escalation topic keys when no remaining folder supplies those pages. SetNewEscPageKeys writes
 * the escalation redirect only when none is set, and SetOEMInformation closes a running help
 * window before marking help as customized.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

internal class HelpAndSupport
{
    /// <summary>
    /// Escalation topic key under HKLM; CleanupHSC builds the identical path as escalationKeyPath,
    /// so a cleanup run can remove what SetNewEscPageKeys writes.
    /// </summary>
    private static string OEMKeyPath = @"Software\Microsoft\Assistance\Client\1.0\Namespaces\OEM\TopicProperties\\mshelp://help/?id=escalation";
    /// <summary>
    /// Log buffer shared by all three methods; it is only appended to here, so messages from
    /// several calls accumulate.
    /// </summary>
    public static StringBuilder sbInstall = new StringBuilder();

    public static void CleanupHSC()
    {
        string OEMNameSpacePath = @"Software\Microsoft\Assistance\Client\1.0\Namespaces\OEM";
        string escalationKeyPath = OEMNameSpacePath + @"\TopicProperties\\mshelp://help/?id=escalation";
        string homeKeyPath = OEMNameSpacePath + @"\TopicProperties\\mshelp://help/?id=home";
        // The content folder sits on the system drive: for a system directory of
        // C:\Windows\system32 the root is C:\ and this gives C:\Windows\Help\OEM.
        string OEMContentPath = Path.GetPathRoot(Environment.SystemDirectory) + @"Windows\Help\OEM";

        RegistryKey keyNameSpace = Registry.LocalMachine.OpenSubKey(OEMNameSpacePath, writable: true);
        var hasHomePage = false;
        var hasEscPage = false;

        // A missing OEM help folder holds no pages, so both keys below are dropped.
        foreach (string folderPath in Directory.Exists(OEMContentPath) ? Directory.GetDirectories(OEMContentPath) : new string[0])
        {
            // Keeps the text after the last backslash, e.g. ...\OEM\Foo gives Foo, which is also
            // the name of the namespace subkey deleted below.
            string folderName = folderPath.Substring(folderPath.LastIndexOf("\\") + 1);
            if (folderName.ToLowerInvariant() != "scripts")
            {
                // remove folder with no content
                if (Directory.GetFiles(folderPath, "*.h1s").Length == 0)
                {
                    try
                    {
                        sbInstall.AppendLine("Removing OEM folder and reg key for " + folderName);
                        Directory.Delete(folderPath, recursive: true);
                    }
                    catch (Exception ex)
                    {
                        sbInstall.AppendLine("Error removing " + folderPath + ": " + ex.Message);
                    }
                    // A separate try block lets the subkey deletion still run when the folder
                    // deletion failed; a null keyNameSpace also ends up in this catch and is
                    // logged.
                    try
                    {
                        keyNameSpace.DeleteSubKeyTree(folderName);
                    }
                    catch (Exception ex)
                    {
                        sbInstall.AppendLine("Error removing key: " + OEMNameSpacePath + "\\" + folderName + ": " + ex.Message);
                    }
                }
                else
                {
                    // Only folders that still hold .h1s files reach here, and a name match in any
                    // one of them is enough to keep that topic key.
                    if (Directory.GetFiles(folderPath, "*homepage*.h1s").Length != 0)
                    {
                        hasHomePage = true;
                    }
                    if (Directory.GetFiles(folderPath, "*escalation*.h1s").Length != 0)
                    {
                        hasEscPage = true;
                    }
                }
            }
        }

        // Checked only after the whole scan, so a page found in any folder keeps its key; a key
        // that is already absent makes the deletion fail and is logged.
        if (!hasHomePage)
        {
            sbInstall.AppendLine("Removing home page key");
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(homeKeyPath);
            }
            catch (Exception ex)
            {
                sbInstall.AppendLine("Error removing key: " + homeKeyPath + ": " + ex.Message);
            }
        }
        if (!hasEscPage)
        {
            sbInstall.AppendLine("Removing escalation page key");
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(escalationKeyPath);
            }
            catch (Exception ex)
            {
                sbInstall.AppendLine("Error removing key: " + escalationKeyPath + ": " + ex.Message);
            }
        }
    }

    public static void SetNewEscPageKeys()
    {
        try
        {
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(OEMKeyPath, writable: true);
            if (regKey == null)
            {
                regKey = Registry.LocalMachine.CreateSubKey(OEMKeyPath);
            }
            // A missing RedirectUrl reads as the empty default, so both missing and empty values
            // get the new RedirectUrl and CSS, while an existing redirect is left as it is.
            var currectRedirectUrl = (string)regKey.GetValue("RedirectUrl", "");
            if (currectRedirectUrl == "")
            {
                sbInstall.AppendLine("Setting esc page keys");
                regKey.SetValue("RedirectUrl", @"mshelp://OEM/?id=hp.psg.escalation");
                regKey.SetValue("CSS", @"mshelp://OEM/?id=hp.psg.csescalation");
            } else
            {
                sbInstall.AppendLine("Esc page key is already set to " + currectRedirectUrl);
            }
        }
        catch (Exception ex)
        {
            sbInstall.AppendLine("An Error occured setting escalation page reg keys in SetNewEscPageKeys: " + ex.Message);
        }
    }

    public static void SetOEMInformation()
    {
        try
        {
            // Index 0 throws when no HelpPane process is running; the empty catch ignores that and
            // any kill failure, and only the first match is ended.
            Process.GetProcessesByName("HelpPane")[0].Kill();
        }
        catch
        {
        }
        try
        {
            // If the OEMInformation key cannot be opened, the null result throws here and the
            // catch only logs it, so no values are written.
            Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation", writable: true).SetValue("HelpCustomized", 1, RegistryValueKind.DWord);
            RegistryKey keyHSC = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation", writable: true);
            keyHSC.SetValue("SupportAppURL", @"hpsupportassistant://GetAssist?LaunchPoint=51", RegistryValueKind.String);
            keyHSC.SetValue("SupportURL", "http://support.vendor.example");
        }
        catch (Exception ex)
        {
            sbInstall.AppendLine("An Error occured setting HelpCustomized in SetHelpCustomzedKeyForWin8: " + ex.Message);
        }
    }
}
