// Stand-in for the PC's Bluetooth radio behind InTheHand.Net (32feet.NET). The phones in range
// come from the setting BELBEVO_BLUETOOTH_DEVICES, e.g.
//   001122334455=Phone@127.0.0.1:9101;AABBCCDDEEFF=Other@127.0.0.1:9103
// Each phone is reached at its loopback TCP end point, where a phone stand-in listens. The
// pairing state lives in this process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace InTheHand.Net.Bluetooth
{
    internal class PhoneInRange
    {
        public string Name;
        public IPEndPoint EndPoint;
        public bool Paired;
        public int OpenConnections;
        public DateTime LastUsed;
    }

    internal static class BluetoothStandIn
    {
        public const string DevicesVariable = "BELBEVO_BLUETOOTH_DEVICES";
        public static readonly object Lock = new object();
        private static readonly Dictionary<long, PhoneInRange> Phones = new Dictionary<long, PhoneInRange>();

        /// <summary>
        /// The phones named by the setting now; a phone keeps its pairing state while it stays named.
        /// Call under Lock.
        /// </summary>
        public static Dictionary<long, PhoneInRange> PhonesInRange()
        {
            var named = new HashSet<long>();
            foreach (var entry in (Environment.GetEnvironmentVariable(DevicesVariable) ?? string.Empty)
                         .Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // address=name@host:port
                int eq = entry.IndexOf('=');
                int at = entry.LastIndexOf('@');
                if (eq <= 0 || at < eq)
                {
                    continue;
                }
                long address = long.Parse(entry.Substring(0, eq).Trim().Replace(":", string.Empty).Replace("-", string.Empty),
                    NumberStyles.HexNumber);
                if (!Phones.TryGetValue(address, out var phone))
                {
                    Phones[address] = phone = new PhoneInRange();
                }
                phone.Name = entry.Substring(eq + 1, at - eq - 1);
                phone.EndPoint = IPEndPoint.Parse(entry.Substring(at + 1).Trim());
                named.Add(address);
            }
            foreach (var address in new List<long>(Phones.Keys))
            {
                if (!named.Contains(address))
                {
                    Phones.Remove(address);
                }
            }
            return Phones;
        }
    }

    public class BluetoothRadio
    {
        private BluetoothRadio()
        {
        }

        public static bool IsSupported => true;

        public static BluetoothRadio PrimaryRadio { get; } = new BluetoothRadio();

        public string Name => Environment.MachineName;
    }

    public static class BluetoothSecurity
    {
        /// <summary>Pairs a phone in range; false for an address not in range.</summary>
        public static bool PairRequest(BluetoothAddress device, string pin)
        {
            return SetPaired(device, true);
        }

        /// <summary>Unpairs a phone; false for an address not in range.</summary>
        public static bool RemoveDevice(BluetoothAddress device)
        {
            return SetPaired(device, false);
        }

        private static bool SetPaired(BluetoothAddress device, bool paired)
        {
            lock (BluetoothStandIn.Lock)
            {
                if (!BluetoothStandIn.PhonesInRange().TryGetValue(device.Value, out var phone))
                {
                    return false;
                }
                phone.Paired = paired;
                return true;
            }
        }
    }
}
