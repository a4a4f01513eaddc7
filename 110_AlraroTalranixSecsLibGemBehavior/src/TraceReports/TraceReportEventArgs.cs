/*
 * Event payload carrying one TraceReport, which TraceInstance raises and TraceManagement queues
 * for sending.
 */
using System;

using Alraro.Talranix.SecsLib.Gem.DataCollection;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.TraceReports
{
    public class TraceReportEventArgs : EventArgs
    {
        public TraceReport Report
        {
            get;
            private set;
        }

        public TraceReportEventArgs(TraceReport report)
        {
            Report = report;
        }
    }
}
