using System;
using System.Runtime.Serialization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// A rotation could not be derived because the two vectors do not lie on one circle;
    /// DifferenceInRadius is the difference of their lengths (in the unit of the vectors).
    /// </summary>
    [Serializable]
    public class MatrixCalculationException : WELRORAApplicationException
    {
        public double DifferenceInRadius { get; }

        public MatrixCalculationException(string message, double differenceInRadius) : base(message)
        {
            DifferenceInRadius = differenceInRadius;
        }

        protected MatrixCalculationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
