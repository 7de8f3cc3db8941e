/*
 * Tests CIPOptIn against the real HKLM hive and the common application data folder, removing their
 * keys and files in finally blocks. setCIPOptin is traced through its sources in turn: a non-empty
 * registry value is kept, an empty or missing one is filled from CIP.ini, and otherwise from the
 * file that CeeIniFile names. setCIPForMSImage must opt in and write OptinDate only once.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace NordaRio.Tests
{
    public class CIPOptInTests
    {
        const string HPSF = @"Software\IXVEVO\HPActiveSupport\HPSF";
        static readonly string CipIni = TestMachine.CommonData + "\\MellaDor\\IXVEVO Ceement\\CIP.ini";
        // setCIPOptin lowercases the whole CeeIniFile path before it replaces %programdata%.
        static readonly string CeementIni = TestMachine.CommonData + "\\nordario\\ceement.ini";

        /// <summary>
        /// xUnit builds a new instance for each test, so the registry view is pinned before every
        /// test in this class.
        /// </summary>
        public CIPOptInTests()
        {
            TestMachine.UseNativeRegistryView();
        }

        [Fact]
        public void SetCIPOptinKeepsTheRegistryValueElseReadsCipIniThenCeementIni()
        {
            try
            {
                // With no registry value and neither ini file present, nothing is written.
                CIPOptIn.setCIPOptin();
                Assert.Null(TestMachine.Value(HPSF, "CIPOptin"));

                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\IXVEVO\SDPApp"))
                {
                    key.SetValue("CeeIniFile", @"%ProgramData%\NordaRio\ceement.ini");
                }
                // Track=0 under [Settings] in the file that CeeIniFile names becomes CIPOptin "0".
                File.WriteAllText(CeementIni, "[Settings]\r\nTrack=0\r\n");
                CIPOptIn.setCIPOptin();
                Assert.Equal("0", TestMachine.Value(HPSF, "CIPOptin"));

                // An empty value counts as unset. The first line "1" of CIP.ini wins over
                // ceement.ini, and CIP.ini is deleted once it has been read.
                Registry.LocalMachine.OpenSubKey(HPSF, true).SetValue("CIPOptin", "");
                File.WriteAllText(CipIni, "1\r\n");
                CIPOptIn.setCIPOptin();
                Assert.Equal("1", TestMachine.Value(HPSF, "CIPOptin"));
                Assert.False(File.Exists(CipIni));

                // A non-empty value "0" is kept, and CIP.ini is then neither read nor deleted.
                Registry.LocalMachine.OpenSubKey(HPSF, true).SetValue("CIPOptin", "0");
                File.WriteAllText(CipIni, "1");
                CIPOptIn.setCIPOptin();
                Assert.Equal("0", TestMachine.Value(HPSF, "CIPOptin"));
                Assert.True(File.Exists(CipIni));
            }
            finally
            {
                File.Delete(CipIni);
                File.Delete(CeementIni);
                TestMachine.DeleteKey(@"Software\IXVEVO");
            }
        }

        [Fact]
        public void SetCIPForMSImageOptsInAndKeepsTheFirstDate()
        {
            string optinDate = @"Software\IXVEVO\HPActiveSupport\HPSF\Warranty";
            CultureInfo enUS = new CultureInfo("en-US");
            try
            {
                Registry.LocalMachine.CreateSubKey(HPSF).Close();
                CIPOptIn.setCIPForMSImage();
                Assert.Equal("1", TestMachine.Value(HPSF, "CIPOptin"));
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(optinDate, true))
                {
                    // OptinDate is parsed with en-US rules, so it must be stored in a form en-US
                    // can read, and it must fall on today.
                    Assert.Equal(DateTime.Today, Convert.ToDateTime(key.GetValue("OptinDate"), enUS).Date);
                    // A fixed past date is written so the second call can be seen to leave it
                    // alone.
                    key.SetValue("OptinDate", new DateTime(2020, 1, 2, 3, 4, 5).ToString(enUS));
                }

                CIPOptIn.setCIPForMSImage();
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(optinDate))
                {
                    Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5).ToString(enUS), key.GetValue("OptinDate"));
                }
            }
            finally
            {
                TestMachine.DeleteKey(@"Software\IXVEVO");
            }
        }
    }
}
