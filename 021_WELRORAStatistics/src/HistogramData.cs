/*
 * A plain serializable holder for two double bounds and an integer count, each freely settable.
 */
using System;

namespace WELRORA.Statistics {
    [Serializable]
    public class HistogramData {
        public double Start {
            get; set;
        }

        public double End {
            get; set;
        }

        public int Frequency {
            get; set;
        }
    }
}
