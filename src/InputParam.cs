/*
 * Validates command-line switches against a fixed static table of known parameters. GetInputParam
 * splits an argument with CommandLineArgParser and finds the table entry whose long or short name
 * matches. It copies that entry with the parsed value and runs Check, which validates the value by
 * Type, normalizes numbers and fills defaults for empty optional values. Enum-typed parameters
 * keep their parsed result in m_object, which the matching explicit conversion operators unbox, so
 * those conversions rely on Check having run on the same instance. Help text for errors and
 * listings is built from the same table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace WebGateTool
{
    public class InputParam
    {
        /// <summary>
        /// Defaults for table entries: an entry that sets no Type is a String, and one that sets no
        /// RequiredValue is optional, as with ALMAuthenticationPassword.
        /// </summary>
        private InputParam()
        {
            Type = DataFieldType.String;
            Value = string.Empty;
            RequiredValue = false;
            m_object = null;
        }

        /// <summary>
        /// Copies every descriptive field but not m_object, which stays null until Check runs on
        /// the copy.
        /// </summary>
        private InputParam(InputParam param)
        {
            Name = param.Name;
            Value = param.Value;
            PropertyName = param.PropertyName;
            Type = param.Type;
            RequiredValue = param.RequiredValue;
            Description = param.Description;
            Example = param.Example;
        }

        #region Calculated properties
        /// <summary>
        /// Required parameters are wrapped in square brackets and optional ones in angle brackets:
        /// ProxyPort gives "WebGateTool.exe [/ProxyPort]" and Silent gives "WebGateTool.exe
        /// &lt;/Silent&gt;".
        /// </summary>
        public string Usage => $"WebGateTool.exe {(RequiredValue ? "[" : "<")}/{PropertyName}{(RequiredValue ? "]" : ">")}";
        #endregion

        #region Properties

        public string Name { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Long switch name; GetInputParam also accepts Name as a short alias, and both are
        /// compared without regard to case.
        /// </summary>
        public string PropertyName { get; set; }
        public DataFieldType Type { get; set; }
        /// <summary>
        /// When false, Check replaces an empty value with a type default. When true, an empty value
        /// must pass the type's own validation, which rejects it for Bool, String and the numeric
        /// types.
        /// </summary>
        public bool RequiredValue { get; set; }
        public string Description { get; set; }
        public string Example { get; set; }

        #endregion

        #region Public members

        /// <summary>
        /// Trace for "/PrP=8080": the parser yields name "PrP" and value "8080", and the name
        /// matches ProxyPort's short name. The copy gets Value "8080", and Check accepts it as a
        /// UInt16. A name matching no entry throws, and an argument without a slash yields an empty
        /// name, which matches no entry.
        /// </summary>
        public static InputParam GetInputParam(string arg)
        {
            var inputParam = CommandLineArgParser.PerformExtractInputParam(arg);
            // Entries are tried in table order, and the first whose long or short name equals the
            // parsed name, ignoring case, wins.
            var findParam = m_params.FirstOrDefault(p => p.PropertyName.Equals(inputParam.Name, StringComparison.InvariantCultureIgnoreCase) ||
                                                         p.Name.Equals(inputParam.Name, StringComparison.InvariantCultureIgnoreCase));
            if (findParam == null)
            {
                throw new Exception($"\"{inputParam.Name}\" is unknown parameter.");
            }

            // Working on a copy keeps the parsed Value and m_object out of the shared static
            // entry, so repeated calls do not see each other's values.
            var param = new InputParam(findParam)
            {
                Value = inputParam.Value
            };
            param.Check();
            return param;
        }

        /// <summary>
        /// Validates Value by Type, throwing an Exception whose message ends with this parameter's
        /// help text. Numeric types rewrite Value in canonical form, and enum types store their
        /// parsed result in m_object. A type with no case here, such as Certificate, passes
        /// unchanged.
        /// </summary>
        public void Check()
        {
            switch (Type)
            {
                case DataFieldType.Bool:

                    // An optional Bool given bare, as in "/Silent", is switched on and validation
                    // is skipped.
                    if (TrySetValueIfEmpty(ConfigurationHelper.ON))
                    {
                        return;
                    }

                    // Otherwise only ConfigurationHelper.ON or OFF is accepted, compared without
                    // regard to case; Value keeps the casing the user typed.
                    if (string.IsNullOrEmpty(Value) ||
                        (!ConfigurationHelper.ON.Equals(Value, StringComparison.InvariantCultureIgnoreCase) &&
                         !ConfigurationHelper.OFF.Equals(Value, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        throw new Exception($"The value of parameter \"{PropertyName}\" must be \"{ConfigurationHelper.ON}\" or \"{ConfigurationHelper.OFF}\".\n{GetHelpString(this)}");
                    }

                    break;

                case DataFieldType.String:

                    // An empty optional String stays empty and is accepted; an empty required one
                    // falls through to the exception below.
                    if (TrySetValueIfEmpty(string.Empty))
                    {
                        return;
                    }

                    if (string.IsNullOrEmpty(Value))
                    {
                        throw new Exception($"The value of parameter \"{PropertyName}\" cannot be empty.\n{GetHelpString(this)}");
                    }

                    break;

                case DataFieldType.Integer:
                    
                    // Empty optional numbers of every width default to "0".
                    if (TrySetValueIfEmpty("0"))
                    {
                        return;
                    }

                    if (!int.TryParse(Value, out int iResult))
                    {
                        throw new Exception($"The value of parameter \"{PropertyName}\" is not valid.\n{GetHelpString(this)}");
                    }

                    // Rewrites the value in canonical form; int.TryParse with default styles
                    // accepts surrounding spaces and a leading sign, so " +007" becomes "7".
                    Value = Convert.ToString(iResult);
                    break;

                case DataFieldType.UInt:
                   
                    if (TrySetValueIfEmpty("0"))
                    {
                        return;
                    }

                    // Negative values and values above 4294967295 fail here.
                    if (!uint.TryParse(Value, out uint uiResult))
                    {
                        throw new Exception($"The value of parameter \"{PropertyName}\" is not valid.\n{GetHelpString(this)}");
                    }

                    Value = Convert.ToString(uiResult);
                    break;
                
                case DataFieldType.UInt16:
                   
                    if (TrySetValueIfEmpty("0"))
                    {
                        return;
                    }

                    // The range is 0 to 65535, so "/ProxyPort=70000" is rejected.
                    if (!UInt16.TryParse(Value, out ushort ui16Result))
                    {
                        throw new Exception($"The value of parameter \"{PropertyName}\" is not valid.\n{GetHelpString(this)}");
                    }

                    Value = Convert.ToString(ui16Result);
                    break;

                case DataFieldType.QcchSslTypes:

                    // Enum types get no default for an empty value and leave parsing to
                    // EnumUtils.TryParseEnum; the result goes to m_object for the conversion
                    // operator of the same enum.
                    if (!EnumUtils.TryParseEnum(Value, out QcchSslTypes sslTypeResult))
                    {
                        throw new Exception($"The value of parameter \"{PropertyName}\" is not valid.\n{GetHelpString(this)}");
                    }

                    m_object = sslTypeResult;
                    break;

                case DataFieldType.AddBasicAuthHeaderModes:

                    if (!EnumUtils.TryParseEnum(Value, out AddBasicAuthHeaderModes addBasicAuthHeaderResult))
                    {
                        throw new Exception($"The value of parameter \"{PropertyName}\" is not valid.\n{GetHelpString(this)}");
                    }

                    m_object = addBasicAuthHeaderResult;
                    break;

                case DataFieldType.AuthenticationModes:

                    if (!EnumUtils.TryParseEnum(Value, out ALMAuthenticationModes modeResult))
                    {
                        throw new Exception($"The value of parameter \"{PropertyName}\" is not valid.\n{GetHelpString(this)}");
                    }

                    m_object = modeResult;
                    break;
            }
        }
        /// <summary>
        /// Applies a type default only to an optional parameter whose Value is null or empty, and
        /// returns true so Check skips the rest of validation.
        /// </summary>
        private bool TrySetValueIfEmpty(string newValue)
        {
            if (!RequiredValue && string.IsNullOrEmpty(Value))
            {
                Value = newValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// One help block per table entry, in table order.
        /// </summary>
        public static List<string> GetHelpStrings()
        {
            return m_params.Select(h => GetHelpString(h)).ToList();
        }

        /// <summary>
        /// For Silent this yields "Usage: WebGateTool.exe &lt;/Silent&gt;", then "Options: /S |
        /// /Silent - UI will not be shown", then "Example: WebGateTool.exe /Silent" and a separator
        /// line; entries without a Description leave the text after the dash empty.
        /// </summary>
        public static string GetHelpString(InputParam param)
        {
            return $"Usage: {param.Usage}\nOptions: /{param.Name} | /{param.PropertyName} - {param.Description}\nExample: WebGateTool.exe {param.Example}\n==============";
        }

        /// <summary>
        /// True only for ConfigurationHelper.ON, ignoring case; OFF and any other text give false.
        /// </summary>
        public static explicit operator bool(InputParam param) => ConfigurationHelper.ON.Equals(param.Value, StringComparison.InvariantCultureIgnoreCase);

        public static explicit operator string(InputParam param) => param.Value;

        /// <summary>
        /// Convert.ToInt32 parses Value as it stands; a UInt value above 2147483647 makes it throw
        /// OverflowException, and a null Value gives 0.
        /// </summary>
        public static explicit operator int(InputParam param) => Convert.ToInt32(param.Value);

        /// <summary>
        /// The three enum operators unbox m_object, so they work only after Check has parsed this
        /// instance's value into the matching enum type.
        /// </summary>
        public static explicit operator QcchSslTypes(InputParam param) => (QcchSslTypes)param.m_object;

        public static explicit operator AddBasicAuthHeaderModes(InputParam param) => (AddBasicAuthHeaderModes)param.m_object;

        public static explicit operator ALMAuthenticationModes(InputParam param) => (ALMAuthenticationModes)param.m_object;

        /// <summary>
        /// Looks the certificate up through CertLib, using Value as a serial number, and returns
        /// the first match, throwing if none is found. Check does no validation for the Certificate
        /// type, so this is where a bad serial number surfaces.
        /// </summary>
        public static explicit operator X509Certificate2(InputParam param)
        {
            var foundCertificates = CertLib.FindCertificatesBySerialNumber(param.Value, false);
            if (foundCertificates.Count > 0)
            {
                return foundCertificates[0];
            }

            throw new Exception($"Certificate with serial number [{param.Value}] was not found.");
        }
        #endregion

        #region Private members

        /// <summary>
        /// Parsed enum value for enum-typed parameters, null for other types.
        /// </summary>
        private object m_object;
        /// <summary>
        /// The fixed table of known parameters, used both for lookup and for help text. Its order
        /// decides which entry wins a name match and the order of help blocks. Each entry's
        /// PropertyName is the long switch and Name its short alias, and the comment rows only
        /// group related entries.
        /// </summary>
        private static List<InputParam> m_params = new List<InputParam>
        {
            new InputParam
            {
                // Silent is the one Bool left optional, so "/Silent" alone turns it on; every
                // other Bool entry requires an explicit value.
                PropertyName = "Silent",
                Name = "S",
                Type = DataFieldType.Bool,
                Example = "/Silent",
                Description = @"UI will not be shown"
            },

            //==========================================================

            new InputParam
            {
                PropertyName = "UseProxy",
                Name = "P",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/UseProxy=N"
            },

            new InputParam
            {
                PropertyName = "UseIEProxy",
                Name = "IE",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/UseIEProxy=Y"
            },

            new InputParam
            {
                PropertyName = "BypassProxy",
                Name = "BP",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/BypassProxy=Y"
            },
            
            new InputParam
            {
                PropertyName = "ProxyPort",
                Name = "PrP",
                Type = DataFieldType.UInt16,
                RequiredValue = true,
                Example = "/ProxyPort=443"
            },
            
            new InputParam
            {
                PropertyName = "ProxyUrl",
                Name = "PrU",
                Type = DataFieldType.String,
                RequiredValue = true,
                Example = "/ProxyUrl=\"proxy-server.com\""
            },
            
            new InputParam
            {
                PropertyName = "ProxyUserDomain",
                Name = "PrUD",
                Type = DataFieldType.String,
                Example = "/ProxyUserDomain=\"domain\""
            },
            
            new InputParam
            {
                PropertyName = "ProxyUserName",
                Name = "PrUN",
                Type = DataFieldType.String,
                Example = "/ProxyUserName=\"name\""
            },
            
            new InputParam
            {
                PropertyName = "ProxyPassword",
                Name = "PrUP",
                Type = DataFieldType.String,
                Example = "/ProxyPassword=\"pass\""
            },
            
            new InputParam
            {
                PropertyName = "ProxyAlwaysAskCreds",
                Name = "PrAC",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/ProxyAlwaysAskCreds=Y"
            },

            //==========================================================

            new InputParam
            {
                PropertyName = "ShouldFilterCertificates",
                Name = "CeF",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/ShouldFilterCertificates=Y"
            },
            
            new InputParam
            {
                PropertyName = "CertSNForNotspecifyMode",
                Name = "CeNS",
                Type = DataFieldType.String,
                Example = "/CertSNForNotspecifyMode=\"12 234 234 adfkj12\""
            },
            
            new InputParam
            {
                PropertyName = "CertSNForInteractiveMode",
                Name = "CeI",
                Type = DataFieldType.String,
                Example = "/CertSNForInteractiveMode=\"12 234 234 adfkj12\""
            },
            
            new InputParam
            {
                PropertyName = "CertSNForNoninteractiveMode",
                Name = "CeNI",
                Type = DataFieldType.String,
                Example = "/CertSNForNoninteractiveMode=\"12 234 234 adfkj12\""
            },

            //==========================================================

            new InputParam
            {
                PropertyName = "IISUserDomain",
                Name = "SUD",
                Type = DataFieldType.String,
                Example = "/IISUserDomain=\"domain\""
            },
            
            new InputParam
            {
                PropertyName = "IISUserName",
                Name = "SUN",
                Type = DataFieldType.String,
                Example = "/IISUserName=\"name\""
            },
            
            new InputParam
            {
                PropertyName = "IISPassword",
                Name = "SUP",
                Type = DataFieldType.String,
                Example = "/IISPassword=\"pass\""
            },
            new InputParam
            {
                PropertyName = "IISAlwaysAskCreds",
                Name = "SAC",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/IISAlwaysAskCreds=Y"
            },

            //==========================================================

            new InputParam
            {
                PropertyName = "ConnectionTimeout",
                Name = "CTO",
                Type = DataFieldType.UInt,
                RequiredValue = true,
                Example = "/ConnectionTimeout=120"
            },

            new InputParam
            {
                PropertyName = "AcceptCompressedResponse",
                Name = "ACR",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/AcceptCompressedResponse=Y"
            },

            new InputParam
            {
                PropertyName = "UserAgent",
                Name = "UA",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/UserAgent=Y"
            },

            new InputParam
            {
                PropertyName = "SslType",
                Name = "SslT",
                Type = DataFieldType.QcchSslTypes,
                Example = "/SslType=ssl3"
            },

            //==========================================================

            new InputParam
            {
                PropertyName = "AddBasicAuthHeader",
                Name = "ABAH",
                Type = DataFieldType.AddBasicAuthHeaderModes,
                Example = "/AddBasicAuthHeader=Y"
            },

            new InputParam
            {
                PropertyName = "ForceAddBasicAuthHeader",
                Name = "FABAH",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/ForceAddBasicAuthHeader=N"
            },

            //==========================================================

            new InputParam
            {
                PropertyName = "MakeLog",
                Name = "ML",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/MakeLog=Y"
            },
            
            new InputParam
            {
                PropertyName = "LogPath",
                Name = "LP",
                Type = DataFieldType.String,
                RequiredValue = true,
                Example = "/LogPath=\"C:\\Logs\""
            },

            //==========================================================

            new InputParam
            {
                PropertyName = "AlmAuthenticationMode",
                Name = "AuthM",
                Type = DataFieldType.AuthenticationModes,
                RequiredValue = true,
                Example = "/AuthM=ALMCredentials\nValue List: ALMCredentials, Certificate, Windows"
            },

            new InputParam
            {
                PropertyName = "ALMAuthenticationUsername",
                Name = "AuthUser",
                RequiredValue = true,
                Type = DataFieldType.String,
                Example = "/AuthUser=JhoneDoe"
            },

            new InputParam
            {
                PropertyName = "ALMAuthenticationPassword",
                Name = "AuthPass",
                RequiredValue = false,
                Example = "/AuthPass=Jhonny123"
            },

            new InputParam
            {
                PropertyName = "ALMAuthenticationCertificate",
                Name = "AuthCert",
                Type = DataFieldType.Certificate,
                Example = "/AuthCert=\"12 234 234 adfkj12\"\nNote: the value of it is Certificate Serial Number\nand Certificate has to be available in Personal Certificate Store"
            }
        };
        #endregion
    }
}
