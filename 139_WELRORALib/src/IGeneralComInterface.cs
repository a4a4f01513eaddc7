/*
 * Declares one-way operations that set and flush a log file, with no reply to the caller.
 */
using System.ServiceModel;

namespace WELRORA.Lib
{
    public interface IGeneralComInterface
    {
        [OperationContract(IsOneWay = true)]
        void SetLogFile(string logFile);

        [OperationContract(IsOneWay = true)]
        void FlushLogFile();
    }
}
