using System.ServiceModel;

namespace WELRORA.Interfaces
{
    /// <summary>
    /// Callback contract of the remotely controlled programs (camera program sydatro, tweezer program
    /// solbenix): the program calls its client back over the duplex named pipe. Both calls are one-way,
    /// because the program makes them from inside a call of the client (a request-reply callback from
    /// there would wait on the client, which waits on the program).
    /// </summary>
    [ServiceContract]
    public interface IApplicationClosed
    {
        /// <summary>
        /// The program is closing on the client's request.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ApplicationClosed();

        [OperationContract(IsOneWay = true)]
        void ReportProgress(string message);
    }
}
