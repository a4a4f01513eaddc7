using System;
using System.Windows;


namespace WELRORA.SigmaInterfaces {
    #region EventArgs
    /// <summary>
    /// Request to save a named configuration.
    /// </summary>
    public class SaveConfigurationRequestEventArgs : EventArgs {
        /// <summary>
        /// The name of the configuration to save.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// The content of the configuration to save.
        /// </summary>
        public readonly byte[] bytes;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The name of the configuration to save.</param>
        /// <param name="bytes">The content of the configuration to save.</param>
        public SaveConfigurationRequestEventArgs(string name, byte[] bytes) {
            // The byte array is stored as given, so later changes to it by the sender are visible
            // to handlers.
            Name = name;
            this.bytes = bytes;
        }
    }

    /// <summary>
    /// Event args for 'InlineMachineReady' of <see cref="IMachine"/>.
    /// </summary>
    public class InlineMachineReadyEventArgs : EventArgs {
        /// <summary>
        /// The availability state advertised by <see cref="IMachine.InlineMachineReady"/>.
        /// </summary>
        public readonly bool Ready;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ready">The readiness state advertised by <see cref="IMachine.InlineMachineReady"/>.</param>
        public InlineMachineReadyEventArgs(bool ready) {
            // Each event carries only the readiness flag, not which machine sent it; handlers rely
            // on the sender for that.
            Ready = ready;
        }
    }

    /// <summary>
    /// Event args for the <see cref="IMachine.BoardAvailableEvent"/> event of the <see cref="IMachine"/>.
    /// </summary>
    public class BoardAvailableEventArgs : EventArgs {
        /// <summary>
        /// Whether a board is present on a <see cref="IMachine"/> or not.
        /// </summary>
        public readonly bool Available;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="available">Whether a board is present on a <see cref="IMachine"/> or not.</param>
        public BoardAvailableEventArgs(bool available) {
            // True when a board is present on the machine.
            Available = available;
        }
    }
    #endregion EventArgs
}
