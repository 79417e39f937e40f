/*
 * Exception derived from IclObjectException that stores an integer status code next to the
 * HelloCommand handed to the base, with or without a message.
 */
namespace IntercomLib.Objects.Commands.Icl
{
    public class HelloCommandException : IclObjectException
    {
        public int StatusCode { get; }

        public HelloCommandException(HelloCommand helloCommand, int statusCode)
            : base(helloCommand)
        {
            StatusCode = statusCode;
        }

        public HelloCommandException(HelloCommand helloCommand, int statusCode, string message)
            : base(helloCommand, message)
        {
            StatusCode = statusCode;
        }
    }
}
