using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A wafer map read from a file: die pitch and grid size, and the stage position of a die
    /// derived from one or two reference dies (with the wafer rotation they imply). Each format
    /// (INF, KLARF, ...) is a plug-in: the main window imports one instance of every
    /// implementation and WaferMapHelper reads a file with the format that takes it.
    /// </summary>
    [InheritedExport(typeof(IWaferMapFormat))]
    public interface IWaferMapFormat
    {
        System.Windows.Point DiePitch { get; }
        int NCols { get; }
        int NRows { get; }

        System.Windows.Point GetAbsolutePositionOfDie(System.Drawing.Point die, System.Drawing.Point indexReferencePoint1, System.Windows.Point referencePoint1, bool reverseX, bool reverseY);
        System.Windows.Point GetAbsolutePositionOfDie(System.Drawing.Point die, System.Drawing.Point indexReferencePoint1, System.Windows.Point referencePoint1, System.Drawing.Point indexReferencePoint2, System.Windows.Point referencePoint2, bool reverseX, bool reverseY);
        System.Windows.Point GetAbsolutePositionOfDie(System.Drawing.Point die, System.Drawing.Point indexReferencePoint1, System.Windows.Point referencePoint1, Matrix2D rotationMatrix, bool reverseX, bool reverseY, out System.Windows.Point absolutePosition1RefPoint);
        Matrix2D GetRotationMatrix(System.Drawing.Point indexReferencePoint1, System.Windows.Point referencePoint1, System.Drawing.Point indexReferencePoint2, System.Windows.Point referencePoint2, out double rotationAngleWafer, bool reverseX, bool reverseY);

        /// <summary>
        /// Reads the file into this instance. A file of another format is refused with
        /// System.IO.FileFormatException before anything is read.
        /// </summary>
        void ReadFromFile(string pathName);

        /// <summary>
        /// Writes this map in its own format; the equipment id is written where the format has a
        /// place for it.
        /// </summary>
        void WriteToFile(string pathName, string uniqueEquipmentId = null);

        /// <summary>Bin codes met in the map with the colour they are drawn in; may be null.</summary>
        List<Tuple<int, System.Windows.Media.Color>> GetBinCodes();

        void ReloadBinCodeProperties();

        UserControl GetUserControlBinCodeDisplay();

        UserControl GetUserControlWafer(INotifyDieSelected notifyDieSelected, IAxisLinear axisX, IAxisLinear axisY, System.Drawing.Point? indexReferencePoint1 = null, System.Drawing.Point? indexReferencePoint2 = null);

        /// <summary>Marks the defect (and so its die) as tested; null marks nothing.</summary>
        void MarkAsTested(IDefect defect);
    }
}
