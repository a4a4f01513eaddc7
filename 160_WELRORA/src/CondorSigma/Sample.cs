/*
 * Sample data with an index and start and end times that keep their UTC offsets.
 */
using System;

namespace WELRORA.CondorSigma
{
    public class Sample
    {
        public int Index;

        public DateTimeOffset StartDate;
        public DateTimeOffset EndDate;
    }
}
