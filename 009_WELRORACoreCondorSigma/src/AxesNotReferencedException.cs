/*
 * Builds an exception whose message names every unreferenced axis, and passes the caller's resolve
 * action and the AxesNotReferenced error code to the base.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Thrown when axes aren't referenced
    /// </summary>
    [Serializable]
    public class AxesNotReferencedException : ResolvableException
    {
        /// <summary>
        /// Creates an instance of AxesNotReferencedException
        /// </summary>
        /// <param name="unreferencedAxes"></param>
        /// <param name="action"></param>
        public AxesNotReferencedException(List<MotionAxes> unreferencedAxes, Func<Window, bool> action)
            : base(StringErrorMessage(unreferencedAxes), ResolvableExceptionErrors.AxesNotReferenced, action)
        {
            Accumulate = true;
        }

        private static string StringErrorMessage(IList<MotionAxes> unreferencedAxes)
        {
            StringBuilder sb = new StringBuilder();
            // Joins axis names with ", " and writes the separator before every name but the first,
            // so axes X and Y give "X, Y".
            for (int i = 0; i < unreferencedAxes.Count; i++)
            {
                MotionAxes motionAxis = unreferencedAxes[i];
                if (i > 0)
                {
                    sb.Append(", ");
                }

                sb.Append((motionAxis).ToString());
            }

            // The count picks singular or plural wording; an empty list goes to the plural branch
            // with an empty name list.
            if (unreferencedAxes.Count == 1)
            {
                return string.Format("Axis {0} has not yet been referenced", sb.ToString());
            }
            else
            {
                return string.Format("Axes {0} have not yet been referenced", sb.ToString());
            }
        }

    }
}
