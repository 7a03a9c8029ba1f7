/*
 * Shared enumerations; DataFieldType selects how InputParam.Check validates a value, and three
 * others list what its enum-typed parameters accept.
 */
namespace WebGateTool
{
    public enum WebGateModes
    {
        Notspecify,
        Interactive,
        Noninteractive
    }

    public enum DataFieldType
    {
        Bool,
        String,
        Integer,
        UInt,
        UInt16,
        QcchSslTypes,
        AddBasicAuthHeaderModes,
        AuthenticationModes,
        /// <summary>
        /// No case in InputParam.Check handles this type, so such values are not checked there.
        /// </summary>
        Certificate
    }

    public enum QcchSslTypes
    {
        Tls,
        Tls11,
        Tls12,
        Ssl3,
        Default
    }

    public enum AddBasicAuthHeaderModes
    {
        DoNotAdd,
        Once,
        Always,
        SmartDetect
    }
    public enum ALMAuthenticationModes
    {
        ALMCredentials,
        Certificate,
        Windows,
        OAuth2
    }
}
