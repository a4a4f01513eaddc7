/*
 * Holds one trace's configuration and its sampling progress. TraceManagement's thread for this
 * period calls Sample once per period. Each call appends the current value of every listed
 * variable to a buffer. When a reporting group or the whole trace is complete, it raises
 * NewReportEvent with a TraceReport built from the buffer and then clears the buffer. Restart
 * resets the counters and replaces the configuration in place; Sample and Restart lock the
 * instance, so they never interleave.
 */
using System;
using System.Collections.Generic;

using Alraro.Talranix.SecsLib.Common.Utils;
using Alraro.Talranix.SecsLib.Gem.DataCollection;

using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.TraceReports
{
    [Serializable]
    public class TraceInstance
    {
        #region Constructors
        /// <summary>
        /// Builds an instance from a list of name/value pairs. Each pair is a ListItem whose first
        /// element is an ASCII name, compared case-sensitively. Unknown names are skipped, and any
        /// element that is not a ListItem throws InvalidCastException.
        /// </summary>
        public TraceInstance(string traceId, Item data)
        {
            TraceID = UInt32.Parse(traceId);
            Variables = new List<UInt32>();
            _currentValues = new List<Item>();

            ListItem lstMain = data as ListItem;
            foreach (ListItem item in lstMain.Items)
            {
                string id = (item[0] as AsciiItem).Value;
                if (String.Compare(id, "TraceID", false) == 0)
                {
                    UInt32 tmp = (UInt32)item[1].Value;
                    // The TraceID attribute must match the traceId argument as text: "7" with
                    // value 7 passes, while "07" with value 7 throws.
                    if (!tmp.ToString().Equals(traceId))
                    {
                        throw new Exception("TraceID of ObjSpec is not equals TraceID of Attributes");
                    }                    
                    TraceID = tmp;
                }
                else if (String.Compare(id, "DataSamplePeriod", false) == 0)
                {
                    DataSamplePeriod = (TimeSpan)item[1].Value;
                } 
                else if (String.Compare(id, "TotalSamples", false) == 0) 
                {
                    TotalSamples = (UInt32)item[1].Value;
                }
                else if (String.Compare(id, "ReportingGroupSize", false) == 0) 
                {
                    ReportingGroupSize = (UInt32)item[1].Value;
                }
                else if (String.Compare(id, "Variables", false) == 0) 
                {
                    foreach (Item variable in (item[1] as ListItem).Items)
                    {
                        Variables.Add((UInt32)variable.Value);
                    }
                }
            }

        }

        public TraceInstance(UInt32 traceId, TimeSpan dataSamplePeriod, UInt32 totalSamples, UInt32 reportGroupSize,
            List<UInt32> variables)
        {
            TraceID = traceId;
            DataSamplePeriod = dataSamplePeriod;
            TotalSamples = totalSamples;
            ReportingGroupSize = reportGroupSize;
            Variables = variables;

            _currentValues = new List<Item>();

            // Finished starts false; the parsing constructor leaves it at its default, which is
            // also false.
            Finished = false;
        }
        #endregion 

        #region Public
        public event EventHandler<TraceReportEventArgs> NewReportEvent;
        protected virtual void OnNewReportEvent(TraceReportEventArgs e)
        {
            if (NewReportEvent != null)
            {
                NewReportEvent(this, e);
            }
        }
        public override string ToString()
        {
            return TraceID.ToString();
        }
        #endregion

        #region Properties
        public UInt32 TraceID
        {
            get;
            private set;
        }
        public TimeSpan DataSamplePeriod
        {
            get;
            private set;
        }
        public UInt32 TotalSamples
        {
            get;
            private set;
        }
        public UInt32 ReportingGroupSize
        {
            get;
            private set;
        }

        public List<UInt32> Variables
        {
            get;
            private set;
        }
        public Boolean Finished
        {
            get;
            private set;
        }
        #endregion

        #region Internal
        /// <summary>
        /// Returns true once the trace is finished. With ReportingGroupSize 3 and TotalSamples 7,
        /// reports go out after sample 3 and sample 6 because the group is full, and after sample 7
        /// because the total is reached; the last report holds one sample's values.
        /// </summary>
        internal Boolean Sample()
        {
            lock (this)
            {
                _currentReportSampleCount++;
                _currentSampleCount++;

                Boolean addReport = false;

                foreach (UInt32 v in Variables)
                {
                    Item value = EquipmentConfiguration.Instance.VariableCollection[new UInt4Item(v)].Value;
                    // Values are appended flat, so a report covering three samples of two
                    // variables holds six items in sample order.
                    _currentValues.Add(value);
                }

                // These are equality checks: a ReportingGroupSize of 0 never fills a group, and a
                // TotalSamples of 0 never ends the trace here.
                if (_currentReportSampleCount == ReportingGroupSize)
                {
                    _currentReportSampleCount = 0;
                    addReport = true;
                }

                if (_currentSampleCount == TotalSamples)
                {
                    Finished = true;
                    addReport = true;
                }

                if (addReport)
                {
                    // The handler runs synchronously inside this lock, before the buffer is
                    // cleared.
                    OnNewReportEvent(new TraceReportEventArgs(CreateTraceReport()));
                    _currentValues.Clear();
                    addReport = false;
                }

                if (Finished)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Marks the trace finished without sampling; the trace thread then drops it on its next
        /// pass.
        /// </summary>
        internal void SetFinished()
        {
            Finished = true;
        }
        internal void Restart(TimeSpan dataSamplePeriod, UInt32 totalSamples, UInt32 reportGroupSize, List<UInt32> variables)
        {
            lock (this)
            {
                _currentSampleCount = 0;
                _currentReportSampleCount = 0;
                Finished = false;

                _currentValues.Clear();

                this.DataSamplePeriod = dataSamplePeriod;
                this.TotalSamples = totalSamples;
                this.ReportingGroupSize = reportGroupSize;
                this.Variables = variables;
            }
        }
        #endregion

        #region Helper

        private TraceReport CreateTraceReport()
        {
            // The sample number passed is the count of samples taken so far, for example 6 for the
            // report after the sixth sample.
            return new TraceReport(TraceID, _currentSampleCount, DateTime.Now, _currentValues);
        }
        #endregion

        #region Fields
        UInt32 _currentSampleCount;
        UInt32 _currentReportSampleCount;
        List<Item> _currentValues;
        #endregion
    }
}
