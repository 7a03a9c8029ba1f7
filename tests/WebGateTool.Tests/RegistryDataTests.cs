/*
 * Tests RegistryData against a scratch key in the current user's registry, the real credential
 * file and the user's certificate store. The tests check that values survive a save and a fresh
 * load, that absent values load their defaults, and where passwords, log settings and certificate
 * settings are written. PerformSaveParams repeats the command-line save path, so switch parsing
 * and the RegistryData properties are tested together. The constructor deletes the key before each
 * test because xUnit makes a new instance for each test. The credential file and the certificate
 * store are not reset.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using CredentialManager;
using Microsoft.Win32;
using Xunit;

namespace WebGateTool.Tests
{
    public class RegistryDataTests
    {
        /// <summary>
        /// Every test uses this same key. With parallel runs turned off, deleting it in the
        /// constructor gives each test a clean start.
        /// </summary>
        private const string Key = @"Software\WebGateTool.Tests\RegistryData";
        /// <summary>
        /// A serial number written with spaces that is expected to find the "client" test
        /// certificate.
        /// </summary>
        private const string SpacedSerial = "0A 1B 2C 3D 4E";

        /// <summary>
        /// Loaded once for the class and added to the certificate store, so that serial-number
        /// lookups during the tests can find it.
        /// </summary>
        private static readonly X509Certificate2 Client = TestCertificates.InStore("client");

        public RegistryDataTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
        }

        /// <summary>
        /// The value type that App.PerformSaveParams gives a parameter of this type.
        /// </summary>
        private static Type ConvertedType(DataFieldType type)
        {
            // Must stay in step with the cast each case uses in PerformSaveParams below, because
            // EveryParameterNamesAWritablePropertyOfItsConvertedType relies on this mapping.
            switch (type)
            {
                case DataFieldType.Bool: return typeof(bool);
                case DataFieldType.QcchSslTypes: return typeof(QcchSslTypes);
                case DataFieldType.AddBasicAuthHeaderModes: return typeof(AddBasicAuthHeaderModes);
                case DataFieldType.AuthenticationModes: return typeof(ALMAuthenticationModes);
                case DataFieldType.Certificate: return typeof(X509Certificate2);
                default: return typeof(string);
            }
        }

        /// <summary>
        /// As App.PerformSaveParams: every argument set on the property that it names, then SaveData.
        /// </summary>
        private static void PerformSaveParams(RegistryData data, params string[] args)
        {
            // A setter that throws reaches the caller wrapped in TargetInvocationException, while
            // a failing conversion cast throws directly. In both cases the loop stops before
            // SaveData.
            foreach (string arg in args)
            {
                InputParam param = InputParam.GetInputParam(arg);
                var prop = data.GetType().GetProperty(param.PropertyName);
                switch (param.Type)
                {
                    case DataFieldType.Bool: prop.SetValue(data, (bool)param, null); break;
                    case DataFieldType.QcchSslTypes: prop.SetValue(data, (QcchSslTypes)param, null); break;
                    case DataFieldType.AddBasicAuthHeaderModes: prop.SetValue(data, (AddBasicAuthHeaderModes)param, null); break;
                    case DataFieldType.AuthenticationModes: prop.SetValue(data, (ALMAuthenticationModes)param, null); break;
                    case DataFieldType.Certificate: prop.SetValue(data, (X509Certificate2)param, null); break;
                    default: prop.SetValue(data, (string)param, null); break;
                }
            }
            // This is the only step that writes anything, so a failure in any switch leaves the
            // stored values untouched.
            data.SaveData();
        }

        private static RegistryData Loaded()
        {
            var data = new RegistryData(Key);
            data.LoadData();
            return data;
        }

        /// <summary>
        /// Reads a value straight from the current user's registry, or gives null when the key or
        /// value is missing.
        /// </summary>
        private static object Raw(string path, string name) => Registry.CurrentUser.OpenSubKey(path)?.GetValue(name);

        [Fact]
        public void SilentRunSavesTheSwitchesForTheNextLoad()
        {
            var data = Loaded();
            // Short and long names are mixed, the password contains "=" and "$", and both
            // certificate switches pass the spaced serial.
            PerformSaveParams(data, "/S", "/UseProxy=Y", "/PrU=proxy-server", "/ProxyPort=8080", "/ProxyPassword=pa$$=1",
                "/ConnectionTimeout=120", "/SslType=tls12", "/ABAH=Always", "/CeF=n", "/CertSNForInteractiveMode=" + SpacedSerial,
                "/AuthM=Windows", "/AuthUser=jdoe", "/AuthPass=secret", "/AuthCert=" + SpacedSerial, "/ML=Y", "/LP=C:\\Logs");

            // Silent is set only on the object in memory and is never saved, so it is checked on
            // data rather than on the reloaded copy.
            Assert.True(data.Silent);
            var loaded = Loaded();
            Assert.True(loaded.UseProxy);
            Assert.Equal("proxy-server", loaded.ProxyUrl);
            Assert.Equal("8080", loaded.ProxyPort);
            Assert.Equal("pa$$=1", loaded.ProxyPassword);
            Assert.Equal("120", loaded.ConnectionTimeout);
            Assert.Equal(QcchSslTypes.Tls12, loaded.SslType);
            Assert.Equal(AddBasicAuthHeaderModes.Always, loaded.AddBasicAuthHeader);
            Assert.False(loaded.ShouldFilterCertificates);
            Assert.Equal(Client, loaded.CertificateForInteractiveMode);
            Assert.True(loaded.UseInteractiveCertificate);
            // The spaced input comes back as the certificate's own serial string, so the getter
            // reports the certificate that was found, not the text that was given.
            Assert.Equal(Client.GetSerialNumberString(), loaded.CertSNForInteractiveMode);
            Assert.Equal(ALMAuthenticationModes.Windows, loaded.AlmAuthenticationMode);
            Assert.Equal("jdoe", loaded.ALMAuthenticationUsername);
            Assert.Equal("secret", loaded.ALMAuthenticationPassword);
            Assert.Equal(Client, loaded.ALMAuthenticationCertificate);
            Assert.True(loaded.MakeLog);
            Assert.Equal("C:\\Logs", loaded.LogPath);
        }

        [Fact]
        public void UnknownSerialNumberIsRejectedAndNothingSaved()
        {
            var data = Loaded();
            // CeNI's value is set through a string property whose setter throws, so reflection
            // wraps the error. AuthCert's conversion throws before any setter runs, so it surfaces
            // as a plain Exception.
            var ex = Assert.Throws<TargetInvocationException>(() => PerformSaveParams(data, "/ProxyUrl=never-saved", "/CeNI=FF EE"));

            Assert.Equal("Certificate with serial number [FF EE] was not found.", ex.InnerException.Message);
            // The ProxyUrl from the first switch never reached the registry.
            Assert.Null(Raw(Key, ConfigurationHelper.PROXY_URL));
            Assert.Throws<Exception>(() => PerformSaveParams(data, "/AuthCert=FF EE"));
        }

        [Fact]
        public void EveryParameterNamesAWritablePropertyOfItsConvertedType()
        {
            foreach (var param in InputParamTests.Table)
            {
                var prop = typeof(RegistryData).GetProperty(param.PropertyName);
                // The property name is passed as the failure message, so a broken table entry is
                // named.
                Assert.True(prop != null && prop.CanWrite, param.PropertyName);
                Assert.Equal(ConvertedType(param.Type), prop.PropertyType);
            }
        }

        [Fact]
        public void AbsentValuesLoadTheirDefaults()
        {
            // Tls13 is expected not to be a defined QcchSslTypes name, so it loads as Default,
            // just as a missing value would.
            ConfigurationHelper.SetValue(Key + @"\QCCH", ConfigurationHelper.SSL_TYPE, "Tls13", RegistryValueKind.String);
            var loaded = Loaded();

            Assert.Equal(QcchSslTypes.Default, loaded.SslType);
            Assert.Equal(AddBasicAuthHeaderModes.SmartDetect, loaded.AddBasicAuthHeader);
            // These literals are ConfigurationHelper's defaults, so changing a default there
            // breaks this test.
            Assert.Equal("localhost", loaded.ProxyUrl);
            Assert.Equal("7777", loaded.ProxyPort);
            Assert.Equal("ALM SharedLoginModule", loaded.SLMUserAgent);
            Assert.True(loaded.ShouldFilterCertificates);
            Assert.False(loaded.UseProxy);
            Assert.Null(loaded.CertificateForNotspecifyMode);
        }

        [Fact]
        public void EveryPropertySurvivesSaveAndLoad()
        {
            var data = new RegistryData(Key)
            {
                UseProxy = true, UseIEProxy = true, BypassProxy = true, ProxyUrl = "proxy", ProxyPort = "3128",
                ProxyUserName = "pu", ProxyUserDomain = "pd", ProxyPassword = "Proxy#Pass-0123456789xyz", ProxyAlwaysAskCreds = true,
                IISUserName = "iu", IISUserDomain = "id", IISPassword = "Iis pass", IISAlwaysAskCreds = true,
                ConnectionTimeout = "90", AcceptCompressedResponse = true, UserAgent = true,
                SslType = QcchSslTypes.Tls11, AddBasicAuthHeader = AddBasicAuthHeaderModes.Once, ForceAddBasicAuthHeader = true,
                ShouldFilterCertificates = false, SLMUserAgent = "agent", SLMEmbededBrowser = true, SLMAuthenticationTimeout = "30",
                CertificateForNotspecifyMode = Client, UseDefaultCertificate = true,
                CertificateForInteractiveMode = Client, UseInteractiveCertificate = true,
                CertificateForNoninteractiveMode = Client, UseNoninteractiveCertificate = true,
                MakeLog = true, LogPath = "/logs",
                AlmAuthenticationMode = ALMAuthenticationModes.OAuth2, ALMAuthenticationUsername = "key",
                ALMAuthenticationPassword = "api secret", ALMAuthenticationCertificate = Client,
            };
            data.SaveData();

            var loaded = Loaded();
            // Every public property except the two unsaved ones is compared with Equals. A newly
            // added property therefore fails here until both LoadData and SaveData handle it.
            foreach (var prop in typeof(RegistryData).GetProperties().Where(p => p.Name != nameof(RegistryData.Silent) && p.Name != nameof(RegistryData.WasModified)))
            {
                Assert.True(Equals(prop.GetValue(data), prop.GetValue(loaded)), prop.Name);
            }
            // The raw value shows that UserAgent is stored with its own on value, "1".
            Assert.Equal("1", Raw(Key, ConfigurationHelper.USER_AGENT));
        }

        [Fact]
        public void PasswordsAreNotKeptInPlainText()
        {
            var data = Loaded();
            data.ProxyPassword = "plain-proxy";
            data.IISPassword = "plain-iis";
            data.ALMAuthenticationPassword = "plain-alm";
            data.SaveData();

            // Only the stored text is checked, not how it is encoded. The ALM password is searched
            // for in the credential file itself.
            Assert.DoesNotContain("plain", (string)Raw(Key, ConfigurationHelper.PROXY_USER_PASSWORD));
            Assert.DoesNotContain("plain", (string)Raw(Key, ConfigurationHelper.IIS_USER_PASSWORD));
            string credentials = File.ReadAllText(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CredentialManager", "credentials.xml"));
            Assert.DoesNotContain("plain-alm", credentials);
        }

        [Fact]
        public void LogSettingsLandUnderTheClientDebugKey()
        {
            const string debug = ConfigurationHelper.WEB_CLNT_DEBUG_PATH;
            var data = Loaded();
            data.MakeLog = true;
            data.LogPath = "/var/log/webgate";
            data.SaveData();

            // The raw names and values show what the CLIENT_LOG constants are expected to hold.
            Assert.Equal("ALL", Raw(debug, "DEBUG"));
            Assert.Equal("ALL", Raw(debug, "MASK"));
            Assert.Equal("HTML", Raw(debug, "STYLE"));
            Assert.Equal("/var/log/webgate", Raw(debug, "PATH"));

            data.MakeLog = false;
            data.SaveData();
            Assert.Equal("None", Raw(debug, "DEBUG"));
            Assert.Equal("None", Raw(debug, "MASK"));
            // A stored "None" DEBUG value loads back as false through LoadData's case-insensitive
            // none check.
            Assert.False(Loaded().MakeLog);
        }

        [Fact]
        public void ModeCertificateIsSavedWithItsFlagAndRemovingItClearsThem()
        {
            string interactive = Key + @"\InteractiveMode";
            var data = Loaded();
            data.CertificateForInteractiveMode = Client;
            data.UseInteractiveCertificate = true;
            data.SaveData();

            Assert.Equal("Y", Raw(interactive, ConfigurationHelper.USE_CLIENT_CERTIFICATE));
            Assert.Equal(Client.GetSerialNumber(), Raw(interactive, ConfigurationHelper.CERTIFICATE_SERIAL_NUM));
            Assert.Equal(Client.Issuer, Raw(interactive, ConfigurationHelper.CERTIFICATE_ISSUER));
            Assert.Equal(Client.Subject, Raw(interactive, ConfigurationHelper.CERTIFICATE_SUBJECT));

            // Only the certificate is cleared and UseInteractiveCertificate stays true, yet
            // SaveCertificate still writes the flag as off.
            data.CertificateForInteractiveMode = null;
            data.SaveData();

            Assert.Equal("N", Raw(interactive, ConfigurationHelper.USE_CLIENT_CERTIFICATE));
            Assert.Null(Raw(interactive, ConfigurationHelper.CERTIFICATE_SERIAL_NUM));
            Assert.Null(Raw(interactive, ConfigurationHelper.CERTIFICATE_ISSUER));
            Assert.Null(Raw(interactive, ConfigurationHelper.CERTIFICATE_SUBJECT));
            var loaded = Loaded();
            Assert.Null(loaded.CertificateForInteractiveMode);
            Assert.False(loaded.UseInteractiveCertificate);
        }

        [Fact]
        public void StartFindsTheEmbeddedCredentialManager()
        {
            // Get is then asked for the assembly that CredentialStore comes from, by its full
            // name, and must return one that defines that type.
            EmbeddedAssembly.Load("CredentialManager.dll", "CredentialManager.dll");

            var assembly = EmbeddedAssembly.Get(typeof(CredentialStore).Assembly.FullName);
            Assert.NotNull(assembly);
            Assert.NotNull(assembly.GetType("CredentialManager.CredentialStore"));
        }
    }
}
