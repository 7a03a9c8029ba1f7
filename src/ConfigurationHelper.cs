using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Security.Cryptography.X509Certificates;

namespace WebGateTool
{
    class ConfigurationHelper
    {
        /// <summary>
        /// Registry strings for booleans; GetRegBoolValue compares against ON ignoring case.
        /// </summary>
        public const string ON = "Y";
        public const string OFF = "N";
        public const string DOMAIN_USER_FORMAT_STR = "{0}\\{1}";
        public const string DEFAULT_PROXY_URL = "localhost";
        public const int DEFAULT_PROXY_PORT = 7777;

        public const string WEB_CLNT_DEBUG_PATH = @"Software\SolnoRex\TestDirector\WEB_CLNT_DEBUG";

        /// <summary>
        /// Prefix of the ALM_AUTH_* names and CLIENT_CERTIFICATE, so ALM_AUTH_MODE is this prefix
        /// followed by "ALM:AuthMode".
        /// </summary>
        public const string COMPANY_PREFIX = "IXVEVO:";

        /// <summary>
        /// Base key looked up under either hive; the QCCH helpers below join QCCH_SETTINGS_SUBPATH
        /// to a base path with Path.Combine.
        /// </summary>
        public const string WEBGATE_SETTINGS_PATH = @"Software\SolnoRex\TestDirector\WEB";
        public const string QCCH_SETTINGS_SUBPATH = @"QCCH";
        public const string INTERACTIVE_SETTINGS_SUBPATH = @"InteractiveMode";
        public const string NONINTERACTIVE_SETTINGS_SUBPATH = @"NonInteractiveMode";

        public const string OBFUSCATE_TOKEN = "OBFUSCATION_KEY_PLACEHOLDER";
        public const string SSL_TYPE = "SslType";
        public const string ADD_BASIC_AUTH_HEADER = "AddBasicAuthHeader";
        public const string FORCE_ADD_BASIC_AUTH_HEADER = "ForceAddBasicAuthHeader";
        public const string SLM_USER_AGENT = "SLMUserAgent";
        public const string DEFAULT_SLM_USER_AGENT = "ALM SharedLoginModule";
        public const string SLM_EMBEDED_WEB_BRWOSER = "SLMEmbededBrowser";

        public const string SLM_AUTHENTICATION_SESSION_TIMEOUT = "SLMAuthenticationTimeout";

        // PROXY
        public const string PROXY_URL = @"Proxy";
        public const string PROXY_PORT = @"ProxyPort";
        public const string USE_PROXY = @"UseQTProxy";
        public const string USE_IE_PROXY = @"UseIEProxy";                             
        public const string BYPASS_PROXY = @"ByPathProxy";

        public const string PROXY_USER_NAME = @"ProxyAuthUser";
        public const string PROXY_USER_DOMAIN = @"ProxyDomain";
        public const string PROXY_USER_PASSWORD = @"ProxyAuthPswrd";


        public const string OPEN_PROXY_DIALOG = @"OpenProxyDialog";

        // IIS     
        public const string IIS_USER_NAME = @"IISAuthUser";
        public const string IIS_USER_DOMAIN = @"IISDomain";
        public const string IIS_USER_PASSWORD = @"IISAuthPswrd";

        public const string OPEN_IIS_DIALOG = @"OpenIISDialog";

        // Client certificate
        public const string CERTIFICATE_SERIAL_NUM = @"CertificateSerialNumber";
        public const string CERTIFICATE_ISSUER = @"CertificateIssuer";
        public const string CERTIFICATE_SUBJECT = @"CertificateSubject";
        public const string USE_CLIENT_CERTIFICATE = @"UseClientCertification";
        public const string FILTER_CERTIFICATES = @"FilterCertificates";

        // External UC App
        public const string CONNECTION_TIMEOUT = @"CONNECTION_TIMEOUT";

        // HTTP Retrieve
        public const string ACCEPT_COMPRESSED_RESPONSE = @"AcceptCompressedResponse";

        // User agent
        public const string USER_AGENT = @"USER_AGENT";
        public const string USER_AGENT_OFF = @"0";
        public const string USER_AGENT_ON = @"1";

        // Client Log consts        
        public const string CLIENT_LOG_PATH = "PATH";
        public const string CLIENT_LOG_DEBUG = "DEBUG";
        public const string CLIENT_LOG_MASK = "MASK";
        public const string CLIENT_LOG_STYLE = "STYLE";
        public const string CLIENT_LOG_NONE_VALUE = "None";
        public const string CLIENT_LOG_ALL_VALUE = "ALL";
        public const string CLIENT_LOG_STYLE_DEFAULT_VALUE = "HTML";

        public const string ALM_AUTH_MODE = COMPANY_PREFIX + "ALM:AuthMode";
        public const string ALM_AUTH_USERNAME_PASSWORD = COMPANY_PREFIX + "ALM:UsernamePassword";
        public const string ALM_AUTH_CERTIFICATE = COMPANY_PREFIX + "ALM:Certificate";

        public const string CREDS_WEBCLIENT_MODE_PREFIX = "WebClientMode";

        public const string CLIENT_CERTIFICATE = COMPANY_PREFIX + "ClientCertificate";
        
        #region Registry Helpers
        /// <summary>
        /// Does nothing when the key is missing, and passing false to DeleteValue keeps a missing
        /// value from throwing.
        /// </summary>
        public static void DeleteValue(string path, string key)
        {
            using (RegistryKey sub = Registry.CurrentUser.OpenSubKey(path, true))
            {
                if (sub != null)
                {
                    sub.DeleteValue(key, false);
                }
            }
        }

        /// <summary>
        /// Sets the given value to be the value of the given system registry setting.
        /// </summary>
        /// <param name="path">The path to the registry key.</param>
        /// <param name="key">The name of the system registry setting whose value is to be set.</param>
        /// <param name="value">The value to be set.</param>
        /// <param name="valueKind">The kind of the value (registry value type).  Use RegistryValueKind.String 
        /// for string values and RegistryValueKind.DWord for integer values.</param>
        public static void SetValue(string path, string key, Object value, RegistryValueKind valueKind)
        {
            // Registry.SetValue needs a full name that starts with the hive, such as
            // "HKEY_CURRENT_USER\Software\...", and creates the key if it does not exist.
            string fullPath = Registry.CurrentUser.Name + "\\" + path;
            Registry.SetValue(fullPath, key, value, valueKind);
        }

        /// <summary>
        /// Loads the value of the given setting in the given system registry hive path.
        /// Looks in the HKCU first, and if not found - in the HKLM.
        /// </summary>
        /// <param name="path">The path to which the registry setting might be under</param>
        /// <param name="key">The setting key.</param>
        /// <param name="defaultValue">The default value for the key, if no key was found (used only for string values).</param>
        public static object GetValue(string path, string key, object defaultValue)
        {
            // An HKCU value wins even when it is an empty string; only a missing key or value
            // falls back to HKLM.
            using (RegistryKey userSub = Registry.CurrentUser.OpenSubKey(path, false))
            {
                if (userSub != null)
                {
                    object result = userSub.GetValue(key);
                    
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            using (RegistryKey machineSub = Registry.LocalMachine.OpenSubKey(path, false))
            {
                if (machineSub != null)
                {
                    // defaultValue comes back here for a missing value, and again below when the
                    // HKLM key itself is missing.
                    object result = machineSub.GetValue(key, defaultValue);
                    
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Loads the value of the given setting in the given system registry hive path.
        /// Looks in the HKCU first, and if not found - in the HKLM.
        /// </summary>
        /// <param name="path">The path to which the registry setting might be under</param>
        /// <param name="key">The setting key.</param>
        /// <param name="defaultValue">The default value for the key, if no key was found (used only for string values).</param>
        public static string GetRegStrValue(string path, string key, string defaultValue)
        {
            string result = GetValue(path, key, defaultValue) as string;
            // An empty string, a missing value and a non-string value such as a DWORD all give
            // defaultValue, so an empty HKCU string yields the default rather than the HKLM value.
            if (string.IsNullOrEmpty(result))
            {
                return defaultValue;
            }

            return result;
        }

        /// <summary>
        /// Same as GetRegStrValue(string path, string key, string defaultValue) overload, but with defaultValue being
        /// string.Empty.
        /// </summary>
        public static string GetRegStrValue(string path, string key)
        {
            return GetRegStrValue(path, key, string.Empty);
        }

        public static bool GetRegBoolValue(string path, string key, bool defaultValue)
        {
            string result = GetRegStrValue(path, key, string.Empty);
            
            if (string.IsNullOrEmpty(result))
            {
                return defaultValue;
            }

            // Only "Y" in any case reads as true: "y" gives true, "N" or "1" give false, and a
            // missing or empty value gives defaultValue.
            return ON.Equals(result, StringComparison.InvariantCultureIgnoreCase);
        }

        public static int GetRegIntValue(string path, string key, int defaultValue)
        {
            // Expects the number stored as a string. A DWORD value comes back as an int,
            // GetRegStrValue turns it into an empty string, and defaultValue is returned; "42"
            // gives 42 and "abc" gives the default.
            string result = GetRegStrValue(path, key);
            int asInt;

            if ((string.IsNullOrEmpty(result) == false) && int.TryParse(result, out asInt))
            {
                return asInt;
            }

            return defaultValue;
        }

        public static byte[] GetRegByteArrayValue(string path, string key)
        {
            // Yields null when the value is missing or is not binary, since neither the
            // empty-string default nor a string casts to byte[].
            return GetValue(path, key, string.Empty) as byte[];
        }

        public static string GetRegDeobfuscatedStrValue(string path, string key)
        {
            string obfuscatedResult = GetRegStrValue(path, key);

            return Deobfuscate(obfuscatedResult);
        }

        public static string Deobfuscate(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            byte[] bytes = Encoding.Default.GetBytes(value);

            char[] result = new char[bytes.Length];
            int subtract_index = 0;
            int i;

            for (i = 0; i < bytes.Length - 1; i++)
            {
                char current;

                if (subtract_index == OBFUSCATE_TOKEN.Length - 1)
                {
                    current = (char)bytes[i];
                }
                else
                {
                    // AscW of a char made from a byte is the byte value itself, from 0 to 255.
                    int asInt = Microsoft.VisualBasic.Strings.AscW((char)bytes[i]);

                    current = (char)(asInt - OBFUSCATE_TOKEN[subtract_index]);
                }

                result[i] = current;

                subtract_index++;
                if (subtract_index == OBFUSCATE_TOKEN.Length)
                {
                    subtract_index = 0;
                }
            }

            // After the loop i equals bytes.Length - 1, the last position, which is never shifted.
            result[i] = (char)bytes[i];

            return new string(result);
        }

        /// <summary>
        /// Works over the UTF-8 bytes with a key of length L: byte i is raised by key[i mod L]
        /// unless i mod L is L - 1, and the last byte is never changed.
        /// </summary>
        public static string Obfuscate(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(value);

            byte[] result = new byte[bytes.Length];
            int subtract_index = 0;
            int i;

            for (i = 0; i < bytes.Length - 1; i++)
            {
                int current;

                if (subtract_index == OBFUSCATE_TOKEN.Length - 1)
                {
                    current = bytes[i];
                }
                else
                {
                    int asInt = Microsoft.VisualBasic.Strings.AscW((char)bytes[i]);

                    current = asInt + OBFUSCATE_TOKEN[subtract_index];
                }

                // Only the low 8 bits are kept, so sums wrap: 0x110 is stored as 0x10.
                result[i] = (byte)(current & 0xFF);

                subtract_index++;
                if (subtract_index == OBFUSCATE_TOKEN.Length)
                {
                    subtract_index = 0;
                }
            }

            result[i] = bytes[i];

            return Encoding.Default.GetString(result);
        }

        /// <summary>
        /// Reverses the byte order and writes hex pairs separated by spaces, so {0x01, 0xAB}
        /// becomes "AB 01".
        /// </summary>
        public static string ByteArrayReversedToString(byte[] ba)
        {
            byte[] reversed = ba.Reverse().ToArray();

            string hex = BitConverter.ToString(reversed);
            return hex.Replace("-", " ");
        }

        /// <summary>
        /// Returns null unless the UseClientCertification flag under path is "Y", a non-empty
        /// binary serial number is stored, and a certificate with that serial exists in the current
        /// user's personal store.
        /// </summary>
        public static X509Certificate LoadCertificate(string path)
        {
            bool shouldUseClientCertificates = GetRegBoolValue(path, CertLib.REG_VALUE_NAME_USE_CLIENT_CERTIFICATES, defaultValue: false);
            if (shouldUseClientCertificates == false)
            {
                return null;
            }

            byte[] serialNumber = GetRegByteArrayValue(path, CertLib.REG_VALUE_NAME_CERTIFICATE_SERIAL_NUM);
            if ((serialNumber == null) || (serialNumber.Count() == 0))
            {
                return null;
            }

            // The stored bytes are reversed before formatting, so {0x01, 0xAB} is searched as
            // serial "AB01" once FindCertificatesBySerialNumber strips the spaces.
            string serialNumberAsStr = ConfigurationHelper.ByteArrayReversedToString(serialNumber);

            // validOnly false lets an expired certificate still load; with several matches the
            // first one is taken.
            var found = CertLib.FindCertificatesBySerialNumber(serialNumberAsStr, validOnly: false);
            
            if (found.Count > 0)
            {
                return found[0];
            }

            return null;
        }

        public static bool ShouldFilterCertificates(string path)
        {
            string subPath = Path.Combine(path, QCCH_SETTINGS_SUBPATH);
            // Filtering stays on when the value is missing or empty; any stored value other than
            // "Y" turns it off.
            return GetRegBoolValue(subPath, FILTER_CERTIFICATES, defaultValue: true);
        }

        /// <summary>
        /// Unlike the other helpers this is an instance method, so it needs a ConfigurationHelper
        /// object.
        /// </summary>
        public SecurityProtocolType LoadSecurityNetworkProtocolType(string path)
        {
            string subPath = Path.Combine(path, QCCH_SETTINGS_SUBPATH);
            SecurityProtocolType result;

            string tlsSupported = ConfigurationHelper.GetRegStrValue(subPath, ConfigurationHelper.SSL_TYPE);

            // Enum.TryParse with ignoreCase accepts a name such as "tls12" or a comma-separated
            // list such as "Tls11, Tls12", which it combines into one flags value. An empty or
            // unknown value fails, and the three TLS versions below are used.
            if (Enum.TryParse<SecurityProtocolType>(tlsSupported, ignoreCase: true, result: out result))
            {
                return result;
            }

            return SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
        #endregion
    }
}
