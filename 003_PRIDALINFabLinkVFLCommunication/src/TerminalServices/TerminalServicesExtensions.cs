using System;
using System.Runtime.CompilerServices;

namespace PRIDALIN.FabLink.VFLCommunication.TerminalServices
{
    public static class TerminalServicesExtensions
    {
        private static readonly ConditionalWeakTable<IHostInterfaceCommunication, TerminalServices> Instances =
            new ConditionalWeakTable<IHostInterfaceCommunication, TerminalServices>();

        /// <summary>
        /// The terminal services (S10) over the connection's message provider. One instance per
        /// connection, because the provider takes one handler per message type.
        /// </summary>
        public static ITerminalServices GetTerminalServices(this IHostInterfaceCommunication communication)
        {
            if (communication is null)
            {
                throw new ArgumentNullException(nameof(communication));
            }
            return Instances.GetValue(communication, c => new TerminalServices(c.MessageProvider, c.Logger));
        }
    }
}
