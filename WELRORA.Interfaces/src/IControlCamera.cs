using System.ServiceModel;

namespace WELRORA.Interfaces
{
    /// <summary>
    /// Remote control of the camera program (sydatro) on <see cref="ApplicationPipenames.Camera"/>.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IApplicationClosed))]
    public interface IControlCamera : IGeneralRemotelyControlledApp
    {
        [OperationContract]
        void Show();

        [OperationContract]
        void Hide();

        /// <summary>
        /// Stores a picture of the camera at locationPath.
        /// </summary>
        [OperationContract]
        void TakePicture(string locationPath);

        [OperationContract]
        void Grab(string path, string file);

        [OperationContract]
        void GrabVideo(string path, string file);

        [OperationContract]
        void StopGrabVideo();

        [OperationContract]
        void PlayMediaFile(string path);
    }
}
