using System.ServiceModel;

namespace WELRORA.Interfaces
{
    /// <summary>
    /// Remote control of the tweezer program (solbenix) on <see cref="ApplicationPipenames.Tweezer"/>.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IApplicationClosed))]
    public interface ITweezer2 : IGeneralRemotelyControlledApp
    {
        /// <summary>
        /// Opens a closed tweezer, closes an open one.
        /// </summary>
        [OperationContract]
        void Trigger();

        [OperationContract]
        void Open();

        [OperationContract]
        void Close();

        [OperationContract]
        TweezerState GetState();
    }
}
