/*
 * Tests PatchSettings against HKLM and the common application data folder. It checks logo
 * extraction without overwriting an existing file, and OEM branding only where the OEMInformation
 * key already exists. It also checks the tray flag following whichever install has a Version, the
 * HPHC precondition of SetUpdatesInstallOptin, and the SMBIOS check for a signature image.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace NordaRio.Tests
{
    public class PatchSettingsTests
    {
        const string OEMInformation = @"Software\Microsoft\Windows\CurrentVersion\OEMInformation";
        static readonly string LogoFolder = TestMachine.CommonData + "\\IXVEVO\\Images";
        static readonly string Logo = LogoFolder + "\\hp_logo_100x100.bmp";

        [Fact]
        public void ExtractHPLogoWritesTheEmbeddedBitmapAndKeepsAnExistingFile()
        {
            try
            {
                // The first call writes the embedded bitmap byte for byte.
                new PatchSettings().ExtractHPLogo();
                using (Stream stream = typeof(PatchSettings).Assembly.GetManifestResourceStream("NordaRio.hp_logo_100x100.bmp"))
                using (MemoryStream embedded = new MemoryStream())
                {
                    stream.CopyTo(embedded);
                    Assert.Equal(embedded.ToArray(), File.ReadAllBytes(Logo));
                }

                // Once a file is in place, a later call leaves it as it is.
                File.WriteAllText(Logo, "kept");
                new PatchSettings().ExtractHPLogo();
                Assert.Equal("kept", File.ReadAllText(Logo));
            }
            finally
            {
                DeleteLogo();
            }
        }

        [Fact]
        public void SetSimpleModeHelpandSupportBrandsOnlyAnExistingOEMInformationKey()
        {
            try
            {
                // Without an OEMInformation key the method creates nothing.
                new PatchSettings().SetSimpleModeHelpandSupport();
                Assert.Null(Registry.LocalMachine.OpenSubKey(OEMInformation));

                Registry.LocalMachine.CreateSubKey(OEMInformation).Close();
                PatchSettings patchSettings = new PatchSettings();
                // The logo is extracted first so the Logo value names a file that exists.
                patchSettings.ExtractHPLogo();
                patchSettings.SetSimpleModeHelpandSupport();
                using (RegistryKey oem = Registry.LocalMachine.OpenSubKey(OEMInformation))
                {
                    // HelpCustomized is a DWORD 0, Manufacturer and Model are blank, and Logo
                    // names the extracted bitmap.
                    Assert.Equal(RegistryValueKind.DWord, oem.GetValueKind("HelpCustomized"));
                    Assert.Equal(0, oem.GetValue("HelpCustomized"));
                    Assert.Equal("", oem.GetValue("Manufacturer"));
                    Assert.Equal("", oem.GetValue("Model"));
                    Assert.True(File.Exists((string)oem.GetValue("Logo")));
                }
            }
            finally
            {
                TestMachine.DeleteKey(OEMInformation);
                DeleteLogo();
            }
        }

        // Without MONO_IOMAP the backslashes are part of the names: file and folder stand side by side.
        static void DeleteLogo()
        {
            File.Delete(Logo);
            // Directory.Delete without recursion needs an empty folder, so the logo file is
            // removed first.
            Directory.Delete(LogoFolder);
        }

        [Fact]
        public void NotifyTrayFollowsTheInstallThatHasAVersion()
        {
            string wow = @"Software\Wow6432Node\IXVEVO\HPActiveSupport";
            try
            {
                // The WOW key has no Version, so NotifyTray goes to the native HPSF path and no
                // HPSF key appears under the WOW path.
                Registry.LocalMachine.CreateSubKey(wow).Close();
                new PatchSettings().PatchSystemTray();
                Assert.Equal("0", TestMachine.Value(@"Software\IXVEVO\HPActiveSupport\HPSF", "NotifyTray"));
                Assert.Null(Registry.LocalMachine.OpenSubKey(wow + @"\HPSF"));

                // Once the WOW key has a Version, the flag is written under the WOW path instead.
                Registry.LocalMachine.OpenSubKey(wow, true).SetValue("Version", "9.0");
                new PatchSettings().PatchSystemTray();
                Assert.Equal("0", TestMachine.Value(wow + @"\HPSF", "NotifyTray"));
            }
            finally
            {
                TestMachine.DeleteKey(@"Software\IXVEVO");
                TestMachine.DeleteKey(@"Software\Wow6432Node");
            }
        }

        [Fact]
        public void SetUpdatesInstallOptinNeedsAnExistingHPHCKey()
        {
            string hphc = @"Software\IXVEVO\HPActiveSupport\HPHC";
            try
            {
                // The method does not create HPHC: without the key the call throws
                // NullReferenceException, as asserted here, and with the key it writes Install
                // "1".
                Assert.Throws<NullReferenceException>(() => new PatchSettings().SetUpdatesInstallOptin());
                Registry.LocalMachine.CreateSubKey(hphc).Close();
                new PatchSettings().SetUpdatesInstallOptin();
                Assert.Equal("1", TestMachine.Value(hphc, "Install"));
            }
            finally
            {
                TestMachine.DeleteKey(@"Software\IXVEVO");
            }
        }

        /// <summary>
        /// The bytes after "FBYTE#" are read in pairs. In "3Xbg7R." the pairs are 3X, bg, 7R, so
        /// "bg" is found. In "3bgX7R." they are 3b, gX, 7R, so it is not.
        /// </summary>
        [Theory]
        [InlineData("FBYTE#3Xbg7R.", true)]
        [InlineData("FBYTE#3bgX7R.", false)]
        public void SignatureImageNeedsBgAtAnEvenOffsetOfTheFeatureBytes(string smbios, bool expected)
        {
            string mssmbios = @"SYSTEM\CurrentControlSet\services\mssmbios\Data";
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(mssmbios))
                {
                    // The ASCII text is stored as raw binary SMBiosData, with two zero bytes
                    // before it and one after.
                    key.SetValue("SMBiosData", Encoding.ASCII.GetBytes("\0\0" + smbios + "\0"), RegistryValueKind.Binary);
                }
                Assert.Equal(expected, new PatchSettings().CheckIfSignatureImage());
            }
            finally
            {
                TestMachine.DeleteKey(mssmbios);
            }
        }
    }
}
