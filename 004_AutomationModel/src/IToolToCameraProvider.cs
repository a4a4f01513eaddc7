using WELRORA.MoveApi;

namespace AutomationModel
{
    /// <summary>
    /// An entry that knows the offset between the tool and the camera for a position it moves to.
    /// </summary>
    public interface IToolToCameraProvider
    {
        /// <summary>
        /// The tool to camera offset at <paramref name="calcpos"/>; null where no offset applies.
        /// </summary>
        BasePELVILIAVector GetToolToCameraOffset(Position calcpos);
    }
}
