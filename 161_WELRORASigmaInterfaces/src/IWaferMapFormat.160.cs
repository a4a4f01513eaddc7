using WELRORA.UtilsManaged;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A wafer map read from a file: die pitch and grid size, and the stage position of a die
    /// derived from one or two reference dies (with the wafer rotation they imply).
    /// </summary>
    public interface IWaferMapFormat
    {
        System.Windows.Point DiePitch { get; }
        int NCols { get; }
        int NRows { get; }

        System.Windows.Point GetAbsolutePositionOfDie(System.Drawing.Point die, System.Drawing.Point indexReferencePoint1, System.Windows.Point referencePoint1, bool reverseX, bool reverseY);
        System.Windows.Point GetAbsolutePositionOfDie(System.Drawing.Point die, System.Drawing.Point indexReferencePoint1, System.Windows.Point referencePoint1, System.Drawing.Point indexReferencePoint2, System.Windows.Point referencePoint2, bool reverseX, bool reverseY);
        System.Windows.Point GetAbsolutePositionOfDie(System.Drawing.Point die, System.Drawing.Point indexReferencePoint1, System.Windows.Point referencePoint1, Matrix2D rotationMatrix, bool reverseX, bool reverseY, out System.Windows.Point absolutePosition1RefPoint);
        Matrix2D GetRotationMatrix(System.Drawing.Point indexReferencePoint1, System.Windows.Point referencePoint1, System.Drawing.Point indexReferencePoint2, System.Windows.Point referencePoint2, out double rotationAngleWafer, bool reverseX, bool reverseY);
    }
}
