// Stand-in for the maker's CredentialManager.dll, which can't be had: it keeps the current
// user's generic credentials by target name, in an XML file under the user's application data,
// the secret protected for the current user.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace CredentialManager
{
    public static class CredentialStore
    {
        private static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CredentialManager", "credentials.xml");

        /// <summary>
        /// Adds the credential, or replaces the one with the same target.
        /// </summary>
        public static void Write(string target, string userName, string secret)
        {
            var doc = File.Exists(FilePath) ? XDocument.Load(FilePath) : new XDocument(new XElement("credentials"));
            Find(doc, target)?.Remove();

            byte[] protectedSecret = ProtectedData.Protect(Encoding.UTF8.GetBytes(secret ?? string.Empty), null, DataProtectionScope.CurrentUser);
            doc.Root.Add(new XElement("credential",
                new XAttribute("target", target),
                new XAttribute("userName", userName ?? string.Empty),
                new XAttribute("secret", Convert.ToBase64String(protectedSecret))));

            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            doc.Save(FilePath);
        }

        /// <summary>
        /// Gives the user name and secret kept for the target, or null when there is none.
        /// </summary>
        public static (string UserName, string Secret)? Read(string target)
        {
            var credential = File.Exists(FilePath) ? Find(XDocument.Load(FilePath), target) : null;
            if (credential == null)
            {
                return null;
            }

            byte[] secret = ProtectedData.Unprotect(Convert.FromBase64String((string)credential.Attribute("secret")), null, DataProtectionScope.CurrentUser);
            return ((string)credential.Attribute("userName"), Encoding.UTF8.GetString(secret));
        }

        private static XElement Find(XDocument doc, string target)
        {
            return doc.Root.Elements("credential").FirstOrDefault(c => (string)c.Attribute("target") == target);
        }
    }
}
