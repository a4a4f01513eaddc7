using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Windows;
using WELRORA.Utils;
namespace WELRORA.Lib
{
    /// <summary>
    /// Base contract kept separate so a client can bind to recovery and force reading alone while
    /// the tester is in a tool protection error.
    /// </summary>
    [ServiceContract]
    [ComVisible(true)]
    public interface IBondTesterCommandsRecoverFromToolProtectionError
    {
        /// <summary>
        /// Retracts a bit to release pressure on axes so tool protection errors on axes can be cleared and operation can be recontinued.
        /// </summary>
        [OperationContract(IsOneWay = true, Name = "RecoverFromToolProtectionErrorObsolete")]
        void RecoverFromToolProtectionError();

        /// <summary>
        /// Retracts on specified axis to release pressure on axes so tool protection errors on axes can be cleared and operation can be recontinued.
        /// </summary>
        /// <param name="movement">distance of movement of retraction</param>
        /// <param name="velocity">absolute velocity of retraction</param>
        [OperationContract(IsOneWay = true)]
        void RecoverFromToolProtectionError(EnLinearAxis axis, double movement, double velocity);

        /// <summary>
        /// null Ad converter at current position
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NullADConverter();

        /// <summary>
        /// returns the current measured force [cN]
        /// </summary>
        [OperationContract]
        double GetCurrentForce();
    }
}
