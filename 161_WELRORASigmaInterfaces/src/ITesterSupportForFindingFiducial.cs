using System.Windows.Input;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Provides an interface to access the tester specification needed for fiducial recognition via TeachAssist tool.
    /// </summary>
    public partial interface ITesterSupportForFindingFiducial : IMoveToFiducial, IFocusControlProvider, IMoveFromToolToOneOfManyCamerasAndViceVersa
    {
        /// <summary>
        /// Handler to move the tester via keyboard (left, right, up, down, x and y <see cref="KeyEventArgs.Key"/>) <see cref="Key"/>
        /// </summary>
        void HandleJogMove(KeyEventArgs e);
    }
}
