// Stand-in for the IDS peak .NET library (ids_peak_dotnet.dll, namespaces peak and peak.core),
// with only the members this program calls. No IDS peak runtime or camera is here: the device
// manager finds no device, so nothing is ever opened and no event is raised.
using System;
using System.Collections.Generic;
using System.Linq;
using peak.core;
using peak.core.nodes;

namespace peak
{
    public static class Library
    {
        public static void Initialize()
        {
        }

        public static void Close()
        {
        }

        public static string Version() => "stand-in";
    }

    public class DeviceManager
    {
        private static readonly DeviceManager TheInstance = new DeviceManager();

        public static DeviceManager Instance() => TheInstance;

        public event Action<object, DeviceDescriptor> DeviceFoundEvent;
        public event Action<object, string> DeviceLostEvent;
        public event Action<object, DeviceDescriptor> DeviceDisconnectedEvent;
        public event Action<object, DeviceDescriptor, ReconnectInformation> DeviceReconnectedEvent;
        public event Action<object> DeviceListChangedEvent;

        /// <summary>
        /// Does nothing, so DeviceFoundEvent and the other device events are never raised and
        /// Devices stays empty; in the IDS peak library Update scans for devices and reports each
        /// one found.
        /// </summary>
        public void Update()
        {
        }

        public IEnumerable<DeviceDescriptor> Devices() => new DeviceDescriptor[0];
    }
}

namespace peak.core
{
    public enum DeviceAccessType
    {
        Control,
    }

    public enum AcquisitionStartMode
    {
        Default,
    }

    public enum AcquisitionStopMode
    {
        Default,
    }

    public enum DataStreamFlushMode
    {
        DiscardAll,
    }

    public enum FileOpenMode
    {
        Read,
        Write,
    }

    public class ReconnectInformation
    {
        public bool IsSuccessful() => false;
        public bool IsRemoteDeviceAcquisitionRunning() => false;
        public bool IsRemoteDeviceConfigurationRestored() => false;
    }

    public class DeviceDescriptor
    {
        public string Key() => string.Empty;
        public string DisplayName() => string.Empty;
        public Device OpenDevice(DeviceAccessType accessType) => null;
    }

    public class Device : IDisposable
    {
        public void Dispose() { }
        public DataStreamDescriptorCollection DataStreams() => new DataStreamDescriptorCollection();
        public RemoteDevice RemoteDevice() => new RemoteDevice();
        public Interface ParentInterface() => new Interface();
    }

    public class RemoteDevice
    {
        public IEnumerable<NodeMap> NodeMaps() => new[] { new NodeMap() };
    }

    public class Interface
    {
        public PeakSystem ParentSystem() => new PeakSystem();
    }

    public class PeakSystem
    {
        public IEnumerable<NodeMap> NodeMaps() => new[] { new NodeMap() };
    }

    public class DataStreamDescriptorCollection : List<DataStreamDescriptor>
    {
        public bool IsEmpty => Count == 0;
    }

    public class DataStreamDescriptor
    {
        public DataStream OpenDataStream() => new DataStream();
    }

    public class Buffer
    {
    }

    public class DataStream : IDisposable
    {
        public void Dispose() { }
        public bool IsGrabbing() => false;
        /// <summary>
        /// Always throws, so acquisition never starts; the library's data stream starts acquiring
        /// images here.
        /// </summary>
        public void StartAcquisition(AcquisitionStartMode mode, ulong numberOfImages) => throw new InvalidOperationException("No IDS peak device.");
        public void StopAcquisition(AcquisitionStopMode mode) { }
        public void Flush(DataStreamFlushMode mode) { }
        public IEnumerable<Buffer> AnnouncedBuffers() => new Buffer[0];
        public void RevokeBuffer(Buffer buffer) { }
        public uint NumBuffersAnnouncedMinRequired() => 0;
        public Buffer AllocAndAnnounceBuffer(uint size) => new Buffer();
        public void QueueBuffer(Buffer buffer) { }
        /// <summary>
        /// Throws at once, ignoring the timeout; the library waits up to that timeout for a filled
        /// buffer.
        /// </summary>
        public Buffer WaitForFinishedBuffer(int timeoutMilliseconds) => throw new TimeoutException("No IDS peak device.");
    }

    /// <summary>
    /// Bytes read from or written to a register node.
    /// </summary>
    public class ByteCollection : List<byte>
    {
        public ByteCollection()
        {
        }

        public ByteCollection(IEnumerable<byte> bytes) : base(bytes)
        {
        }
    }

    /// <summary>
    /// The node map of a device; without a device it holds no node.
    /// </summary>
    public class NodeMap
    {
        public IEnumerable<Node> Nodes() => new Node[0];
        public bool HasNode(string name) => false;
        public Node FindNode(string name) => throw new KeyNotFoundException($"No node {name}.");
        public T FindNode<T>(string name) where T : Node => throw new KeyNotFoundException($"No node {name}.");
    }
}
