/*
 * Exception that carries a ConnectStatus with the usual message and inner exception, so catchers
 * can branch on the status. The shorter constructors chain to the full one and pass null for what
 * they omit.
 */
using System;

namespace IntercomLib.Communication
{
    public class ConnectDeviceException : Exception
    {
        public ConnectStatus ConnectStatus { get; }

        public ConnectDeviceException(ConnectStatus connectStatus) : this(connectStatus, null, null)
        {
        }

        public ConnectDeviceException(ConnectStatus connectStatus, string message) : this(connectStatus, message, null)
        {
        }

        public ConnectDeviceException(ConnectStatus connectStatus, string message, Exception innerException) : base(message, innerException)
        {
            ConnectStatus = connectStatus;
        }
    }
}
