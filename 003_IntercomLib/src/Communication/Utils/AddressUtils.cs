/*
 * Turns a MAC address into a number by removing dashes and colons and parsing the rest as hex:
 * "0A:1B" gives 0x0A1B = 2587.
 */
using System;
using System.Globalization;

namespace IntercomLib.Communication.Utils
{
    public static class AddressUtils
    {
        public static long ConvertMacToLong(string macAddress)
        {
            return long.Parse(macAddress.Replace("-", string.Empty).Replace(":", string.Empty), NumberStyles.HexNumber);
        }
    }
}
