using System.Linq;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using System.Windows;
using WELRORA.SigmaInterfaces;


namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// Command for actual performing a move (no reference are used)
    /// Inherits from the move command.
    /// </summary>
    /// <remarks>
    /// This Move containts as default IsRelativeMove = false
    /// </remarks>
    internal class MoveWithOffsetCommandParameters : MoveCommandParameters
    {
        #region Constructor

        /// <summary>
        /// Only the command type differs from a plain move; reading, writing and equality come from
        /// MoveCommandParameters.
        /// </summary>
        public MoveWithOffsetCommandParameters()
        {
            CommandType = ENAutomationCommandTypes.MoveWithOffset;
        }

        #endregion
    }
}
