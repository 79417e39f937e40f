/*
 * Shared static values: the protocol version, the signature format strings, and status codes with
 * their texts.
 */
namespace IntercomLib
{
    public static class IntercomlibConstants
    {

        public static int ProtocolVersion = 1;


        /// <summary>
        /// Declared before the format strings because static initializers run in textual order and
        /// copy the separator into them once.
        /// </summary>
        public static char IntercomlibSignatureSeparator = ';';

        /// <summary>
        /// Formatting with argument 1 gives "ICLDATA-1;".
        /// </summary>
        public static string IntercomlibCommunicationSignatureHeader = "ICLDATA-{0}" + IntercomlibSignatureSeparator;


        public static string IntercomlibVersionSignature = "V:{0}" + IntercomlibSignatureSeparator;


        public static int StatusCodeReady = 200;

        public static string StatusCodeReadyText = "OK";


        public static int StatusCodeUnknownSignature = 500;
        public static string StatusCodeUnknownSignatureText = "NOT ACCEPTED";


        public static int StatusCodeBadProtocolVersion = 501;
        public static string StatusCodeBadProtocolVersionText = "UNSUPPORTED PROTOCOL VERSION";


        public static int StatusCodeSyntaxError = 505;
        public static string StatusCodeSyntaxErrorText = "SYNTAX ERROR";


        /// <summary>
        /// Text only, with no paired numeric code.
        /// </summary>
        public static string StatusCodeClosingConnection = "CLOSING CONNECTION.";
    }
}
