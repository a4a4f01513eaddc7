using System;
using System.Collections.Generic;
using System.Linq;
using PRIDALIN.FabLink.API.GEM300.CarrierManagement;
using PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking;
using PRIDALIN.FabLink.API.GEM300.JobManagement;
using PRIDALIN.FabLink.API.GEM300.ObjectManagement;
using PRIDALIN.FabLink.API.GEM300.SubstrateManagement;
using PRIDALIN.FabLink.API.Internal;
using PRIDALIN.FabLink.VFLCommunication;

namespace PRIDALIN.FabLink.API.GEM300.Common
{
    /// <summary>
    /// Extension method to get the SEMI standards interfaces.
    /// </summary>
    public static class HostCommunicationClientExtensions
    {
        /// <summary>
        /// Shared by every manager created below and read when each manager is first built, so
        /// replacing it later leaves already created managers on the old store.
        /// </summary>
        internal static IPersistentStorage Gem300PersistentStorage { get; private set; } = new InMemoryPersistentStorage();
        /// <summary>
        /// Used as the key comparer of the in-memory store's dictionary, which is built on first
        /// use; changing it afterwards leaves that dictionary on the old comparer.
        /// </summary>
        internal static StringComparer Gem300ObjectIdComparer { get; private set; } = StringComparer.Ordinal;

        /// <summary>
        /// Takes a factory instead of the store itself so the storage registered later is still
        /// picked up, as long as it is registered before the sensors are first read or written.
        /// </summary>
        private static readonly ILoadPortSensors AllLoadPortSensors = new LoadPortSensors(() => Gem300PersistentStorage);
        /// <summary>
        /// One instance per manager type for the whole process: the first communication passed wins
        /// and later calls reuse that manager, whatever communication they pass.
        /// </summary>
        private static CarrierManager carrierManagerInstance;
        private static JobManager jobManagerInstance;
        private static EptManager eptManagerInstance;
        private static SubstrateManager substrateManagerInstance;
        private static ObjectManager objectManagerInstance;

        /// <summary>
        /// Creates an <see cref="IObjectServices"/> manager based on the communication
        /// that you provide.
        /// </summary>
        public static IObjectServices GetObjectServices(this IHostInterfaceCommunication communication)
        {
            // Object services and the object manager are the same cached instance.
            return GetOrCreateObjectManager(communication);
        }

        /// <summary>
        /// Creates an <see cref="IObjectManager"/> manager based on the communication
        /// that you provide.
        /// </summary>
        public static IObjectManager GetObjectManager(this IHostInterfaceCommunication communication)
        {
            return GetOrCreateObjectManager(communication);
        }

        /// <summary>
        /// Creates an <see cref="IProcessJobServices"/> manager based on the communication
        /// that you provide.
        /// </summary>
        public static IProcessJobServices GetProcessJobServices(this IHostInterfaceCommunication communication)
        {
            // Process and control job services and managers all share one JobManager instance.
            return GetOrCreateJobManager(communication);
        }

        /// <summary>
        /// Creates an <see cref="IProcessJobManager"/> manager based on the communication
        /// that you provide.
        /// </summary>
        public static IProcessJobManager GetProcessJobManager(this IHostInterfaceCommunication communication)
        {
            return GetOrCreateJobManager(communication);
        }

        /// <summary>
        /// Creates an <see cref="IControlJobServices"/> manager based on the communication
        /// that you provide.
        /// </summary>
        public static IControlJobServices GetControlJobServices(this IHostInterfaceCommunication communication)
        {
            return GetOrCreateJobManager(communication);
        }

        /// <summary>
        /// Creates an <see cref="IControlJobManager"/> manager based on the communication
        /// that you provide.
        /// </summary>
        public static IControlJobManager GetControlJobManager(this IHostInterfaceCommunication communication)
        {
            return GetOrCreateJobManager(communication);
        }

        /// <summary>
        /// Creates an <see cref="ICarrierServices"/> manager based on the communication
        /// that you provide.
        /// </summary>
        public static ICarrierServices GetCarrierServices(this IHostInterfaceCommunication communication)
        {
            return GetOrCreateCarrierManager(communication);
        }

        /// <summary>
        /// Creates an <see cref="ICarrierManager"/> manager based on the communication
        /// that you provide.
        /// </summary>
        public static ICarrierManager GetCarrierManager(this IHostInterfaceCommunication communication)
        {
            return GetOrCreateCarrierManager(communication);
        }

        /// <summary>
        /// Creates an <see cref="ISubstrateServices"/> manager based on the communication
        /// that you provide.
        /// </summary>
        public static ISubstrateServices GetSubstrateServices(this IHostInterfaceCommunication communication)
        {
            return GetOrCreateSubstrateManager(communication);
        }

        /// <summary>
        /// Creates an <see cref="ISubstrateManager"/> manager based on the communication
        /// that you provide.
        /// </summary>
        public static ISubstrateManager GetSubstrateManager(this IHostInterfaceCommunication communication)
        {
            return GetOrCreateSubstrateManager(communication);
        }

        /// <summary>
        /// Creates an <see cref="IEptManager"/> based on the communication
        /// that you provide.
        /// </summary>
        public static IEptManager GetEquipmentPerformanceTrackingManager(this IHostInterfaceCommunication communication)
        {
            // The null check runs even when a manager is already cached, so a null communication
            // always throws.
            if (communication is null)
            {
                throw new ArgumentNullException(nameof(communication));
            }

            // The null-coalescing assignment is not locked, so two threads calling first at the
            // same time can each build a manager and one of them is lost.
            return eptManagerInstance ?? (eptManagerInstance = new EptManager(
                communication.MessageProvider,
                communication.Logger,
                Gem300PersistentStorage));
        }

        /// <summary>
        /// Registers an <see cref="IPersistentStorage"/> implementation where the library will store its data
        /// if storage is required.
        /// This is for example the case when the <see cref="IEptManager"/> should keep track of its state(s).
        /// </summary>
        public static void RegisterPersistenceImplementation(this IHostInterfaceCommunication communication, IPersistentStorage persistentStorage)
        {
            // Only managers created after this call see the new store; the load port sensors see
            // it only if they have not been used yet.
            Gem300PersistentStorage = persistentStorage;
        }

        /// <summary>
        /// Sets an objectId comparer instance for comparing object ids within the library.
        /// To ensure your object ids are processed correctly, the comparer should be set before any calls to
        /// APIs within the library are made.
        /// </summary>
        public static void SetObjectIdComparer(this IHostInterfaceCommunication communication, StringComparer objectIdComparer)
        {
            // Replaces the comparer for later use only; a dictionary already built with the old
            // comparer keeps it.
            Gem300ObjectIdComparer = objectIdComparer;
        }

        /// <summary>
        /// Returns the cached ObjectManager, building it from this communication on the first call
        /// only.
        /// </summary>
        private static ObjectManager GetOrCreateObjectManager(IHostInterfaceCommunication communication)
        {
            if (communication is null)
            {
                throw new ArgumentNullException(nameof(communication));
            }

            return objectManagerInstance ?? (objectManagerInstance = new ObjectManager(
                communication.MessageProvider,
                communication.Logger,
                Gem300PersistentStorage));
        }

        private static JobManager GetOrCreateJobManager(IHostInterfaceCommunication communication)
        {
            if (communication is null)
            {
                throw new ArgumentNullException(nameof(communication));
            }

            return jobManagerInstance ?? (jobManagerInstance = new JobManager(
                communication.MessageProvider,
                communication.Logger,
                Gem300PersistentStorage));
        }

        private static CarrierManager GetOrCreateCarrierManager(IHostInterfaceCommunication communication)
        {
            if (communication is null)
            {
                throw new ArgumentNullException(nameof(communication));
            }

            return carrierManagerInstance ?? (carrierManagerInstance = new CarrierManager(
                communication.MessageProvider,
                AllLoadPortSensors,
                communication.Logger,
                Gem300PersistentStorage));
        }

        private static SubstrateManager GetOrCreateSubstrateManager(IHostInterfaceCommunication communication)
        {
            if (communication is null)
            {
                throw new ArgumentNullException(nameof(communication));
            }

            return substrateManagerInstance ?? (substrateManagerInstance = new SubstrateManager(
                communication.MessageProvider,
                communication.Logger,
                Gem300PersistentStorage));
        }

        /// <summary>
        /// Keeps the transfer, load and clamp sensor states of every load port in one list and
        /// writes the whole list to storage under a single key.
        /// </summary>
        private class LoadPortSensors : ILoadPortSensors
        {
            private const string PersistenceKey = nameof(LoadPortSensors);
            private readonly Lazy<IPersistentStorage> persistentStorage;
            private List<(uint loadPortId, bool TransferSensor, bool LoadSensor, bool ClampSensor)> sensorsByLoadPort = new List<(uint loadPortId, bool TransferSensor, bool LoadSensor, bool ClampSensor)>();

            public LoadPortSensors(Func<IPersistentStorage> persistentStorage)
            {
                // The Lazy fixes the store on first access, so a store registered after that is
                // never used here.
                this.persistentStorage = new Lazy<IPersistentStorage>(persistentStorage);
            }

            public (bool TransferSensor, bool LoadSensor, bool ClampSensor) GetSensors(uint loadPortIdentifier)
            {
                // Reloads from storage whenever the list is empty, so it keeps reloading until
                // something has been set.
                if (!sensorsByLoadPort.Any())
                {
                    sensorsByLoadPort = persistentStorage.Value.Load<List<(uint loadPortId, bool TransferSensor, bool LoadSensor, bool ClampSensor)>>(PersistenceKey);
                }

                // An unknown port gives the default tuple, so all three sensors read false rather
                // than throwing.
                var sensors = sensorsByLoadPort.FirstOrDefault(x => x.loadPortId == loadPortIdentifier);

                return (sensors.TransferSensor, sensors.LoadSensor, sensors.ClampSensor);
            }

            public void SetSensors(uint loadPortIdentifier, (bool TransferSensor, bool LoadSensor, bool ClampSensor) sensors)
            {
                if (!sensorsByLoadPort.Any())
                {
                    sensorsByLoadPort = persistentStorage.Value.Load<List<(uint loadPortId, bool TransferSensor, bool LoadSensor, bool ClampSensor)>>(PersistenceKey);
                }

                // Removing before adding keeps at most one entry per load port.
                sensorsByLoadPort.RemoveAll(x => x.loadPortId == loadPortIdentifier);
                sensorsByLoadPort.Add((loadPortIdentifier, sensors.TransferSensor, sensors.LoadSensor, sensors.ClampSensor));
                // Saves the whole list each time, for example three ports give three entries under
                // the one key.
                persistentStorage.Value.Save(PersistenceKey, sensorsByLoadPort);
            }
        }
    }
}
