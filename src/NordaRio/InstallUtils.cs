/*
 * Shared static helpers for an installer that detect the platform (the Wow6432Node registry prefix
 * and the Program Files (x86) folder), the setup state of the Windows image, the UI language and
 * the machine manufacturer, and that read or write settings under the IXVEVO keys in HKLM. Several
 * values are computed on first use and cached in static fields: the registry prefix, the
 * program-files path, the language, the manufacturer verdict and the localisation XML. Each of
 * these therefore reflects the machine at first access for the rest of the process. Most members
 * catch their own exceptions and fall back to a default such as "", "1", false or "en-US", logging
 * through Log.Instance or Program.LogMessage. CopyKey has no handler of its own.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Management;
using System.Globalization;
using System.Xml;
using System.Configuration;

namespace NordaRio
{
    class InstallUtils
    {

        /// <summary>
        /// Null means "not yet computed"; "" is a valid cached result on 32-bit systems, so the
        /// cache test is against null rather than emptiness.
        /// </summary>
        private static string m_str64RegPath = null;

        /// <summary>
        /// Treats the OS as 64-bit when notepad.exe exists under SysWOW64 on the system drive; the
        /// result is not cached, so each read checks the file again.
        /// </summary>
        internal static bool is64Bit
        {
            get
            {
                if (File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"windows\syswow64\notepad.exe"))
                    return true;
                else
                    return false;
            }
        }

        internal static string Str64RegPath
        {
            get
            {
                // Computed once and cached; every IXVEVO registry path below is built as
                // "Software\" + this + "IXVEVO...", so it must be either empty or end with a
                // backslash.
                if (m_str64RegPath == null)
                {
                    if (is64Bit)
                        m_str64RegPath = @"Wow6432Node\";
                    else
                        m_str64RegPath = "";
                }
                return m_str64RegPath;
            }
        }

        /// <summary>
        /// Returns true only when the Setup\State key is found and its ImageState value is
        /// non-empty and differs from "IMAGE_STATE_COMPLETE"; a missing key, an empty value or any
        /// exception gives false.
        /// </summary>
        internal static bool IsPreinstall()
        {
            bool bIsPreinstall = false;
            try
            {
                Log.Instance.LogMessage("IsPreinstall: Checking if presintall mode");
                string strRegKey = @"Software\Microsoft\Windows\CurrentVersion\Setup\State";

                // The native path is tried first, and the Wow6432Node path is used only when the
                // first key cannot be opened.
                RegistryKey currentKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strRegKey);
                if (currentKey == null)
                {
                    strRegKey = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Setup\State";
                    currentKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strRegKey);
                }
                if (currentKey != null)
                {
                    // The default "" sends a missing value into the IsNullOrEmpty test, which
                    // leaves the result false; a non-string value makes the cast throw, and the
                    // catch also turns that into false.
                    string strValue = (string)currentKey.GetValue("ImageState", "");

                    if (!(string.IsNullOrEmpty(strValue)))
                    {
                        Log.Instance.LogMessage(currentKey + " key is present, ImageState=" + strValue);
                        if (strValue != "IMAGE_STATE_COMPLETE")
                        {
                            bIsPreinstall = true;
                        }
                    }
                }
                else
                {
                    Log.Instance.LogMessage(currentKey + " key is null, returning false");
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMessage("Exception in IsPreinstall: " + ex.Message);
            }
            return bIsPreinstall;
        }

        /// <summary>
        /// Reads DORDALIOVersion from the exe's config file and normalises it through Version, so
        /// "1.02.3" comes back as "1.2.3". A missing setting or a malformed value yields an empty
        /// string.
        /// </summary>
        internal static string GetCurrentInstallerVersion()
        {

            string version = "";
            try
            {
                Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                version = new Version(configuration.AppSettings.Settings["DORDALIOVersion"].Value).ToString();
            }
            catch (Exception ex)
            {
                Log.Instance.LogMessage("exception in getCurrentInstallerVersion: " + ex.Message);
            }

            return version;
        }

        /// <summary>
        /// Localisation XML, loaded lazily by GetResourceTranslation from the embedded resource and
        /// kept for the rest of the process.
        /// </summary>
        private static XmlDocument _document = null;

        /// <summary>
        /// Returns the text of the node at "&lt;AslLanguage&gt;/&lt;strKey&gt;" under the root
        /// element of the embedded localisation XML; with AslLanguage "de-DE" and key "Title" the
        /// XPath is "de-DE/Title". A missing node, a missing resource or malformed XML all return
        /// "".
        /// </summary>
        internal static string GetResourceTranslation(string strKey)
        {
            try
            {
                if (_document == null)
                {
                    // The field is assigned before loading, so if the load throws it stays a
                    // non-null empty document; later calls then skip loading, fail on the lookup
                    // and return "".
                    _document = new XmlDocument();
                    if (_document.ChildNodes.Count < 1)
                    {
                        StreamReader sReader = null;
                        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("NordaRio.Installer_Localize.xml"))
                        {
                            sReader = new StreamReader(stream);
                            _document.LoadXml(sReader.ReadToEnd());
                        }
                    }
                }
                return _document.DocumentElement.SelectSingleNode(AslLanguage + "/" + strKey).InnerText;
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Empty means not yet resolved; every branch of the getter, the catch included, stores a
        /// non-empty tag, so the mapping runs at most once per process.
        /// </summary>
        private static string _aslLanguage = string.Empty;
        /// <summary>
        /// Maps the current UI culture to one of a fixed set of language tags by its first two
        /// letters. Unlisted languages, the invariant culture (empty name) and any exception all
        /// fall back to "en-US".
        /// </summary>
        internal static string AslLanguage
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(_aslLanguage))
                    {
                        // Lower-cased so that the exact comparisons against "pt-br", "zh-hk" and
                        // "zh-tw" match whatever casing the culture name uses.
                        string lang = CultureInfo.CurrentUICulture.Name.ToLowerInvariant();
                        if (!lang.Equals(""))
                        {
                            switch (lang.Substring(0, 2))
                            {
                                case "ar": _aslLanguage = "ar-SA"; break;
                                case "bg": _aslLanguage = "bg-BG"; break;
                                // Catalan, Galician and Basque UI cultures all share the es-ES
                                // strings.
                                case "ca": _aslLanguage = "es-ES"; break;
                                case "gl": _aslLanguage = "es-ES"; break;
                                case "eu": _aslLanguage = "es-ES"; break;
                                case "pt":
                                    // Only the exact name "pt-br" gets pt-BR; "pt", "pt-pt" or
                                    // "pt-ao" all become pt-PT.
                                    if (lang == "pt-br")
                                    {
                                        _aslLanguage = "pt-BR";
                                    }
                                    else
                                    {
                                        _aslLanguage = "pt-PT";
                                    }
                                    break;
                                case "cs": _aslLanguage = "cs-CZ"; break;
                                case "da": _aslLanguage = "da-DK"; break;
                                case "et": _aslLanguage = "et-EE"; break;
                                case "nl": _aslLanguage = "nl-NL"; break;
                                case "en": _aslLanguage = "en-US"; break;
                                case "fi": _aslLanguage = "fi-FI"; break;
                                case "fr": _aslLanguage = "fr-FR"; break;
                                case "de": _aslLanguage = "de-DE"; break;
                                case "el": _aslLanguage = "el-GR"; break;
                                case "he": _aslLanguage = "he-IL"; break;
                                case "hu": _aslLanguage = "hu-HU"; break;
                                case "it": _aslLanguage = "it-IT"; break;
                                case "ja": _aslLanguage = "ja-JP"; break;
                                case "ko": _aslLanguage = "ko-KR"; break;
                                case "lt": _aslLanguage = "lt-LT"; break;
                                case "lv": _aslLanguage = "lv-LV"; break;
                                case "nb": _aslLanguage = "nb-NO"; break;
                                // The three Norwegian codes nb, no and nn all collapse onto nb-NO.
                                case "no": _aslLanguage = "nb-NO"; break;
                                case "nn": _aslLanguage = "nb-NO"; break;
                                case "pl": _aslLanguage = "pl-PL"; break;
                                case "ro": _aslLanguage = "ro-RO"; break;
                                case "ru": _aslLanguage = "ru-RU"; break;
                                case "sk": _aslLanguage = "sk-SK"; break;
                                case "sl": _aslLanguage = "sl-SI"; break;
                                case "sr": _aslLanguage = "sr-BA"; break;
                                case "zh":
                                    // Exact-name matching: "zh-hk" and "zh-tw" get their own tags,
                                    // while every other Chinese name, such as "zh-sg" or a script
                                    // form like "zh-hant-tw", becomes zh-CN.
                                    if (lang == "zh-hk")
                                    {
                                        _aslLanguage = "zh-HK";
                                    }
                                    else if (lang == "zh-tw")
                                    {
                                        _aslLanguage = "zh-TW";
                                    }
                                    else
                                    {
                                        _aslLanguage = "zh-CN";
                                    }
                                    break;
                                case "es": _aslLanguage = "es-ES"; break;
                                case "sv": _aslLanguage = "sv-SE"; break;
                                case "th": _aslLanguage = "th-TH"; break;
                                case "tr": _aslLanguage = "tr-TR"; break;
                                case "uk": _aslLanguage = "uk-UA"; break;
                                default: _aslLanguage = "en-US"; break;
                            }
                        }
                        else
                        {
                            _aslLanguage = "en-US";
                        }
                    }
                }
                catch
                {
                    _aslLanguage = "en-US";
                }
                return _aslLanguage;
            }// end AslLanguage
        }
        /// <summary>
        /// Probes write access by creating or truncating an empty init.txt under Windows\help\oem
        /// on the system drive. Success is taken as admin rights and any exception as their
        /// absence; the probe file is left in place.
        /// </summary>
        internal static bool HasAdminRights()
        {
            try
            {
                File.WriteAllText(Path.GetPathRoot(Environment.SystemDirectory) + @"Windows\help\oem\init.txt", "");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Null until the first read of IsHPMachine; afterwards it holds the cached verdict, so
        /// neither the registry nor WMI is read again.
        /// </summary>
        private static bool? _isHPMachine;
        /// <summary>
        /// Cached after the first read. A registry value IsPHPC equal to "false" (case-insensitive)
        /// under IXVEVO\DORDALIOTest forces false; otherwise the WMI manufacturer string decides.
        /// </summary>
        public static bool IsHPMachine
        {
            get
            {
                //NOTE: IXVEVO KEY CHECK IN REGISTRY...
                //HKLM\Software\IXVEVO\DORDALIOTest - IsHPPC =  True/False  
                if (!_isHPMachine.HasValue)
                {
                    //NOTE: the key is there and is exists
                    using (RegistryKey hpKey = Registry.LocalMachine.OpenSubKey(@"Software\" + Str64RegPath + "IXVEVO\\DORDALIOTest"))
                    {
                        // Values such as "0" or "no" do not short-circuit; like "true", a missing
                        // key or a missing value, they fall through to the manufacturer check.
                        if (hpKey != null)
                        {
                            if (hpKey.GetValue("IsHPPC") != null)
                            {
                                if (string.Compare(hpKey.GetValue("IsHPPC").ToString(), "false", true) == 0)
                                {
                                    _isHPMachine = false;
                                    return false;
                                }
                            }
                        }
                    }

                    //NOTE: else...
                    _isHPMachine = false;


                    // The cache already holds false at this point, so an empty, null or unreadable
                    // manufacturer leaves false cached and WMI is not queried again.
                    string strManufacturer = GetManufacturer();


                    if (!string.IsNullOrEmpty(strManufacturer))
                    {
                        strManufacturer = strManufacturer.ToLowerInvariant();
                        // The " hp " test needs a space on both sides and a position above 0, so
                        // it matches a standalone word inside the name ("acme hp inc" gives index
                        // 4). A name beginning with "hp" is caught by StartsWith instead, and the
                        // two hyphen/space spellings and "solvorix" match anywhere.
                        if (strManufacturer.IndexOf(" hp ", 0, strManufacturer.Length) > 0 ||
                            strManufacturer.IndexOf("velvito-calmelix") > -1 ||
                            strManufacturer.IndexOf("velvito calmelix") > -1 ||
                            strManufacturer.StartsWith("hp") ||
                            strManufacturer.IndexOf("solvorix") > -1)
                        {
                            _isHPMachine = true;
                        }
                    }
                }

                return _isHPMachine.Value;
            }
        }

        /// <summary>
        /// Takes the Manufacturer of the first Win32_ComputerSystem instance that WMI returns. On a
        /// WMI failure it logs and returns "", and a null property value comes back as null.
        /// </summary>
        internal static string GetManufacturer()
        {
            ManagementObjectSearcher mosSet = new ManagementObjectSearcher("Select Manufacturer from Win32_ComputerSystem");
            string manufacturer = string.Empty;
            try
            {
                foreach (ManagementObject mo in mosSet.Get())
                {
                    manufacturer = (string)mo["Manufacturer"];
                    break;
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMessage("exception trying to get GetManufacturer: " + ex.Message);
            }
            finally
            {
                // Disposing in finally releases the searcher on both the success and the failure
                // path.
                mosSet.Dispose();
            }

            return manufacturer;
        }
        /// <summary>
        /// Writes PostOOBE under the HPSF key, creating the key if absent: "1" only when the image
        /// is in a pre-install state and the run is silent, "0" otherwise.
        /// </summary>
        internal static void SetOOBEMode(bool isSilent)
        {
            try
            {
                //Value 1: In Pre-install
                //Value 0: Post-install or any other user mode

                string strPreInstallValue = "0";

                // The non-short-circuit & makes IsPreinstall run, and log, even when isSilent is
                // false.
                if (InstallUtils.IsPreinstall() & isSilent)
                {
                    strPreInstallValue = "1";
                }

                RegistryKey hpKey = Registry.LocalMachine.OpenSubKey(@"Software\" + Str64RegPath + "IXVEVO\\HPActiveSupport\\HPSF", true);
                if (hpKey == null)
                {
                    hpKey = Registry.LocalMachine.CreateSubKey(@"Software\" + Str64RegPath + "IXVEVO\\HPActiveSupport\\HPSF");
                }

                //NOTE: "PostOOBE"="0" - 1 indicates OOBE
                hpKey.SetValue("PostOOBE", strPreInstallValue);
            }
            catch (Exception ex) { Log.Instance.LogMessage("InstallUtils::SetOOBEMode: Error: " + ex.Message); }
        }
        /// <summary>
        /// Persists the resolved AslLanguage as the Lang value under the HPHC key, creating the key
        /// if needed; this is the same tag GetResourceTranslation uses for its lookups.
        /// </summary>
        internal static void setAslLanguage()
        {
            try
            {
                string strLang = AslLanguage;
                RegistryKey hpKey = Registry.LocalMachine.OpenSubKey(@"Software\" + Str64RegPath + "IXVEVO\\HPActiveSupport\\HPHC", true);
                if (hpKey == null)
                {
                    hpKey = Registry.LocalMachine.CreateSubKey(@"Software\" + Str64RegPath + "IXVEVO\\HPActiveSupport\\HPHC");
                }
                hpKey.SetValue("Lang", strLang);
                Program.LogMessage("Setting Language Key: " + strLang);
                Program.LogMessage("");
            }
            catch (Exception ex)
            {
                Program.LogMessage(string.Format("exception in setAslLanguage:{0}", ex.Message));
            }
        }

        /// <summary>
        /// The result ends with a backslash, so callers such as getContactPath append relative
        /// paths directly.
        /// </summary>
        internal static string getMainAppPath()
        {
            return progFilesPath + "\\IXVEVO\\IXVEVO Support Framework\\";
        }

        /// <summary>
        /// Null until progFilesPath is first read; the resolved folder is then reused.
        /// </summary>
        private static string m_progFilesPath;
        /// <summary>
        /// Returns the 32-bit Program Files folder. On a 64-bit OS, a 64-bit process gets
        /// "...\Program Files" and " (x86)" is appended, while a 32-bit process already gets a path
        /// ending in "(x86)" and uses it as is. On a 32-bit OS the folder is returned unchanged.
        /// </summary>
        internal static string progFilesPath
        {
            get
            {
                if (m_progFilesPath == null)
                {
                    string progFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

                    if (InstallUtils.is64Bit)
                    {
                        if (progFilesPath.EndsWith("(x86)"))
                        {
                            m_progFilesPath = progFilesPath;
                        }
                        else
                        {
                            m_progFilesPath = progFilesPath + " (x86)";
                        }
                    }
                    else
                    {
                        m_progFilesPath = progFilesPath;
                    }
                }
                return m_progFilesPath;
            }
        }

        internal static string getContactPath()
        {
            return getMainAppPath() + @"Resources\Contact\";
        }

        internal static string getResourcesPath()
        {
            // Unlike getMainAppPath and getContactPath, this path has no trailing backslash.
            return getMainAppPath() + "Resources";
        }

        /// <summary>
        /// Any exception from Validation.VerifyHPSignature is logged and reported as false, so
        /// callers only ever see a boolean.
        /// </summary>
        internal static bool verifyHPSignature(string filePath)
        {
            try
            {
                return Validation.VerifyHPSignature(filePath);

            }
            catch (Exception ex)
            {
                Program.LogMessage("exception in verifyHPSignature: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads and writes SysID under HPActiveSupport. The getter returns "" when the key or
        /// value is missing or the value is not a string. The setter opens the key for writing
        /// without creating it, so with no key the write fails inside the try and is dropped.
        /// </summary>
        internal static string _SysID
        {
            get
            {
                try
                {
                    RegistryKey hpKey = Registry.LocalMachine.OpenSubKey(@"Software\" + Str64RegPath + "IXVEVO\\HPActiveSupport");
                    if (hpKey != null)
                    {
                        return (string)hpKey.GetValue("SysID", "");
                    }
                    else
                    {
                        return "";
                    }
                }
                catch
                {
                    return "";
                }
            }
            set
            {
                try
                {
                    RegistryKey hpKey = Registry.LocalMachine.OpenSubKey(@"Software\" + Str64RegPath + "IXVEVO\\HPActiveSupport", true);
                    hpKey.SetValue("SysID", value);
                }
                catch { }
            }
        }

        /// <summary>
        /// The default "1" applies when the key or the NotifyPopup value is missing or the read
        /// throws. Like the _SysID setter, the setter does not create the HPSF key and ignores
        /// failures.
        /// </summary>
        internal static string NotifyPopupSetting
        {
            get
            {
                try
                {
                    RegistryKey hpKey = Registry.LocalMachine.OpenSubKey(@"Software\" + Str64RegPath + "IXVEVO\\HPActiveSupport\\HPSF");
                    if (hpKey != null)
                    {
                        return (string)hpKey.GetValue("NotifyPopup", "1");
                    }
                    else
                    {
                        return "1";
                    }
                }
                catch
                {
                    return "1";
                }
            }
            set
            {
                try
                {
                    RegistryKey hpKey = Registry.LocalMachine.OpenSubKey(@"Software\" + Str64RegPath + "IXVEVO\\HPActiveSupport\\HPSF", true);
                    hpKey.SetValue("NotifyPopup", value);
                }
                catch { }
            }
        }

        /// <summary>
        /// Follows the same rules as NotifyPopupSetting for the NotifyTray value, except that
        /// failures are logged. PatchSettings.SetNotifyTrayFlag writes this same value as "0", but
        /// chooses its Wow6432Node prefix by its own test.
        /// </summary>
        internal static string NotifyTraySetting
        {
            get
            {
                try
                {
                    RegistryKey hpKey = Registry.LocalMachine.OpenSubKey(@"Software\" + Str64RegPath + "IXVEVO\\HPActiveSupport\\HPSF");
                    if (hpKey != null)
                    {
                        return (string)hpKey.GetValue("NotifyTray", "1");
                    }
                    else
                    {
                        return "1";
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance.LogMessage("Error in NotifyTraySetting: get: " + ex.Message);
                    return "1";
                }
            }
            set
            {
                try
                {
                    RegistryKey hpKey = Registry.LocalMachine.OpenSubKey(@"Software\" + Str64RegPath + "IXVEVO\\HPActiveSupport\\HPSF", true);
                    hpKey.SetValue("NotifyTray", value);
                }
                catch (Exception ex) { Log.Instance.LogMessage("Error in NotifyTraySetting: set: " + ex.Message); }
            }
        }

        /// <summary>
        /// Copies every value of sourceKey into destinationKey with its original registry kind,
        /// overwriting values of the same name. When recursive is true, it creates each subkey
        /// under the destination and repeats the copy into it. Nothing is caught here, so a failure
        /// part way leaves a partial copy and reaches the caller.
        /// </summary>
        internal static void CopyKey(RegistryKey sourceKey, RegistryKey destinationKey, bool recursive)
        {
            //Copy Values
            foreach (string valueName in sourceKey.GetValueNames())
            {
                // GetValueNames includes "" for a key's default value, so the default value is
                // copied too.
                object objValue = sourceKey.GetValue(valueName);
                RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
                destinationKey.SetValue(valueName, objValue, valKind);
            }

            //For Copying SubKeys
            if (recursive)
            {
                foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
                {
                    // Source subkeys are opened read-only; only the destination needs write
                    // access, which CreateSubKey provides.
                    RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName);
                    RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName);
                    //Recursive Copy
                    CopyKey(sourceSubKey, destSubKey, recursive);
                }
            }
        }
    }
}
