/*
 * Loads certificates from DER files in the test output's Data folder and checks which ones
 * CertLib.ShouldDisplayCertificate accepts. InStore also adds a certificate to the current user's
 * Personal store, so that RegistryData lookups by serial number can find it.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace WebGateTool.Tests
{
    internal static class TestCertificates
    {
        public static X509Certificate2 Load(string name) =>
            new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name + ".der"));

        /// <summary>
        /// Adds the certificate to the current user's Personal store, where CertLib searches.
        /// </summary>
        public static X509Certificate2 InStore(string name)
        {
            // The certificate comes from the file, so the object returned is not the store's own
            // copy.
            var certificate = Load(name);
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
            return certificate;
        }
    }

    public class CertLibTests
    {
        [Theory]
        [InlineData("client", true)]
        [InlineData("piv", false)]
        [InlineData("signing", true)]
        [InlineData("server", false)]
        public void OnlyClientAuthenticationCertificatesAreShown(string name, bool shown)
        {
            // The certificates are read straight from their files here; no store is involved.
            Assert.Equal(shown, CertLib.ShouldDisplayCertificate(TestCertificates.Load(name)));
        }
    }
}
