// Stand-in for OnlineSigmatek.LasalDllWrapper, the static wrapper of the native LASAL online DLL:
// connection handles (ocb), going online over "TCP:<ip>", reading and writing server variables,
// strings and files, and refresh lists that call back on changed variables. It works on the
// in-memory PLCs of InMemoryPlc; a PLC that is not Connected makes every call fail.
using System.Collections.Generic;

namespace OnlineSigmatek
{
    public static class LasalDllWrapper
    {
        /// <summary>
        /// State of the PLC's CPU.
        /// </summary>
        public enum CpState
        {
            Unknown = 0,
            Run = 1,
            Stop = 2,
            Reset = 3,
            Error = 4,
        }

        /// <summary>
        /// How a refresh list entry reports.
        /// </summary>
        public enum CpReflist : uint
        {
            OnChange = 0x10000,
        }

        /// <summary>
        /// Where a variable lives on the PLC, as a refresh list needs it.
        /// </summary>
        public struct SRLVarInfo
        {
            public uint Address;
            public string Name;
        }

        /// <summary>
        /// Attributes of a file on the PLC.
        /// </summary>
        public struct DDeAttribute
        {
            public uint Attributes;
        }

        /// <summary>
        /// Called by a refresh list: its callback data, the variable's address, the data the
        /// variable was added with, and the new value.
        /// </summary>
        public delegate void CB_RLADD_FUNCTYPE(uint pCallbackData, uint dwAddr, uint variableReference, int nData);

        private class RefreshList
        {
            public InMemoryPlc Plc;
            public CB_RLADD_FUNCTYPE Callback;
            public uint CallbackData;
            public bool Started;
            public readonly List<KeyValuePair<uint, uint>> Entries = new List<KeyValuePair<uint, uint>>();
        }

        private static readonly object sync = new object();
        private static readonly Dictionary<int, InMemoryPlc> ocbs = new Dictionary<int, InMemoryPlc>();
        private static readonly Dictionary<int, RefreshList> refreshLists = new Dictionary<int, RefreshList>();
        private static int nextOcb = 1;
        private static int nextRefreshList = 1;

        public static int OcbOpen()
        {
            lock (sync)
            {
                int ocb = nextOcb++;
                ocbs[ocb] = null;
                return ocb;
            }
        }

        public static bool OcbClose(int ocb)
        {
            lock (sync)
            {
                return ocbs.Remove(ocb);
            }
        }

        public static bool OnlineH(int ocb, string comm, uint p1, uint p2, uint p3, uint p4)
        {
            var plc = InMemoryPlc.At(comm);
            lock (sync)
            {
                if (!ocbs.ContainsKey(ocb) || !plc.Connected)
                {
                    return false;
                }
                ocbs[ocb] = plc;
                return true;
            }
        }

        public static bool OfflineH(int ocb)
        {
            lock (sync)
            {
                if (!ocbs.ContainsKey(ocb))
                {
                    return false;
                }
                ocbs[ocb] = null;
                return true;
            }
        }

        public static bool IsOnlineH(int ocb)
        {
            return Plc(ocb) != null;
        }

        public static bool GetCpuStatusH(int ocb, ref CpState state)
        {
            var plc = Plc(ocb);
            if (plc == null)
            {
                return false;
            }
            state = plc.CpuState;
            return true;
        }

        /// <summary>
        /// Address of a variable; 0 when the PLC is offline or has no such variable.
        /// </summary>
        public static uint GetLasalIdH(int ocb, string name)
        {
            var plc = Plc(ocb);
            return plc == null ? 0 : plc.AddressOf(name);
        }

        public static bool CallReadMethodOfServerH(int ocb, out uint data, uint address)
        {
            data = 0;
            var plc = Plc(ocb);
            if (plc == null)
            {
                return false;
            }
            lock (plc.Sync)
            {
                return plc.Values.TryGetValue(address, out data);
            }
        }

        public static bool CallWriteMethodOfServerH(int ocb, uint data, uint address, ref bool accessDenied)
        {
            accessDenied = false;
            var plc = Plc(ocb);
            if (plc == null)
            {
                return false;
            }
            lock (plc.Sync)
            {
                if (!plc.Values.ContainsKey(address))
                {
                    return false;
                }
            }
            plc.Write(address, data);
            return true;
        }

        public static bool ReadStringH(int ocb, out string text, uint address)
        {
            text = null;
            var plc = Plc(ocb);
            if (plc == null)
            {
                return false;
            }
            lock (plc.Sync)
            {
                if (!plc.Names.ContainsKey(address))
                {
                    return false;
                }
                text = plc.Strings.TryGetValue(address, out var s) ? s : string.Empty;
                return true;
            }
        }

        public static bool FileSaveH(int ocb, string path, byte[] bytes, uint length, object progressCallback, uint callbackData)
        {
            var plc = Plc(ocb);
            if (plc == null)
            {
                return false;
            }
            var copy = new byte[length];
            System.Array.Copy(bytes, copy, length);
            lock (plc.Sync)
            {
                plc.Files[path.ToLowerInvariant()] = copy;
            }
            return true;
        }

        public static bool FileInfoH(int ocb, string path, ref uint size, ref uint creationTime, ref uint changeTime, ref DDeAttribute attribute)
        {
            var plc = Plc(ocb);
            if (plc == null)
            {
                return false;
            }
            lock (plc.Sync)
            {
                if (!plc.Files.TryGetValue(path.ToLowerInvariant(), out var bytes))
                {
                    return false;
                }
                size = (uint)bytes.Length;
                return true;
            }
        }

        public static bool FileLoadH(int ocb, byte[] buffer, string path, uint length, object progressCallback, uint callbackData)
        {
            var plc = Plc(ocb);
            if (plc == null)
            {
                return false;
            }
            lock (plc.Sync)
            {
                if (!plc.Files.TryGetValue(path.ToLowerInvariant(), out var bytes))
                {
                    return false;
                }
                System.Array.Copy(bytes, buffer, System.Math.Min(length, (uint)bytes.Length));
                return true;
            }
        }

        /// <summary>
        /// Makes a refresh list on the PLC at comm ("TCP:ip"); 0 when the PLC cannot be reached.
        /// </summary>
        public static int LslRefreshListCreateExt(string comm, uint p1, uint p2, uint p3, object p4,
            CB_RLADD_FUNCTYPE callback, uint callbackData, uint addressTableBuffer)
        {
            var plc = InMemoryPlc.At(comm);
            if (!plc.Connected)
            {
                return 0;
            }
            lock (sync)
            {
                int id = nextRefreshList++;
                refreshLists[id] = new RefreshList { Plc = plc, Callback = callback, CallbackData = callbackData };
                return id;
            }
        }

        public static bool LslRefreshListGetVarInfo(int refreshList, string name, ref SRLVarInfo info)
        {
            var list = List(refreshList);
            if (list == null || !list.Plc.Connected)
            {
                return false;
            }
            uint address = list.Plc.AddressOf(name);
            if (address == 0)
            {
                return false;
            }
            info.Address = address;
            info.Name = name;
            return true;
        }

        public static bool LslRefreshListAdd(int refreshList, ref SRLVarInfo info, uint data, uint period, CpReflist mode)
        {
            var list = List(refreshList);
            if (list == null || info.Address == 0)
            {
                return false;
            }
            lock (sync)
            {
                list.Entries.Add(new KeyValuePair<uint, uint>(info.Address, data));
            }
            return true;
        }

        /// <summary>
        /// Starts the list: every entry reports its current value once, then on each change.
        /// </summary>
        public static bool LslRefreshListStart(int refreshList, CpReflist mode)
        {
            var list = List(refreshList);
            if (list == null || !list.Plc.Connected)
            {
                return false;
            }
            KeyValuePair<uint, uint>[] entries;
            lock (sync)
            {
                list.Started = true;
                entries = list.Entries.ToArray();
            }
            foreach (var entry in entries)
            {
                uint value;
                lock (list.Plc.Sync)
                {
                    value = list.Plc.Values[entry.Key];
                }
                list.Callback?.Invoke(list.CallbackData, entry.Key, entry.Value, (int)value);
            }
            return true;
        }

        public static bool LslRefreshListIsOnline(int refreshList)
        {
            var list = List(refreshList);
            return list != null && list.Started && list.Plc.Connected;
        }

        public static bool LslRefreshListDestroy(int refreshList)
        {
            lock (sync)
            {
                return refreshLists.Remove(refreshList);
            }
        }

        internal static void NotifyRefreshLists(InMemoryPlc plc, uint address, uint value)
        {
            var calls = new List<KeyValuePair<RefreshList, uint>>();
            lock (sync)
            {
                foreach (var list in refreshLists.Values)
                {
                    if (list.Plc != plc || !list.Started)
                    {
                        continue;
                    }
                    foreach (var entry in list.Entries)
                    {
                        if (entry.Key == address)
                        {
                            calls.Add(new KeyValuePair<RefreshList, uint>(list, entry.Value));
                        }
                    }
                }
            }
            foreach (var call in calls)
            {
                call.Key.Callback?.Invoke(call.Key.CallbackData, address, call.Value, (int)value);
            }
        }

        private static InMemoryPlc Plc(int ocb)
        {
            lock (sync)
            {
                return ocbs.TryGetValue(ocb, out var plc) && plc != null && plc.Connected ? plc : null;
            }
        }

        private static RefreshList List(int refreshList)
        {
            lock (sync)
            {
                return refreshLists.TryGetValue(refreshList, out var list) ? list : null;
            }
        }
    }
}
