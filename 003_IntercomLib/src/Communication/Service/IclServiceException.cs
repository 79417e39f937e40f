/*
 * Exception carrying only a message, for failures in the communication service layer.
 */
using System;

namespace IntercomLib.Communication.Service
{
    public class IclServiceException : Exception
    {
        public IclServiceException(string message) : base(message)
        {
        }
    }
}
