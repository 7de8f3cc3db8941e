/*
 * Decides whether the machine image carries a Microsoft signature mark. It first looks for a
 * feature-byte string embedded in the raw SMBIOS data that Windows stores in the registry, and
 * scans that string for a two-character code. When no such string is found, it falls back to
 * checking for mssign.flg in either of two SYSTEM.SAV flag folders. It can also read single values
 * from INI-style text files whose path comes from the default user's registry hive.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Resources;
using System.Security.Principal;
using System.Text;
using System.Management;

namespace NordaRio
{
    public class ProductInfo
    {
        /// <summary>
        /// Built together with ProductInfo, so the SMBIOS data is read once per ProductInfo
        /// instance, at construction.
        /// </summary>
        private FeatureByteInfo _featureByteInfo = new FeatureByteInfo();

        /// <summary>
        /// The flag files are consulted only when no feature-byte string was found; if one was
        /// found, its answer stands even when it is false.
        /// </summary>
        public bool IsMicrosoftSignature
        {
            get
            {
                if (_featureByteInfo.FeatureByteIsAvailable())
                {
                    return _featureByteInfo.IsMicrosoftSignature;
                }
                else
                {
                    return (File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"SYSTEM.SAV\FLAGS\mssign.flg")
                           ||
                           File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"Recovery\OEM\LOGS\SYSTEM.SAV\FLAGS\mssign.flg")
                           );
                }
            }
        }

        /// <summary>
        /// Reads the RStonePost file path from the .DEFAULT user hive and returns that file's
        /// PCSUBBRAND entry, or "" when the key, file or entry is missing.
        /// </summary>
        private string getPCSUBBRANDForCPC()
        {
            string PCSUBBRAND = "";
            try
            {
                RegistryKey rootKey = Registry.Users.OpenSubKey(@".DEFAULT\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders\IXVEVO\HPQware", false);
                if (rootKey != null)
                {

                    string rsPostFile = Convert.ToString(rootKey.GetValue("RStonePost", ""));
                    PCSUBBRAND = getINIValue(rsPostFile, "PCSUBBRAND=");
                }
            }
            catch (Exception e)
            {
                Program.LogMessage("Error getting CPC PCSUBBRAND: " + e.Message);
            }
            return PCSUBBRAND;
        }


        /// <summary>
        /// Case-insensitive search for searchStr, returning the text after it up to the next
        /// carriage return. A match on a last line without "\r" yields an empty string.
        /// </summary>
        public string getINIValue(string RSFile, string searchStr)
        {
            string returnValue = "";

            try
            {
                if (File.Exists(RSFile))
                {
                    System.IO.StreamReader file = new System.IO.StreamReader(RSFile);
                    string fileContents = file.ReadToEnd();
                    file.Close();
                    // Lower-casing keeps the string length, so the index found in the lower-cased
                    // copy is valid in the original and the value keeps its original casing;
                    // "PcSubBrand=Abc\r\n" searched for "PCSUBBRAND=" yields "Abc".
                    int i = fileContents.ToLowerInvariant().IndexOf(searchStr.ToLowerInvariant());
                    if (i >= 0)
                    {
                        int i2 = fileContents.IndexOf("\r", i);
                        if (i2 > 0)
                        {
                            returnValue = fileContents.Substring(i + searchStr.Length, i2 - i - searchStr.Length);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                Program.LogMessage("Error getting INI Value for " + searchStr + " in " + RSFile + " : " + e.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Holds the feature-byte string extracted once in the constructor; every property returns
        /// false when that string is null or empty.
        /// </summary>
        class FeatureByteInfo
        {
            string FByteString;

            public FeatureByteInfo()
            {
                FByteString = GetFeatureByteString();
            }

            public bool FeatureByteIsAvailable()
            {
                return !string.IsNullOrEmpty(FByteString);
            }

            public bool IsMicrosoftSignature
            {
                get
                {
                    if (string.IsNullOrEmpty(FByteString))
                    {
                        return false;
                    }
                    return this.CharctersIsPresent('b', 'g');
                }
            }

            public bool IsPremiumProduct
            {
                get
                {
                    if (string.IsNullOrEmpty(FByteString))
                    {
                        return false;
                    }
                    return this.CharctersIsPresent('a', 'H');
                }
            }

            public bool IsTouchSmartProduct
            {
                get
                {
                    if (string.IsNullOrEmpty(FByteString))
                    {
                        return false;
                    }
                    // True when either of the two pairs occurs anywhere in the paired scan.
                    return this.CharctersIsPresent('7', 'R') || this.CharctersIsPresent('5', 'G');
                }
            }

            /// <summary>
            /// Decodes SMBiosData with the system default code page, takes the text between
            /// "FBYTE#" and the next '.', and strips NUL characters and spaces; "FBYTE#12ab." gives
            /// "12ab". A missing key returns "", while a missing marker, a missing '.', a length
            /// outside 2 to 250 or any exception returns null, and callers treat both alike.
            /// </summary>
            private string GetFeatureByteString()
            {
                try
                {
                    RegistryKey mssmbiosKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\mssmbios\Data", false);
                    if (mssmbiosKey == null)
                    {
                        return string.Empty;
                    }
                    byte[] buf = (byte[])mssmbiosKey.GetValue("SMBiosData");

                    string value = Encoding.Default.GetString(buf);

                    // FBYTE# ...
                    int fbyteSignatureIndex = value.IndexOf("FBYTE#");
                    if (fbyteSignatureIndex < 0)
                    {
                        return null;
                    }

                    // Start after the prefix 'FBYTE#'
                    fbyteSignatureIndex = fbyteSignatureIndex + 6;

                    // .. Data ...
                    int fByteEndByteIndex = value.IndexOf('.', fbyteSignatureIndex);
                    if (fByteEndByteIndex < 0)
                    {
                        return null;
                    }
                    // point before the '.'
                    fByteEndByteIndex = fByteEndByteIndex - 1;

                    // Counted before stripping, so the NULs and spaces removed afterwards can make
                    // the returned string shorter than this count.
                    int fByteCount = (fByteEndByteIndex - fbyteSignatureIndex) + 1;

                    // should always be an even number and have data.
                    if (fByteCount < 2 || fByteCount > 250)
                    {
                        return null;
                    }

                    return value.Substring(fbyteSignatureIndex, fByteCount).Replace("\0", "").Replace(" ", "");
                }
                catch
                {
                    return null;
                }
            }
            /// <summary>
            /// Checks the string as consecutive two-character pairs at even offsets for the pair
            /// (one, two); "12ab" checks "12" and "ab". For an odd length the last character is
            /// left unpaired, and a one-character string gives a negative stopPos and returns
            /// false.
            /// </summary>
            private bool CharctersIsPresent(char one, char two)
            {
                try
                {
                    int stopPos = 0;
                    if (FByteString.Length % 2 == 0)
                        // Despite the fbyte data for Vail and Blackford sometimes appear to be
                        // adding a space character at the front of the fbyte string which seems
                        // to push the 'xx' data to fbyteFig all out of it's position. This sort
                        // of fixes it to scan the whole fbyte string in the correct byte by byte
                        // chunks. But then we run the risk of over scanning and looking for chars
                        // that aren't defined so it just means all machines will fail detection painlessly.
                        stopPos = FByteString.Length - 2;
                    else
                        stopPos = FByteString.Length - 3;

                    for (int i = 0; i <= stopPos; i = i + 2)
                    {
                        if (FByteString[i] == one)
                        {
                            if (FByteString[i + 1] == two)
                                return true;
                        }
                    }
                }
                catch { }
                return false;
            }  // end CharctersIsPresent
        }


    }



}
