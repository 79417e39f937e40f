/*
 * Signals that a BoundedStream's read or write byte total passed its limit.
 */
using System;
namespace IntercomLib.Communication.IO
{
    public class BoundedStreamOverflowException : Exception
    {
        public BoundedStreamOverflowException(string message) : base(message)
        {
        }
    }
}
