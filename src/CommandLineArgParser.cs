/*
 * Splits one command-line argument of the form /Name=Value into name and value using two regular
 * expressions built once; a part that does not match comes back as an empty string.
 */
using System.Text.RegularExpressions;

namespace WebGateTool
{
    /// <summary>
    /// Name and Value pair produced by one parse; either may be empty.
    /// </summary>
    public class inputParamArgs
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public static class CommandLineArgParser
    {
        // Retrieve param name
        private const string EXTRACT_PARAM_NAME_REGEX = "(?<=/).*?[^=]*";

        // (?<==).* - retrieve value after =
        private const string EXTRACT_PARAM_VALUE_REGEX = "(?<==).*";

        #region Public members
        /// <summary>
        /// Example: "/ProxyPort=443" gives Name "ProxyPort" and Value "443", and "/Silent" gives
        /// Value "".
        /// </summary>
        public static inputParamArgs PerformExtractInputParam(string inputArg)
        {
            return new inputParamArgs
            {
                Name = PerformExtractParamName(inputArg),
                Value = PerformExtractParamValue(inputArg)
            };
        }
        #endregion

        #region Private members
        private static Regex GetRegex(string pattern)
        {
            return new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
        }

        /// <summary>
        /// The name is the text after the first slash up to the first equals sign or the end, so
        /// "/Silent" gives "Silent"; without a slash the name is empty.
        /// </summary>
        private static string PerformExtractParamName(string inputArg)
        {
            return m_extractParamNameRgx.Match(inputArg).Value;
        }

        /// <summary>
        /// The value is everything after the first equals sign, later ones included: "/A=b=c" gives
        /// "b=c".
        /// </summary>
        private static string PerformExtractParamValue(string inputArg)
        {
            return m_extractParamValueRgx.Match(inputArg).Value;
        }

        private static Regex m_extractParamNameRgx = GetRegex(EXTRACT_PARAM_NAME_REGEX);

        private static Regex m_extractParamValueRgx = GetRegex(EXTRACT_PARAM_VALUE_REGEX);
        #endregion
    }
}
