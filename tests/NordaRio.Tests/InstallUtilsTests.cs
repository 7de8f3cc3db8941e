/*
 * Tests InstallUtils against HKLM. SetOEMInformation's PostOOBE flag is traced through both
 * ImageState cases. setAslLanguage's stored culture name, the IsHPMachine override through a test
 * key, and CopyKey's handling of value kinds and subkeys are checked as well. Keys made here are
 * deleted in finally blocks, along with any parents left empty.
 */
using System.Globalization;
using Microsoft.Win32;
using Xunit;

namespace NordaRio.Tests
{
    public class InstallUtilsTests
    {
        const string HPActiveSupport = @"Software\IXVEVO\HPActiveSupport";

        /// <summary>
        /// Runs before every test in this class, because xUnit builds a new instance for each one.
        /// </summary>
        public InstallUtilsTests()
        {
            TestMachine.UseNativeRegistryView();
        }

        [Fact]
        public void PostOOBEIsOneOnlyForASilentRunBeforeTheImageIsComplete()
        {
            string setupState = @"Software\Microsoft\Windows\CurrentVersion\Setup\State";
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(setupState))
                {
                    key.SetValue("ImageState", "IMAGE_STATE_UNDEPLOYABLE");
                }
                // Trace: UNDEPLOYABLE with silent gives "1", UNDEPLOYABLE without silent gives
                // "0", and COMPLETE with silent gives "0". Only a silent run on an incomplete
                // image sets the flag.
                InstallUtils.SetOOBEMode(true);
                Assert.Equal("1", TestMachine.Value(HPActiveSupport + @"\HPSF", "PostOOBE"));
                InstallUtils.SetOOBEMode(false);
                Assert.Equal("0", TestMachine.Value(HPActiveSupport + @"\HPSF", "PostOOBE"));

                Registry.LocalMachine.OpenSubKey(setupState, true).SetValue("ImageState", "IMAGE_STATE_COMPLETE");
                InstallUtils.SetOOBEMode(true);
                Assert.Equal("0", TestMachine.Value(HPActiveSupport + @"\HPSF", "PostOOBE"));
            }
            finally
            {
                TestMachine.DeleteKey(setupState);
                TestMachine.DeleteKey(@"Software\IXVEVO");
            }
        }

        [Fact]
        public void SetAslLanguageStoresTheLanguageCode()
        {
            // AslLanguage caches the first culture it reads.
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            try
            {
                // The value is the culture name, "en-US", stored as Lang under HPHC.
                InstallUtils.setAslLanguage();
                Assert.Equal("en-US", TestMachine.Value(HPActiveSupport + @"\HPHC", "Lang"));
            }
            finally
            {
                TestMachine.DeleteKey(@"Software\IXVEVO");
            }
        }

        [Fact]
        public void IsHPMachineIsFalseWhenTheTestKeySaysSo()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\IXVEVO\DORDALIOTest"))
                {
                    // The string "False" under DORDALIOTest\IsHPPC is enough to make IsHPMachine
                    // false.
                    key.SetValue("IsHPPC", "False");
                }
                Assert.False(InstallUtils.IsHPMachine);
            }
            finally
            {
                TestMachine.DeleteKey(@"Software\IXVEVO");
            }
        }

        [Fact]
        public void CopyKeyKeepsValueKindsAndCopiesSubkeysOnlyWhenRecursive()
        {
            try
            {
                RegistryKey source = Registry.LocalMachine.CreateSubKey(@"Software\NordaRioTest\Source");
                source.SetValue("Text", "text");
                source.SetValue("Number", 7, RegistryValueKind.DWord);
                source.SetValue("Bytes", new byte[] { 1, 2 }, RegistryValueKind.Binary);
                source.SetValue("Lines", new[] { "a", "b" }, RegistryValueKind.MultiString);
                source.CreateSubKey("Child").SetValue("Inner", "inner");

                RegistryKey flat = Registry.LocalMachine.CreateSubKey(@"Software\NordaRioTest\Flat");
                // The non-recursive copy takes the values only; the recursive copy into Deep also
                // brings over Child and its value.
                InstallUtils.CopyKey(source, flat, false);
                RegistryKey deep = Registry.LocalMachine.CreateSubKey(@"Software\NordaRioTest\Deep");
                InstallUtils.CopyKey(source, deep, true);

                // Kind and data must match for all four values. xUnit compares the byte and string
                // arrays element by element.
                foreach (string name in source.GetValueNames())
                {
                    Assert.Equal(source.GetValueKind(name), flat.GetValueKind(name));
                    Assert.Equal(source.GetValue(name), flat.GetValue(name));
                }
                // Child must not appear when the copy is not recursive.
                Assert.Empty(flat.GetSubKeyNames());
                Assert.Equal(RegistryValueKind.DWord, deep.GetValueKind("Number"));
                Assert.Equal("inner", deep.OpenSubKey("Child").GetValue("Inner"));
            }
            finally
            {
                TestMachine.DeleteKey(@"Software\NordaRioTest");
            }
        }
    }
}
