using System;
using System.Linq;
using WELRORA.MoveApi;
using System.Windows;
using System.Diagnostics;
using System.Globalization;
using WELRORA.UtilsManaged45;

namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// Pairs a programmed vector with the vector measured between located marks and derives a 2x2
    /// rotation to convert positions between sample and page.
    /// </summary>
    public class ReferenceVector
    {
        #region Properties

        private BaseXYVector ProgrammedVector
        {
            get;
            set;
        }

        private BaseXYVector ReferencedVector
        {
            get;
            set;
        }

        #endregion // Properties

        #region Local variables

        // 2 X 2 calculation matrix
        double[,] calcmatrix = new double[2,2];
        
        #endregion 
	
        #region Construction

        public ReferenceVector(BaseXYVector p_vector, BaseXYVector r_vector)
        {
            ProgrammedVector = p_vector;
            ReferencedVector = r_vector;

            Trace.WriteLine("ReferenceVector");
            Trace.WriteLine(string.Format("  ProgrammedVector = {0}", ProgrammedVector));
            Trace.WriteLine(string.Format("  ReferencedVector = {0}", ReferencedVector));
        }

        #endregion // Construction

        #region Methods

        /// <summary>
        /// Check if reference and programmed vector are within a tolerence of eachother
        /// </summary>
        /// <param name="tolerance">Tolerance to check against</param>
        /// <param name="curtolerance">Output tolerance</param>
        /// <returns></returns>
        public bool Verify(double tolerance, out double curtolerance)
        {
            // Compares lengths only; a pure rotation always passes. Example: programmed length 100
            // and measured length 101 give 1.000 %.
            double Plength = Math.Sqrt((ProgrammedVector.x * ProgrammedVector.x) + (ProgrammedVector.y * ProgrammedVector.y));
            double Flength = Math.Sqrt((ReferencedVector.x * ReferencedVector.x) + (ReferencedVector.y * ReferencedVector.y));

            // A zero-length programmed vector divides by zero and yields infinity or NaN instead
            // of throwing.
            curtolerance = Math.Abs((Flength / Plength) - 1) * 100;
            Trace.WriteLine(
                string.Format(CultureInfo.InvariantCulture, "{0}(Current tolerance = {1:F3} [%], expected tolerance = {2:F3} [%])",
                    
                    Utils45.GetNameOfCallingFunction("Verify"), 
                    curtolerance, tolerance) ) ;

            // Equal to the tolerance still counts as passing.
            if (curtolerance > tolerance)
                return false;

            return true;
        }

        private static double CalculateAngle(double x, double y)
        {
            // Handles the zero vector and the vertical axis, where y / x would divide by zero.
            if (x == 0 && y == 0)
                return 0;

            if (x == 0 && y > 0)
                return Math.PI / 2;

            if (x == 0 && y < 0)
                return -(Math.PI / 2);

            if (x > 0)
                return Math.Atan(y / x);
           
            return Math.Atan(y / x) + Math.PI;
        }

        private double CalculateCorrectionAngle(BaseXYVector progVector, BaseXYVector reffVector)
        {
            double progAngle = CalculateAngle(progVector.x, progVector.y);
            double reffAngle = CalculateAngle(reffVector.x, reffVector.y);

            Trace.WriteLine(
                string.Format(CultureInfo.InvariantCulture, "{0}(programmed angle = {1:F2} [°], reference angle = {2:F2} [°])",
                    Utils45.GetNameOfCallingFunction("CalculateCorrectionAngle"), 
                    progAngle / Utils45.DEGtoRAD, reffAngle / Utils45.DEGtoRAD));

            // Positive when the measured vector is turned counter-clockwise from the programmed
            // one; the result is in radians.
            return (reffAngle - progAngle);
        }


        /// <summary>
        /// Recalculate the the correctionmatrix based on the programmed and referenced vectors
        /// </summary>
        /// <param name="progVector"></param>
        /// <param name="reffVector"></param>
        /// <returns></returns>
        /// <remarks>
        /// matrix values are calculated once, and should only be recalculated when a new fiducial has been relocalized,
        ///         or new programmed and/or referenced values are set
        /// </remarks>
        private double[,]
            CalculateMatrix(BaseXYVector progVector, BaseXYVector reffVector)
        {
            double[,] matrix = new double[2, 2];

            double correctionangle = CalculateCorrectionAngle(progVector, reffVector);
            double progVectorNorm = Math.Sqrt((progVector.x * progVector.x) + (progVector.y * progVector.y));
            double refVectorNorm = Math.Sqrt((reffVector.x * reffVector.x) + (reffVector.y * reffVector.y));
          
            // possibly scaling is only allowed in x- and y-direction
            double scale = 1;

            Trace.WriteLine(
                string.Format(CultureInfo.InvariantCulture, "{0}.{1}(Correction angle = {2:F2} [°], scale = {3})",
                    GetType().Name, Utils45.GetNameOfCallingFunction("CalculateMatrix"), correctionangle / Utils45.DEGtoRAD, scale));

            // Standard rotation [cos -sin; sin cos]. Example: a 90 degree correction maps (1, 0)
            // to about (0, 1).
            matrix[0, 0] = scale * Math.Cos(correctionangle);
            matrix[0, 1] = scale * -1 * Math.Sin(correctionangle);
            matrix[1, 0] = scale * Math.Sin(correctionangle);
            matrix[1, 1] = scale * Math.Cos(correctionangle);

            Trace.WriteLine(
                string.Format(CultureInfo.InvariantCulture, "  matrix = {0}, {1}, {2}, {3}",
                    matrix[0, 0], matrix[0, 1], matrix[1, 0], matrix[1, 1]));

            return matrix;
        }

        /// <summary>
        /// Must run after construction and before the conversions; they read calcmatrix and do not
        /// compute it.
        /// </summary>
        public void Calculate()
        {
            calcmatrix = CalculateMatrix(ProgrammedVector, ReferencedVector);
        }

        /// <summary>
        /// Tranforms a position that has been measured on a sheet with a rotation error around a fiducial
        /// to a position in the programmed page (when the sheet was perfectly placed at the correct position)
        /// </summary>
        /// <param name="pos">the sameple where the measurement was done on</param>
        /// <param name="correctpAxis">determines if the absolute position should be corrected by changing the rotation</param>
        /// <returns>the adjusted absolute sample position</returns>
        public Position CalculateOriginalToFiducialPosition(
            Position pos, bool correctpAxis)
        {
            // Without both vectors the position is returned unchanged, as the same object.
            if ((ProgrammedVector == null) || (ReferencedVector == null))
            {
                Trace.WriteLine("No reference position has been set, using original to reference calculation is not possible.");
                return pos;
            }

            Position nPos = new Position(pos);

            nPos.x = (pos.x * calcmatrix[0, 0]) + (pos.y * calcmatrix[0, 1]);
            nPos.y = (pos.x * calcmatrix[1, 0]) + (pos.y * calcmatrix[1, 1]);
            
            if (correctpAxis)
            {
                // The p axis turns against the correction angle, converted to degrees.
                double newp = pos.p - (CalculateCorrectionAngle(ProgrammedVector, ReferencedVector) / Utils45.DEGtoRAD);
                // Only values of 360 and above wrap; negative results are kept as they are.
                // Example: 370 becomes 10 and -5 stays -5.
                nPos.p = (newp < 360) ? newp : (newp % 360);
            }

            return nPos;
        }

        /// <summary>
        /// works inverse from CalculateOriginalToReference
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="correctpAxis"></param>
        /// <returns></returns>
        public Position CalculateFiducialToOriginalPosition(
            Position pos, bool correctpAxis)
        {
            if ((ProgrammedVector == null) || (ReferencedVector == null))
            {
                Trace.WriteLine("No reference position has been set, using reference to original calculation is not possible.");
                return pos;
            }

            Position nPos = new Position(pos);

            // This is the negative of the usual determinant, and the two lines below are written
            // to match that sign.
            double Determinant = calcmatrix[0, 1] * calcmatrix[1, 0] - calcmatrix[1, 1] * calcmatrix[0, 0];
            if (Determinant == 0)
                throw new ApplicationException("Matrix determinant cannot be zero. Calculation from fiducial to original position not possible");

            nPos.x = ((calcmatrix[0, 1] * pos.y) - (calcmatrix[1, 1] * pos.x)) / Determinant;
            nPos.y = ((calcmatrix[1, 0] * pos.x) - (calcmatrix[0, 0] * pos.y)) / Determinant;
            
            if (correctpAxis)
            {
                // The vectors are swapped, so the angle is negated and p turns the opposite way
                // from the forward conversion.
                double newp = pos.p - (CalculateCorrectionAngle(ReferencedVector, ProgrammedVector) / Utils45.DEGtoRAD);
                nPos.p = (newp < 360) ? newp : (newp % 360);
            }

            return nPos;
        }

        #endregion //Methods
    }
}
