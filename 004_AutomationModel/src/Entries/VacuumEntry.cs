/*
 * Automation step that sets two vacuum air valves. The two flags are stored with change
 * notification, and executing passes the first flag to valve 0 and the second to valve 1, then
 * returns a completed task.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Serialization;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
    [Serializable]
    public class VacuumEntry : AutomationEntry
    {
        private bool _enableVacuum1;
        private bool _enableVacuum2;

        [XmlIgnore]
        public override string TypeName => Resources.Vacuum;

        [XmlIgnore]
        public override bool SupportEditAction => true;

        public bool EnableVacuum1
        {
            get
            {
                return this._enableVacuum1;
            }
            set
            {
                if (value != this._enableVacuum1)
                {
                    this._enableVacuum1 = value;
                    this.OnPropertyChanged("EnableVacuum1");
                }
            }
        }

        public bool EnableVacuum2
        {
            get
            {
                return this._enableVacuum2;
            }
            set
            {
                if (value != this._enableVacuum2)
                {
                    this._enableVacuum2 = value;
                    this.OnPropertyChanged("EnableVacuum2");
                }
            }
        }

        public VacuumEntry()
        {
            base.CommandType = (byte)ENAutomationCommandTypes.Vacuum;
        }

        /// <summary>
        /// Runs synchronously; nothing is awaited and the cancellation token is not consulted.
        /// </summary>
        public override Task ExecuteAsync(IndexedAutomationEntry indexedEntry, bool useSafeZHeight = true, bool error = false)
        {
            ITester tester = GetTester();
            // Both valves are written on every run, false values included, so each run applies the
            // whole stored state.
            tester.ApplyAirvalve(0, this.EnableVacuum1);
            tester.ApplyAirvalve(1, this.EnableVacuum2);
            return Task.CompletedTask;
        }

        public override string ToString()
        {
            return $"Vacuum entry, vacuum 1: {EnableVacuum1}, vacuum 2: {EnableVacuum2}";
        }
    }
}
