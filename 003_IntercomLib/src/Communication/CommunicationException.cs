/*
 * Exception for communication failures, with a message and optionally the exception that caused
 * it.
 */
using System;

namespace IntercomLib.Communication
{
    public class CommunicationException : Exception
    {
        public CommunicationException(string message) : base(message){}

        public CommunicationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
