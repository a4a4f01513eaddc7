using System;
using System.Runtime.CompilerServices;

namespace PRIDALIN.FabLink.VFLCommunication.PPM
{
    public static class ProcessProgramManagementExtensions
    {
        private static readonly ConditionalWeakTable<IHostInterfaceCommunication, ProcessProgramManagement> Instances =
            new ConditionalWeakTable<IHostInterfaceCommunication, ProcessProgramManagement>();

        /// <summary>
        /// The process program management (S7) over the connection's message provider. One
        /// instance per connection, because the provider takes one handler per message type.
        /// </summary>
        public static IProcessProgramManagement GetProcessProgramManagement(this IHostInterfaceCommunication communication)
        {
            if (communication is null)
            {
                throw new ArgumentNullException(nameof(communication));
            }
            return Instances.GetValue(communication, c => new ProcessProgramManagement(c.MessageProvider, c.Logger));
        }
    }
}
