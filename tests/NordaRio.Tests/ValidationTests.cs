using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using NordaRio;
using Xunit;

// The registry, the temp folder and the certificate store are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NordaRio.Tests
{
    /// <summary>
    /// Data/signed-ixvevo.exe (O=IXVEVO) and Data/signed-other.exe (O=Other Vendor) are
    /// Data/unsigned.exe signed with osslsigncode by leaf certificates of Data/root.cer. The chain
    /// checks revocation, so the root's empty CRL, Data/root.crl, goes into Mono's store beside it.
    /// </summary>
    public class ValidationTests
    {
        static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        [Fact]
        public void SignerMustChainToTrustedRootAndNameIxvevo()
        {
            X509Certificate2 root = new X509Certificate2(Data("root.cer"));
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            string crl = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "certs", "Trust", "nordario-test.crl");
            try
            {
                store.Add(root);
                File.Copy(Data("root.crl"), crl, true);
                Assert.True(InstallUtils.verifyHPSignature(Data("signed-ixvevo.exe")));
                Assert.False(InstallUtils.verifyHPSignature(Data("signed-other.exe")));
                Assert.False(InstallUtils.verifyHPSignature(Data("unsigned.exe")));
            }
            finally
            {
                store.Remove(root);
                File.Delete(crl);
            }
            Assert.False(InstallUtils.verifyHPSignature(Data("signed-ixvevo.exe")));
            store.Close();
        }
    }
}
