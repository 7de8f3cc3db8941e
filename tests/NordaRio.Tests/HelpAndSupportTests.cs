/*
 * Tests HelpAndSupport against HKLM: SetNewEscPageKeys must create the escalation key with its two
 * values but leave an existing redirect untouched, and SetOEMInformation must point Help at the
 * support app. Each test removes its keys in a finally block.
 */
using Microsoft.Win32;
using Xunit;

namespace NordaRio.Tests
{
    public class HelpAndSupportTests
    {
        const string Escalation = @"Software\Microsoft\Assistance\Client\1.0\Namespaces\OEM\TopicProperties\\mshelp://help/?id=escalation";
        const string OEMInformation = @"SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation";

        [Fact]
        public void SetNewEscPageKeysWritesAFreshKeyAndKeepsAnExistingRedirect()
        {
            try
            {
                // With no key present, the call creates it with both RedirectUrl and CSS.
                HelpAndSupport.SetNewEscPageKeys();
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Escalation, true))
                {
                    Assert.Equal("mshelp://OEM/?id=hp.psg.escalation", key.GetValue("RedirectUrl"));
                    Assert.Equal("mshelp://OEM/?id=hp.psg.csescalation", key.GetValue("CSS"));
                    // RedirectUrl is changed and CSS removed. The second call then neither
                    // overwrites RedirectUrl nor restores CSS, so an existing redirect blocks both
                    // writes.
                    key.SetValue("RedirectUrl", "mshelp://OEM/?id=own");
                    key.DeleteValue("CSS");
                }

                HelpAndSupport.SetNewEscPageKeys();
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Escalation))
                {
                    Assert.Equal("mshelp://OEM/?id=own", key.GetValue("RedirectUrl"));
                    Assert.Null(key.GetValue("CSS"));
                }
            }
            finally
            {
                // Mono files the key's "/" as folders of their own, so its whole branch goes.
                TestMachine.DeleteKey(@"Software\Microsoft\Assistance");
            }
        }

        [Fact]
        public void SetOEMInformationPointsHelpAtTheSupportApp()
        {
            try
            {
                // The OEMInformation key is created before the call.
                Registry.LocalMachine.CreateSubKey(OEMInformation).Close();
                HelpAndSupport.SetOEMInformation();
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(OEMInformation))
                {
                    // HelpCustomized must be a DWORD holding 1, not a string.
                    Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("HelpCustomized"));
                    Assert.Equal(1, key.GetValue("HelpCustomized"));
                    Assert.Equal("hpsupportassistant://GetAssist?LaunchPoint=51", key.GetValue("SupportAppURL"));
                    Assert.Equal("http://support.vendor.example", key.GetValue("SupportURL"));
                }
            }
            finally
            {
                TestMachine.DeleteKey(OEMInformation);
            }
        }
    }
}
