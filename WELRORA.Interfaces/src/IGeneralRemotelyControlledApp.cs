using System.ServiceModel;

namespace WELRORA.Interfaces
{
    /// <summary>
    /// What every program that is remotely controlled over a named pipe offers (see
    /// <see cref="ApplicationPipenames"/>).
    /// </summary>
    [ServiceContract]
    public interface IGeneralRemotelyControlledApp
    {
        /// <summary>
        /// Does nothing: a call that returns without a fault proves the program listens on its pipe.
        /// </summary>
        [OperationContract]
        void TestIsAlive();

        /// <summary>
        /// One-way: the program closes, and with it the pipe the answer would go back on.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CloseApplication();
    }
}
