using System.Security.Cryptography.X509Certificates;

namespace NordaRio
{
    class Validation
    {
        /// <summary>
        /// True only when the file's Authenticode signer chains to a trusted root and its subject
        /// names IXVEVO. An unsigned file throws.
        /// </summary>
        internal static bool VerifyHPSignature(string filePath)
        {
            X509Certificate2 signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
            X509Chain chain = new X509Chain();
            return chain.Build(signer) && signer.Subject.ToLowerInvariant().Contains("ixvevo");
        }
    }
}
