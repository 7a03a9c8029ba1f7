/*
 * Holds the WebGate client's per-user settings as plain properties and moves all of them at once
 * between the registry and the credential store. LoadData reads each group from its own place: the
 * base key, its QCCH, interactive and non-interactive subkeys, the fixed client debug key, and
 * three credential-store entries. It falls back to a default when a value is absent or not
 * understood. SaveData writes each group back to the same place. The CertSN properties let a
 * command-line serial number stand for a certificate, which is looked up as soon as the serial is
 * set. Neither load nor save touches Silent or WasModified.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using CredentialManager;
using Microsoft.Win32;

namespace WebGateTool
{
    /// <summary>
    /// The WebGate client's settings for the current user. LoadData reads every property from the
    /// registry and the credential store, and SaveData writes them all back.
    /// </summary>
    public class RegistryData
    {
        /// <summary>
        /// Registry path of the base settings key. The mode and QCCH subkeys are combined under it,
        /// but the debug key is a separate fixed path.
        /// </summary>
        private readonly string m_path;

        public RegistryData(string path)
        {
            m_path = path;
        }

        #region Properties

        // Neither is stored: Silent comes from the command line, WasModified from the window.
        public bool Silent { get; set; }
        public bool WasModified { get; set; }

        public bool UseProxy { get; set; }
        public bool UseIEProxy { get; set; }
        public bool BypassProxy { get; set; }
        public string ProxyUrl { get; set; }
        public string ProxyPort { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyUserDomain { get; set; }
        public string ProxyPassword { get; set; }
        public bool ProxyAlwaysAskCreds { get; set; }

        public string IISUserName { get; set; }
        public string IISUserDomain { get; set; }
        public string IISPassword { get; set; }
        public bool IISAlwaysAskCreds { get; set; }

        public string ConnectionTimeout { get; set; }
        public bool AcceptCompressedResponse { get; set; }
        public bool UserAgent { get; set; }

        public QcchSslTypes SslType { get; set; }
        public AddBasicAuthHeaderModes AddBasicAuthHeader { get; set; }
        public bool ForceAddBasicAuthHeader { get; set; }
        public bool ShouldFilterCertificates { get; set; }
        public string SLMUserAgent { get; set; }
        public bool SLMEmbededBrowser { get; set; }
        public string SLMAuthenticationTimeout { get; set; }

        public X509Certificate CertificateForNotspecifyMode { get; set; }
        public bool UseDefaultCertificate { get; set; }
        public X509Certificate CertificateForInteractiveMode { get; set; }
        public bool UseInteractiveCertificate { get; set; }
        public X509Certificate CertificateForNoninteractiveMode { get; set; }
        public bool UseNoninteractiveCertificate { get; set; }

        public bool MakeLog { get; set; }
        public string LogPath { get; set; }

        public ALMAuthenticationModes AlmAuthenticationMode { get; set; }
        public string ALMAuthenticationUsername { get; set; }
        public string ALMAuthenticationPassword { get; set; }
        public X509Certificate2 ALMAuthenticationCertificate { get; set; }

        #endregion

        #region Command-line only

        /// <summary>
        /// The serial number is looked up as soon as it is set, so an unknown serial throws here
        /// rather than at save. The matching Use flag is set to whether a certificate was found,
        /// and an empty value clears both. The getter returns the found certificate's own serial
        /// string, or an empty string when there is no certificate.
        /// </summary>
        public string CertSNForNotspecifyMode
        {
            get { return GetSerialNumber(CertificateForNotspecifyMode); }
            set { CertificateForNotspecifyMode = FindSwitchCertificate(value); UseDefaultCertificate = CertificateForNotspecifyMode != null; }
        }

        /// <summary>
        /// Works like CertSNForNotspecifyMode, but for the interactive-mode certificate and
        /// UseInteractiveCertificate.
        /// </summary>
        public string CertSNForInteractiveMode
        {
            get { return GetSerialNumber(CertificateForInteractiveMode); }
            set { CertificateForInteractiveMode = FindSwitchCertificate(value); UseInteractiveCertificate = CertificateForInteractiveMode != null; }
        }

        /// <summary>
        /// Works like CertSNForNotspecifyMode, but for the non-interactive-mode certificate and
        /// UseNoninteractiveCertificate.
        /// </summary>
        public string CertSNForNoninteractiveMode
        {
            get { return GetSerialNumber(CertificateForNoninteractiveMode); }
            set { CertificateForNoninteractiveMode = FindSwitchCertificate(value); UseNoninteractiveCertificate = CertificateForNoninteractiveMode != null; }
        }

        #endregion

        #region Public members

        public void LoadData()
        {
            // Each mode's certificate settings live in their own subkey under the base key. The
            // SSL, basic-auth and SLM settings live in the QCCH subkey.
            string qcchPath = Path.Combine(m_path, ConfigurationHelper.QCCH_SETTINGS_SUBPATH);
            string interactivePath = Path.Combine(m_path, ConfigurationHelper.INTERACTIVE_SETTINGS_SUBPATH);
            string nonInteractivePath = Path.Combine(m_path, ConfigurationHelper.NONINTERACTIVE_SETTINGS_SUBPATH);
            string debugPath = ConfigurationHelper.WEB_CLNT_DEBUG_PATH;

            // Each read is given a fallback for a missing value. The booleans default to off, and
            // ProxyUrl and ProxyPort fall back to ConfigurationHelper's defaults, with the port
            // converted to its string form.
            UseProxy = ConfigurationHelper.GetRegBoolValue(m_path, ConfigurationHelper.USE_PROXY, false);
            UseIEProxy = ConfigurationHelper.GetRegBoolValue(m_path, ConfigurationHelper.USE_IE_PROXY, false);
            BypassProxy = ConfigurationHelper.GetRegBoolValue(m_path, ConfigurationHelper.BYPASS_PROXY, false);
            ProxyUrl = ConfigurationHelper.GetRegStrValue(m_path, ConfigurationHelper.PROXY_URL, ConfigurationHelper.DEFAULT_PROXY_URL);
            ProxyPort = ConfigurationHelper.GetRegStrValue(m_path, ConfigurationHelper.PROXY_PORT, ConfigurationHelper.DEFAULT_PROXY_PORT.ToString());
            ProxyUserName = ConfigurationHelper.GetRegStrValue(m_path, ConfigurationHelper.PROXY_USER_NAME);
            ProxyUserDomain = ConfigurationHelper.GetRegStrValue(m_path, ConfigurationHelper.PROXY_USER_DOMAIN);
            // Passwords are stored encoded and are decoded here; SaveData encodes them again on
            // the way back.
            ProxyPassword = ConfigurationHelper.GetRegDeobfuscatedStrValue(m_path, ConfigurationHelper.PROXY_USER_PASSWORD);
            ProxyAlwaysAskCreds = ConfigurationHelper.GetRegBoolValue(m_path, ConfigurationHelper.OPEN_PROXY_DIALOG, false);

            IISUserName = ConfigurationHelper.GetRegStrValue(m_path, ConfigurationHelper.IIS_USER_NAME);
            IISUserDomain = ConfigurationHelper.GetRegStrValue(m_path, ConfigurationHelper.IIS_USER_DOMAIN);
            IISPassword = ConfigurationHelper.GetRegDeobfuscatedStrValue(m_path, ConfigurationHelper.IIS_USER_PASSWORD);
            IISAlwaysAskCreds = ConfigurationHelper.GetRegBoolValue(m_path, ConfigurationHelper.OPEN_IIS_DIALOG, false);

            ConnectionTimeout = ConfigurationHelper.GetRegStrValue(m_path, ConfigurationHelper.CONNECTION_TIMEOUT);
            AcceptCompressedResponse = ConfigurationHelper.GetRegBoolValue(m_path, ConfigurationHelper.ACCEPT_COMPRESSED_RESPONSE, false);
            // True only when the stored string equals USER_AGENT_ON exactly. Any other value,
            // including a missing one, gives false.
            UserAgent = ConfigurationHelper.GetRegStrValue(m_path, ConfigurationHelper.USER_AGENT) == ConfigurationHelper.USER_AGENT_ON;

            // A value that EnumUtils.TryParseEnum rejects loads as the fallback member instead of
            // throwing. This covers a missing value, an unknown name and a number the enum does
            // not define.
            SslType = EnumUtils.TryParseEnum(ConfigurationHelper.GetRegStrValue(qcchPath, ConfigurationHelper.SSL_TYPE), out QcchSslTypes sslType)
                ? sslType : QcchSslTypes.Default;
            AddBasicAuthHeader = EnumUtils.TryParseEnum(ConfigurationHelper.GetRegStrValue(qcchPath, ConfigurationHelper.ADD_BASIC_AUTH_HEADER), out AddBasicAuthHeaderModes addBasicAuthHeader)
                ? addBasicAuthHeader : AddBasicAuthHeaderModes.SmartDetect;
            ForceAddBasicAuthHeader = ConfigurationHelper.GetRegBoolValue(qcchPath, ConfigurationHelper.FORCE_ADD_BASIC_AUTH_HEADER, false);
            // ConfigurationHelper decides this from the base path. SaveData writes it as
            // FILTER_CERTIFICATES in the QCCH subkey.
            ShouldFilterCertificates = ConfigurationHelper.ShouldFilterCertificates(m_path);
            SLMUserAgent = ConfigurationHelper.GetRegStrValue(qcchPath, ConfigurationHelper.SLM_USER_AGENT, ConfigurationHelper.DEFAULT_SLM_USER_AGENT);
            SLMEmbededBrowser = ConfigurationHelper.GetRegBoolValue(qcchPath, ConfigurationHelper.SLM_EMBEDED_WEB_BRWOSER, false);
            SLMAuthenticationTimeout = ConfigurationHelper.GetRegStrValue(qcchPath, ConfigurationHelper.SLM_AUTHENTICATION_SESSION_TIMEOUT);

            // Each certificate and its Use flag are read independently here. SaveData keeps them
            // consistent by writing the flag as off whenever the certificate is null.
            CertificateForNotspecifyMode = ConfigurationHelper.LoadCertificate(m_path);
            UseDefaultCertificate = ConfigurationHelper.GetRegBoolValue(m_path, ConfigurationHelper.USE_CLIENT_CERTIFICATE, false);
            CertificateForInteractiveMode = ConfigurationHelper.LoadCertificate(interactivePath);
            UseInteractiveCertificate = ConfigurationHelper.GetRegBoolValue(interactivePath, ConfigurationHelper.USE_CLIENT_CERTIFICATE, false);
            CertificateForNoninteractiveMode = ConfigurationHelper.LoadCertificate(nonInteractivePath);
            UseNoninteractiveCertificate = ConfigurationHelper.GetRegBoolValue(nonInteractivePath, ConfigurationHelper.USE_CLIENT_CERTIFICATE, false);

            string debug = ConfigurationHelper.GetRegStrValue(debugPath, ConfigurationHelper.CLIENT_LOG_DEBUG);
            // Logging counts as on for any non-empty DEBUG value other than the none value,
            // compared ignoring case. For example, "ALL" gives true, while "none" or a missing
            // value gives false.
            MakeLog = !string.IsNullOrEmpty(debug) && !ConfigurationHelper.CLIENT_LOG_NONE_VALUE.Equals(debug, StringComparison.InvariantCultureIgnoreCase);
            LogPath = ConfigurationHelper.GetRegStrValue(debugPath, ConfigurationHelper.CLIENT_LOG_PATH);

            // The ALM settings come from the credential store, not the registry. The mode is kept
            // as the user name of its entry, and a missing entry or an unknown name gives
            // ALMCredentials.
            var mode = CredentialStore.Read(ConfigurationHelper.ALM_AUTH_MODE);
            AlmAuthenticationMode = mode != null && EnumUtils.TryParseEnum(mode.Value.UserName, out ALMAuthenticationModes almMode)
                ? almMode : ALMAuthenticationModes.ALMCredentials;

            var usernamePassword = CredentialStore.Read(ConfigurationHelper.ALM_AUTH_USERNAME_PASSWORD);
            // A missing entry gives empty strings rather than null.
            ALMAuthenticationUsername = usernamePassword?.UserName ?? string.Empty;
            ALMAuthenticationPassword = usernamePassword?.Secret ?? string.Empty;

            // Only the serial number is stored, so the certificate is looked up again on each
            // load. An empty or unmatched serial gives null here, unlike the command-line lookup,
            // which throws.
            string serialNumber = CredentialStore.Read(ConfigurationHelper.ALM_AUTH_CERTIFICATE)?.UserName;
            ALMAuthenticationCertificate = string.IsNullOrEmpty(serialNumber) ? null : FindCertificate(serialNumber);
        }

        /// <summary>
        /// Writes every stored property back. Each registry value is written as a string except the
        /// certificate serial number, which is binary. Booleans become ConfigurationHelper.ON or
        /// OFF, except UserAgent, which has its own pair of values.
        /// </summary>
        public void SaveData()
        {
            string qcchPath = Path.Combine(m_path, ConfigurationHelper.QCCH_SETTINGS_SUBPATH);
            string debugPath = ConfigurationHelper.WEB_CLNT_DEBUG_PATH;

            SetString(m_path, ConfigurationHelper.USE_PROXY, ToOnOff(UseProxy));
            SetString(m_path, ConfigurationHelper.USE_IE_PROXY, ToOnOff(UseIEProxy));
            SetString(m_path, ConfigurationHelper.BYPASS_PROXY, ToOnOff(BypassProxy));
            SetString(m_path, ConfigurationHelper.PROXY_URL, ProxyUrl);
            SetString(m_path, ConfigurationHelper.PROXY_PORT, ProxyPort);
            SetString(m_path, ConfigurationHelper.PROXY_USER_NAME, ProxyUserName);
            SetString(m_path, ConfigurationHelper.PROXY_USER_DOMAIN, ProxyUserDomain);
            // Passwords are encoded before they are written, and LoadData decodes them.
            SetString(m_path, ConfigurationHelper.PROXY_USER_PASSWORD, ConfigurationHelper.Obfuscate(ProxyPassword));
            SetString(m_path, ConfigurationHelper.OPEN_PROXY_DIALOG, ToOnOff(ProxyAlwaysAskCreds));

            SetString(m_path, ConfigurationHelper.IIS_USER_NAME, IISUserName);
            SetString(m_path, ConfigurationHelper.IIS_USER_DOMAIN, IISUserDomain);
            SetString(m_path, ConfigurationHelper.IIS_USER_PASSWORD, ConfigurationHelper.Obfuscate(IISPassword));
            SetString(m_path, ConfigurationHelper.OPEN_IIS_DIALOG, ToOnOff(IISAlwaysAskCreds));

            SetString(m_path, ConfigurationHelper.CONNECTION_TIMEOUT, ConnectionTimeout);
            SetString(m_path, ConfigurationHelper.ACCEPT_COMPRESSED_RESPONSE, ToOnOff(AcceptCompressedResponse));
            SetString(m_path, ConfigurationHelper.USER_AGENT, UserAgent ? ConfigurationHelper.USER_AGENT_ON : ConfigurationHelper.USER_AGENT_OFF);

            // Enum values are saved by name, which LoadData parses back ignoring case.
            SetString(qcchPath, ConfigurationHelper.SSL_TYPE, SslType.ToString());
            SetString(qcchPath, ConfigurationHelper.ADD_BASIC_AUTH_HEADER, AddBasicAuthHeader.ToString());
            SetString(qcchPath, ConfigurationHelper.FORCE_ADD_BASIC_AUTH_HEADER, ToOnOff(ForceAddBasicAuthHeader));
            SetString(qcchPath, ConfigurationHelper.FILTER_CERTIFICATES, ToOnOff(ShouldFilterCertificates));
            SetString(qcchPath, ConfigurationHelper.SLM_USER_AGENT, SLMUserAgent);
            SetString(qcchPath, ConfigurationHelper.SLM_EMBEDED_WEB_BRWOSER, ToOnOff(SLMEmbededBrowser));
            SetString(qcchPath, ConfigurationHelper.SLM_AUTHENTICATION_SESSION_TIMEOUT, SLMAuthenticationTimeout);

            // Each mode's certificate is written to the same key that LoadData reads it from.
            SaveCertificate(m_path, CertificateForNotspecifyMode, UseDefaultCertificate);
            SaveCertificate(Path.Combine(m_path, ConfigurationHelper.INTERACTIVE_SETTINGS_SUBPATH), CertificateForInteractiveMode, UseInteractiveCertificate);
            SaveCertificate(Path.Combine(m_path, ConfigurationHelper.NONINTERACTIVE_SETTINGS_SUBPATH), CertificateForNoninteractiveMode, UseNoninteractiveCertificate);

            // DEBUG and MASK both get the all value or the none value, so LoadData can check DEBUG
            // alone to recover MakeLog. STYLE is reset to its default on every save.
            string logValue = MakeLog ? ConfigurationHelper.CLIENT_LOG_ALL_VALUE : ConfigurationHelper.CLIENT_LOG_NONE_VALUE;
            SetString(debugPath, ConfigurationHelper.CLIENT_LOG_DEBUG, logValue);
            SetString(debugPath, ConfigurationHelper.CLIENT_LOG_MASK, logValue);
            SetString(debugPath, ConfigurationHelper.CLIENT_LOG_STYLE, ConfigurationHelper.CLIENT_LOG_STYLE_DEFAULT_VALUE);
            SetString(debugPath, ConfigurationHelper.CLIENT_LOG_PATH, LogPath);

            // The mode and certificate entries keep their data in the user-name field with an
            // empty secret; only the ALM password is saved as a secret. A null certificate is
            // saved as an empty serial, which LoadData reads back as no certificate.
            CredentialStore.Write(ConfigurationHelper.ALM_AUTH_MODE, AlmAuthenticationMode.ToString(), string.Empty);
            CredentialStore.Write(ConfigurationHelper.ALM_AUTH_USERNAME_PASSWORD, ALMAuthenticationUsername, ALMAuthenticationPassword);
            CredentialStore.Write(ConfigurationHelper.ALM_AUTH_CERTIFICATE, ALMAuthenticationCertificate?.GetSerialNumberString() ?? string.Empty, string.Empty);
        }

        #endregion

        #region Private members

        private static string ToOnOff(bool value)
        {
            return value ? ConfigurationHelper.ON : ConfigurationHelper.OFF;
        }

        /// <summary>
        /// Every string setting goes through here, so it is stored with the string registry kind.
        /// </summary>
        private static void SetString(string path, string key, string value)
        {
            ConfigurationHelper.SetValue(path, key, value, RegistryValueKind.String);
        }

        /// <summary>
        /// With no certificate the flag is saved off and the certificate's values are deleted.
        /// </summary>
        private static void SaveCertificate(string path, X509Certificate certificate, bool use)
        {
            // The flag is written as on only when use is requested and a certificate exists. This
            // method therefore never writes an on flag without writing the certificate values
            // beside it.
            SetString(path, ConfigurationHelper.USE_CLIENT_CERTIFICATE, ToOnOff(use && certificate != null));
            if (certificate == null)
            {
                ConfigurationHelper.DeleteValue(path, ConfigurationHelper.CERTIFICATE_SERIAL_NUM);
                ConfigurationHelper.DeleteValue(path, ConfigurationHelper.CERTIFICATE_ISSUER);
                ConfigurationHelper.DeleteValue(path, ConfigurationHelper.CERTIFICATE_SUBJECT);
                return;
            }

            // The serial number is stored as raw bytes, while the issuer and subject are stored as
            // text.
            ConfigurationHelper.SetValue(path, ConfigurationHelper.CERTIFICATE_SERIAL_NUM, certificate.GetSerialNumber(), RegistryValueKind.Binary);
            SetString(path, ConfigurationHelper.CERTIFICATE_ISSUER, certificate.Issuer);
            SetString(path, ConfigurationHelper.CERTIFICATE_SUBJECT, certificate.Subject);
        }

        private static string GetSerialNumber(X509Certificate certificate)
        {
            // A null certificate gives an empty string, so the CertSN getters never return null.
            return certificate?.GetSerialNumberString() ?? string.Empty;
        }

        /// <summary>
        /// The first certificate with the serial number, or null when there is none.
        /// </summary>
        private static X509Certificate2 FindCertificate(string serialNumber)
        {
            var found = CertLib.FindCertificatesBySerialNumber(serialNumber, false);
            // When several certificates share the serial number, only the first match is returned.
            return found.Count > 0 ? found[0] : null;
        }

        /// <summary>
        /// An empty serial number gives null; one that no certificate has throws.
        /// </summary>
        private static X509Certificate2 FindSwitchCertificate(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }

            // The message quotes the serial exactly as given; for example, "FF EE" gives
            // "Certificate with serial number [FF EE] was not found."
            return FindCertificate(serialNumber) ?? throw new Exception($"Certificate with serial number [{serialNumber}] was not found.");
        }

        #endregion
    }
}
