using System.Linq;
using uEye;
using uEye.Defines;
using WELRORA.CameraService.uEyeIds.Models;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.Helper;
using WELRORA.NuGet.SerializationService.ServiceUI;

namespace WELRORA.CameraService.uEyeIds.Services
{
    /// <summary>
    /// Reads the settings a camera carries in its regular persistent memory: a
    /// <see cref="PersistentMemoryModel"/> stored as Json. Memory that is empty (no bytes, or all
    /// 0x00 or all 0xFF) holds no settings.
    /// </summary>
    internal class UEyePersistentMemoryService : IUEyePersistentMemoryService
    {
        private IMainLoggerInterceptor _logger;
        private Camera _camera;
        private string _serialNumber;

        public void Initialize(IMainLoggerInterceptor logger, Camera camera)
        {
            _logger = logger;
            _camera = camera;
        }

        public void SetSerialNumber(string serialNumber)
        {
            _serialNumber = serialNumber;
        }

        public PersistentMemoryModel GetSettingsFromPersistentMemory()
        {
            Status status = _camera.PersistentMemory.Read(out byte[] data, 0u);
            if (status != Status.SUCCESS || data == null || data.All(b => b == 0x00) || data.All(b => b == 0xFF))
            {
                _logger.Logger.Information($"Camera {_serialNumber}: no settings in persistent memory ({status}).");
                return null;
            }

            var serializer = new SerializationServiceUi();
            serializer.Initialize(SerializationType.Json);
            // Unused memory after the Json text reads as zero bytes.
            int length = System.Array.IndexOf(data, (byte)0);
            return serializer.Deserialize<PersistentMemoryModel>(length < 0 ? data : data.Take(length).ToArray());
        }
    }
}
