/*
 * Switches the tester's heated cleaner heater and air according to ApplyHeat and Blow. If the
 * tester has no heated cleaner, it only writes a trace line.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
    /// <summary>
    /// The heated cleaner entry will set the heated cleaner to the given value.
    /// </summary>
    [System.Serializable]
    public class HeatedCleanerEntry : AutomationEntry
    {
        [System.Xml.Serialization.XmlIgnore]
        public override string TypeName
        {
            get { return Resources.HeatedCleaner; }
        }

        private bool _applyHeat;
        public bool ApplyHeat
        {
            get
            {
                return _applyHeat;
            }
            set
            {
                if (_applyHeat != value)
                {
                    _applyHeat = value;
                    OnPropertyChanged("ApplyHeat");
                }
            }
        }

        private bool _blow;
        public bool Blow
        {
            get
            {
                return _blow;
            }
            set
            {
                if (_blow != value)
                {
                    _blow = value;
                    OnPropertyChanged("Blow");
                }
            }
        }

        public HeatedCleanerEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.HeatedCleaner;
        }

        /// <summary>
        /// The Z-height flag is ignored and has no default here. Both ApplyHeater and ApplyAir are
        /// called on every run, heater first, so a false value is passed on rather than skipped.
        /// </summary>
        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeightDummy, bool error = false)
        {
            IHeatedCleaner heatedCleaner = GetTester().HeatedCleaner;
            if (heatedCleaner != null)
            {
                heatedCleaner.ApplyHeater(ApplyHeat);
                heatedCleaner.ApplyAir(Blow);
            }
            else
            {
                Trace.WriteLine("heatedCleaner = null");
            }

            return Task.CompletedTask;
        }

        public override string ToString()
        {
            // Starts with the CommandType value set in the constructor, not the TypeName text.
            return $"{CommandType} entry, {nameof(ApplyHeat)}: {ApplyHeat}, {nameof(Blow)}: {Blow}";
        }
    }
}
