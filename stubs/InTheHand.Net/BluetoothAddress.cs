// Stand-in for InTheHand.Net (32feet.NET): a Bluetooth device address and an RFCOMM end point.
using System;

namespace InTheHand.Net
{
    public class BluetoothAddress
    {
        public BluetoothAddress(long address)
        {
            Value = address;
        }

        internal long Value { get; }

        /// <summary>Twelve hex digits without separators, e.g. "001122334455".</summary>
        public override string ToString()
        {
            return Value.ToString("X12");
        }
    }

    public class BluetoothEndPoint
    {
        public BluetoothEndPoint(BluetoothAddress address, Guid service)
        {
            Address = address;
        }

        public BluetoothAddress Address { get; }
    }
}
