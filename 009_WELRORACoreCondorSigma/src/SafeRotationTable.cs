using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.Windows;

using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// This rotation table goes to a Safe PELVILIA position before starting the rotation
    /// </summary>
    [PartNotDiscoverable]
    class SafeRotationTable : IRotatingTable
    {
        /// <summary>
        /// Forwards to the wrapped table, adding the safe move first.
        /// </summary>
        private IRotatingTable original;

        private Action moveToAbsPositionRotationTableSafe;


        public SafeRotationTable(IRotatingTable original, Action moveToAbsPositionRotationTableSafe)
        {
            this.original = original;
            this.moveToAbsPositionRotationTableSafe = moveToAbsPositionRotationTableSafe;
        }
        /// <summary>
        /// Get the UI element that represents this instance in the status bar
        /// </summary>
        public UIElement GetStatusbarElement()
        {
            return original.GetStatusbarElement();
        }

        /// <summary>
        /// Go to an absolute rotation position. Position 0 is the position in which the notch is directed to the operator.
        /// </summary>
        public void MoveTo(double positionInDegrees)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}.{1}({2:F0}°)",
                GetType().Name,
                Utils45.GetNameOfCallingFunction("MoveTo"),
                positionInDegrees));

            // Runs before any rotation and has to finish first, so the table never turns while the
            // head is outside the safe PELVILIA position. If it throws, no rotation happens.
            moveToAbsPositionRotationTableSafe();
            original.MoveTo(positionInDegrees);
        }
    }
}
