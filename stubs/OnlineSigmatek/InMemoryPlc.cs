// Stand-in for the Sigmatek PLC that OnlineSigmatek's LasalDllWrapper talks to over TCP: an
// in-memory PLC, one per address, holding the variables, strings and files the program reads and
// writes. It answers only while it is Connected (switched on and cabled); otherwise every call
// through the wrapper reports it offline.
using System.Collections.Generic;

namespace OnlineSigmatek
{
    /// <summary>
    /// An in-memory Sigmatek PLC at one address. A variable name asked for the first time is
    /// created with the value 0 (or an empty string), so it holds whatever the program writes.
    /// </summary>
    public sealed class InMemoryPlc
    {
        private static readonly Dictionary<string, InMemoryPlc> plcs = new Dictionary<string, InMemoryPlc>();
        private static uint nextAddress = 0x1000;

        internal readonly object Sync = new object();
        internal readonly Dictionary<string, uint> Addresses = new Dictionary<string, uint>();
        internal readonly Dictionary<uint, string> Names = new Dictionary<uint, string>();
        internal readonly Dictionary<uint, uint> Values = new Dictionary<uint, uint>();
        internal readonly Dictionary<uint, string> Strings = new Dictionary<uint, string>();
        internal readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

        private InMemoryPlc(string ipAddress)
        {
            IpAddress = ipAddress;
        }

        public string IpAddress { get; }

        /// <summary>
        /// True while the PLC is switched on and reachable.
        /// </summary>
        public bool Connected { get; set; }

        /// <summary>
        /// The CPU state reported while connected.
        /// </summary>
        public LasalDllWrapper.CpState CpuState { get; set; } = LasalDllWrapper.CpState.Run;

        /// <summary>
        /// Names of variables that are refused (as a PLC application without them would).
        /// </summary>
        public HashSet<string> UnknownVariables { get; } = new HashSet<string>();

        /// <summary>
        /// The PLC at the address ("TCP:" prefix allowed); made on first use, switched off.
        /// </summary>
        public static InMemoryPlc At(string address)
        {
            string ip = address.StartsWith("TCP:") ? address.Substring(4) : address;
            lock (plcs)
            {
                if (!plcs.TryGetValue(ip, out var plc))
                {
                    plc = new InMemoryPlc(ip);
                    plcs[ip] = plc;
                }
                return plc;
            }
        }

        /// <summary>
        /// Value of a variable, as the PLC program sees it. Setting it notifies running refresh
        /// lists that monitor it.
        /// </summary>
        public uint this[string name]
        {
            get { lock (Sync) { return Values[AddressOf(name)]; } }
            set { Write(AddressOf(name), value); }
        }

        public string GetString(string name)
        {
            lock (Sync) { return Strings.TryGetValue(AddressOf(name), out var s) ? s : string.Empty; }
        }

        public void SetString(string name, string value)
        {
            lock (Sync) { Strings[AddressOf(name)] = value; }
        }

        internal uint AddressOf(string name)
        {
            lock (Sync)
            {
                if (UnknownVariables.Contains(name))
                {
                    return 0;
                }
                if (!Addresses.TryGetValue(name, out uint address))
                {
                    lock (plcs)
                    {
                        address = nextAddress++;
                    }
                    Addresses[name] = address;
                    Names[address] = name;
                    Values[address] = 0;
                }
                return address;
            }
        }

        internal void Write(uint address, uint value)
        {
            lock (Sync)
            {
                Values[address] = value;
            }
            LasalDllWrapper.NotifyRefreshLists(this, address, value);
        }
    }
}
