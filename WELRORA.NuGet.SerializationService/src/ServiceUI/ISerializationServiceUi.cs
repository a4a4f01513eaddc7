using WELRORA.NuGet.SerializationService.Helper;

namespace WELRORA.NuGet.SerializationService.ServiceUI
{
    /// <summary>
    /// Writes objects to files or bytes and reads them back, in the format chosen by Initialize.
    /// </summary>
    public interface ISerializationServiceUi
    {
        void Initialize(SerializationType serializationType);

        void Serialize<T>(string filePath, T value);
        byte[] Serialize<T>(T value);

        /// <summary>
        /// A file that does not exist gives default(T).
        /// </summary>
        T Deserialize<T>(string filePath);
        T Deserialize<T>(byte[] data);
    }
}
