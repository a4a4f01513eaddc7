/*
 * Compares a programmed vector with its referenced counterpart to get the rotation between them,
 * and checks that their lengths agree within a percentage. It converts positions in both
 * directions with the resulting 2x2 rotation matrix. Calculate must run before either conversion,
 * and FiducialPosition.RotationCorrection calls it on each read.
 */
using System;
using WELRORA.MoveApi;

namespace AutomationModel
{
    /// <summary>
    /// Class to correct for recipe rotation compared to recipe on tester.
    /// </summary>
    public class ReferenceVector
    {

        private readonly BaseXYVector _programmedVector;
        private readonly BaseXYVector _referencedVector;
        /// <summary>
        /// All zeros until Calculate runs, so a conversion before that maps every x and y to 0.
        /// </summary>
        private double[,] _rotationMatrix = new double[2, 2];

    
        public ReferenceVector()
        {
            _programmedVector = new BaseXYVector();
            _referencedVector = new BaseXYVector();
        }

        public ReferenceVector(BaseXYVector programmedVector, BaseXYVector referencedVector)
        {
            _programmedVector = programmedVector;
            _referencedVector = referencedVector;
        }

        public bool Verify(double tolerance, out double curtolerance)
        {

            // This is the length mismatch as a percentage. Distances 10 and 10.2 give |1.02 - 1| *
            // 100 = 2, which is accepted for a tolerance of 2 or more.
            curtolerance = Math.Abs((_referencedVector.Distance() / _programmedVector.Distance()) - 1) * 100.0;
            return (curtolerance <= tolerance);

        }

        /// <summary>
        /// Calculates the angle difference between the vectors
        /// </summary>
        /// <param name="a">The first to be compared</param>
        /// <param name="b">The second to be compared</param>
        /// <returns>Difference in radians</returns>
        private double CalculateCorrectionAngle(BaseXYVector a, BaseXYVector b)
        {
            var correction = b.Angle - a.Angle;
            return correction;
        }

        /// <summary>
        /// Builds the counter-clockwise rotation matrix for the angle from the programmed vector to
        /// the referenced vector, in radians.
        /// </summary>
        public void Calculate()
        {
            _rotationMatrix = new double[2, 2];
            var correction = CalculateCorrectionAngle(_programmedVector, _referencedVector);
            _rotationMatrix[0, 0] = Math.Cos(correction);
            _rotationMatrix[0, 1] = -Math.Sin(correction);
            _rotationMatrix[1, 0] = Math.Sin(correction);
            _rotationMatrix[1, 1] = Math.Cos(correction);
        }

        public Position CalculateOriginalToFiducialPosition(Position pos, bool correctpAxis = true)
        {
            // Rotates by the correction angle. At 90 degrees, x 1 and y 0 become x 0 and y 1,
            // within floating-point error.
            Position originalPositionConv = new Position(pos)
            {
                x = pos.x * _rotationMatrix[0, 0] + pos.y * _rotationMatrix[0, 1],
                y = pos.x * _rotationMatrix[1, 0] + pos.y * _rotationMatrix[1, 1]
            };

            Position conv = originalPositionConv;
            
            if (correctpAxis)
            {
                // Converts the angle to degrees and subtracts it from the p axis. The % operator
                // keeps the sign, so -370 becomes -10.
                double pTmp = (CalculateCorrectionAngle(_programmedVector, _referencedVector) / (Math.PI / 180));
                conv.p -= (pTmp)%360;
            }
            return conv;
        }

        public Position CalculateFiducialToOriginalPosition(Position pos, bool correctpAxis = true)
        {
            // Negating the off-diagonal terms applies the transposed matrix, which is the inverse
            // rotation. At 90 degrees, x 0 and y 1 go back to x 1 and y 0.
            Position originalPositionConv = new Position(pos)
            {
                x = (pos.x * _rotationMatrix[0, 0]) + (-pos.y * _rotationMatrix[0, 1]),
                y = (-pos.x * _rotationMatrix[1, 0]) + (pos.y * _rotationMatrix[1, 1])
            };

            Position conv = originalPositionConv;
            
            if (correctpAxis)
            {
                // The angle is taken the other way round, so this p correction undoes the one
                // CalculateOriginalToFiducialPosition applies. For example, it adds 90 where that
                // method subtracted 90.
                double pTmp = ((CalculateCorrectionAngle(_referencedVector, _programmedVector) / (Math.PI / 180))); //invert from matrix calculation
                conv.p -= (pTmp)%360;
            }
            return conv;
        }

    }

}
