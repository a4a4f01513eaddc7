/*
 * Defines the contract for reading, replacing, and persisting the communication settings of a
 * hosted component.
 */
using Alraro.Hosting.Interface;

namespace Alraro.Talranix.SecsLib.Communication
{
    public interface IGemEqCommunication : IHostedInterface
    {
        CommunicationSettings GetCommunicationSettings();
        void SetCommunicationSettings(CommunicationSettings settings);
        void SaveCommConfigToFile();
    }
}
