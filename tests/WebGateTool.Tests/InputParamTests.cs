/*
 * Exercises InputParam.GetInputParam, which turns one "/Name=value" switch into a typed parameter,
 * and GetHelpStrings. The tests cover name matching, Y/N and enum parsing, numeric ranges,
 * required values, error messages and the help text's format. The help check reads the private
 * parameter table by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebGateTool.Tests
{
    public class InputParamTests
    {
        /// <summary>
        /// Reads the private static m_params list by name, so renaming that field breaks this test
        /// and the RegistryData tests that use it.
        /// </summary>
        internal static List<InputParam> Table =>
            (List<InputParam>)typeof(InputParam).GetField("m_params", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Returns the message of whatever exception GetInputParam throws, and fails if none is
        /// thrown.
        /// </summary>
        private static string ErrorOf(string arg) => Assert.ThrowsAny<Exception>(() => InputParam.GetInputParam(arg)).Message;

        [Theory]
        [InlineData("/ProxyPort=443")]
        [InlineData("/proxyport=443")]
        [InlineData("/PrP=443")]
        [InlineData("/PRP=443")]
        public void LongAndShortNamesMatchInAnyCase(string arg)
        {
            var param = InputParam.GetInputParam(arg);

            Assert.Equal("ProxyPort", param.PropertyName);
            Assert.Equal("443", (string)param);
        }

        [Fact]
        public void BareOptionalSwitchGivesY()
        {
            // A switch with no "=" gets "Y" as its value, so it converts to true.
            var param = InputParam.GetInputParam("/Silent");

            Assert.Equal("Y", param.Value);
            Assert.True((bool)param);
        }

        [Fact]
        public void YesNoMatchInAnyCaseAndNothingElse()
        {
            Assert.True((bool)InputParam.GetInputParam("/UseProxy=y"));
            Assert.False((bool)InputParam.GetInputParam("/P=n"));
            Assert.Contains("must be \"Y\" or \"N\"", ErrorOf("/UseProxy=yes"));
            // UseProxy given with no value is rejected, unlike /Silent above.
            Assert.Contains("must be \"Y\" or \"N\"", ErrorOf("/UseProxy"));
        }

        [Fact]
        public void RequiredValueCannotBeEmpty()
        {
            Assert.Contains("\"ProxyUrl\" cannot be empty", ErrorOf("/ProxyUrl="));
            // An empty value is refused only for parameters that require a value; ProxyUserName
            // accepts it.
            Assert.Equal(string.Empty, (string)InputParam.GetInputParam("/ProxyUserName="));
        }

        [Fact]
        public void NumbersOutOfRangeAreRejectedAndOthersMadeCanonical()
        {
            Assert.Contains("\"ProxyPort\" is not valid", ErrorOf("/ProxyPort=70000"));
            Assert.Contains("\"ConnectionTimeout\" is not valid", ErrorOf("/ConnectionTimeout=-5"));
            Assert.Contains("\"ConnectionTimeout\" is not valid", ErrorOf("/ConnectionTimeout=4294967296"));
            // A valid number is stored in its plain form, so "+0443" becomes "443".
            Assert.Equal("443", (string)InputParam.GetInputParam("/ProxyPort=+0443"));
        }

        [Fact]
        public void EnumNamesMatchInAnyCaseAndUnknownOnesAreRejected()
        {
            Assert.Equal(QcchSslTypes.Ssl3, (QcchSslTypes)InputParam.GetInputParam("/SslType=ssl3"));
            Assert.Equal(ALMAuthenticationModes.Windows, (ALMAuthenticationModes)InputParam.GetInputParam("/AuthM=WINDOWS"));
            Assert.Contains("\"SslType\" is not valid", ErrorOf("/SslType=ssl4"));
            // A number is rejected like an unknown name; here 9 is expected not to name a member.
            Assert.Contains("\"SslType\" is not valid", ErrorOf("/SslType=9"));
            Assert.Contains("\"AddBasicAuthHeader\" is not valid", ErrorOf("/ABAH=Sometimes"));
        }

        [Fact]
        public void UnknownParameterIsRejected()
        {
            Assert.Equal("\"Proxy\" is unknown parameter.", ErrorOf("/Proxy=on"));
        }

        [Fact]
        public void ValueKeepsItsOwnEqualsSigns()
        {
            // Only the first "=" separates the name from the value.
            Assert.Equal("a=b=", (string)InputParam.GetInputParam("/ProxyPassword=a=b="));
        }

        [Fact]
        public void HelpHasOneEntryForEachParameterWithRequiredOnesInBrackets()
        {
            var help = InputParam.GetHelpStrings();

            Assert.Equal(Table.Count, help.Count);
            // Help entries are paired with the table by position, so they must follow the table's
            // order.
            foreach (var (param, entry) in Table.Zip(help, (p, h) => (p, h)))
            {
                // Parameters that require a value appear in square brackets, and optional ones in
                // angle brackets.
                string usage = param.RequiredValue ? $"[/{param.PropertyName}]" : $"</{param.PropertyName}>";
                Assert.StartsWith($"Usage: WebGateTool.exe {usage}\nOptions: /{param.Name} | /{param.PropertyName} - ", entry);
                Assert.Contains($"Example: WebGateTool.exe {param.Example}", entry);
            }
        }
    }
}
