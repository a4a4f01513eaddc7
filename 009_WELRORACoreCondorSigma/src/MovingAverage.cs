/*
 * Keeps a sliding-window mean: Update adds each value to a queue and a running sum, and drops the
 * oldest once more than size values are held.
 */
using System.Collections.Generic;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Mean of the last <c>size</c> values given to Update.
    /// </summary>
    internal class MovingAverage
    {
        private readonly int size;
        private readonly Queue<double> values = new Queue<double>();
        private double sum;

        public MovingAverage(int size)
        {
            this.size = size;
        }

        public double Update(double value)
        {
            values.Enqueue(value);
            sum += value;
            // With size 2, Update(1), Update(3) and Update(5) return 1, 2 and 4.
            if (values.Count > size)
            {
                sum -= values.Dequeue();
            }
            return sum / values.Count;
        }
    }
}
