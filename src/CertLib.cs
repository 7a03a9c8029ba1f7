/*
 * Finds certificates in the current user's personal store and lets the user choose one in the
 * standard Windows selection dialog. PerformSelectCertificate drives the interactive path:
 * GetCertificatesForDialog keeps only certificates valid at the current time and, when filtering
 * is on, only those ShouldDisplayCertificate accepts; the dialog then picks one, and its subject
 * is shown in the given TextBlock. The FindCertificates helpers look up a stored certificate, for
 * example by serial number. Each method opens and closes its own store, so calls share no state.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Controls;

namespace WebGateTool
{
    // This class encapsulates certificates logic. 
    static class CertLib
    {
        //
        // registry constants
        //
        public const string REG_VALUE_NAME_USE_CLIENT_CERTIFICATES = "UseClientCertification";
        public const string REG_VALUE_NAME_CERTIFICATE_ISSUER = "CertificateIssuer";
        public const string REG_VALUE_NAME_CERTIFICATE_SERIAL_NUM = "CertificateSerialNumber";
        public const string REG_VALUE_NAME_CERTIFICATE_SUBJECT = "CertificateSubject";

        //
        // The Enhanced Key Usage Flags determine what can be done with the certificate
        //
        public const string ENHANCED_KEY_USAGE_EXTENSION_OID = "2.5.29.37";
        public const string CLIENT_AUTHENTICATION_USAGE_OID = "1.3.6.1.5.5.7.3.2";  // Client Authentication Certificate
        public const string PIV_CARD_AUTHENTICATION_ENHANCED_USAGE_OID = "2.16.840.1.101.3.6.8"; // To indicate a Card Authentication Certificate
       
        /// <summary>
        /// Key Usage extension, consulted by ShouldDisplayCertificate only when a certificate has
        /// no Enhanced Key Usage extension.
        /// </summary>
        public const string KEY_USAGE_EXTENSION_OID = "2.5.29.15";
       
        public static X509Certificate GetClientCertificatesFromInteractiveUser(bool shouldFilterCertificates)
        {
            var filteredCollection = GetCertificatesForDialog(shouldFilterCertificates);

            // With no candidates the dialog is skipped and null is returned, the same result as
            // closing the dialog without a choice.
            if (filteredCollection.Count == 0)
            {
                return null;
            }

            var selectionCollection = X509Certificate2UI.SelectFromCollection(filteredCollection, null, null, X509SelectionFlag.SingleSelection);

            if (selectionCollection.Count > 0)
            {
                return selectionCollection[0];
            }

            return null;
        }

        public static string GetDataFromCert(X509Certificate cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }

            return cert.Subject;
        }

        public static X509Certificate PerformSelectCertificate(TextBlock tbForResult, RegistryData data)
        {
            X509Certificate cert = CertLib.GetClientCertificatesFromInteractiveUser(data.ShouldFilterCertificates);

            if (cert != null)
            {
                tbForResult.Text = CertLib.GetDataFromCert(cert);
            }

            // Set even when the selection was cancelled and null is returned. It is skipped during
            // start-up so that loading settings does not count as a user change.
            if (!App.AppInitilizing)
            {
                data.WasModified = true;
            }

            return cert;
        }

        public static X509Certificate2Collection GetCertificatesForDialog(bool shouldFilterCertificates)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);

            try
            {
                store.Open(OpenFlags.OpenExistingOnly);
                var found = store.Certificates;

                // With validOnly false only the validity dates are compared with the local time,
                // not the chain, so expired or not-yet-valid certificates never reach the dialog,
                // filtered or not.
                var filtered = found.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                var filteredCollection = new X509Certificate2Collection();

                foreach (var current in filtered)
                {
                    if (shouldFilterCertificates == false)
                    {
                        filteredCollection.Add(current);
                    }
                    else if (CertLib.ShouldDisplayCertificate(current))
                    {
                        filteredCollection.Add(current);
                    }
                }

                return filteredCollection;
            }
            finally
            {
                store.Close();
            }
        }

        public static bool ShouldDisplayCertificate(X509Certificate2 certificate)
        {
            var enhancedKeyUsage = (X509EnhancedKeyUsageExtension)certificate.Extensions[ENHANCED_KEY_USAGE_EXTENSION_OID];
            if (enhancedKeyUsage != null)
            {
                // A card authentication purpose excludes the certificate even when it also lists
                // client authentication, so this check must stay before the next one.
                if (enhancedKeyUsage.EnhancedKeyUsages[PIV_CARD_AUTHENTICATION_ENHANCED_USAGE_OID] != null)
                {
                    return false;
                }
                
                if (enhancedKeyUsage.EnhancedKeyUsages[CLIENT_AUTHENTICATION_USAGE_OID] != null)
                {
                    return true;
                }
            }
            else
            {
                // Without an Enhanced Key Usage extension the Key Usage extension decides, and a
                // certificate with neither extension is rejected.
                var keyUsage = (X509KeyUsageExtension)certificate.Extensions[KEY_USAGE_EXTENSION_OID];
                if (keyUsage != null)
                {
                    // HasFlag with the combined mask needs both bits set: DigitalSignature alone
                    // gives false, while DigitalSignature plus NonRepudiation gives true.
                    if (keyUsage.KeyUsages.HasFlag(X509KeyUsageFlags.NonRepudiation | X509KeyUsageFlags.DigitalSignature))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static X509Certificate2Collection FindCertificates(X509FindType findType, string findValue, bool validOnly)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);

            try
            {
                store.Open(OpenFlags.OpenExistingOnly);

                return store.Certificates.Find(findType, findValue, validOnly);
            }
            finally
            {
                store.Close();
            }
        }

        public static X509Certificate2Collection FindCertificatesBySubject(string subject, bool validOnly)
        {
            return CertLib.FindCertificates(X509FindType.FindBySubjectName, subject, validOnly);
        }

        public static X509Certificate2Collection FindCertificatesBySerialNumber(string serialNumber, bool validOnly)
        {
            // Spaces are removed so a value formatted by
            // ConfigurationHelper.ByteArrayReversedToString, such as "AB 01", is searched as
            // "AB01".
            return CertLib.FindCertificates(X509FindType.FindBySerialNumber, serialNumber.Replace(" ", ""), validOnly);
        }
    }
}
