/*
 * Exception carrying only a message, thrown for example when no adb server can be obtained.
 */
using System;

namespace IntercomLib.Communication
{
    public class ConnectionException : Exception
    {
        public ConnectionException(string message) : base(message){}
    }
}
