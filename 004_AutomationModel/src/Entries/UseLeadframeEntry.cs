/*
 * Settings-only entry that chooses which leadframe slot a run uses. ExecuteAsync does nothing, and
 * the stored slot number, slot count and bookkeeping flags are read by other code. SlotNr uses
 * special values: -2 means selecting during the run and 0 means testing all leadframes.
 * SlotNrsItemsSource offers -4, -2, -1 and 0, labelled by MatrixElementNrToString, plus slots 1 to
 * 100.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace AutomationModel.Entries
{
    [Serializable]
    public class UseLeadframeEntry : AutomationEntry
    {
        private bool _useMagazineBasedBookkeeping;
        private bool _enforceMaxNrOfUnitsToTest;

        /// <summary>
        /// Defaults are slot 1 and one slot; zero and negative slot numbers are the special
        /// selections.
        /// </summary>
        private int _slotNr = 1;
        private int _numberOfSlots = 1;

        [XmlIgnore]
        public override string TypeName => Resources.UseLeadframe;

        /// <summary>
        /// A new dictionary is built on each read.
        /// </summary>
        [XmlIgnore]
        public Dictionary<int, string> SlotNrsItemsSource => this.GetSlotNrSelectors();

        /// <summary>
        /// True only for the value -2, and TestAllLeadframes only for 0; both follow SlotNr and
        /// have no setters of their own.
        /// </summary>
        [XmlIgnore]
        public bool SelectDuringRun => (this.SlotNr == -2);

        [XmlIgnore]
        public bool TestAllLeadframes => (this.SlotNr == 0);

        public int SlotNr
        {
            get
            {
                return this._slotNr;
            }
            set
            {
                if (this._slotNr != value)
                {
                    this._slotNr = value;
                    // Both derived flags depend on SlotNr, so their names are raised as well to
                    // refresh bindings.
                    this.OnPropertyChanged("SlotNr");
                    this.OnPropertyChanged("TestAllLeadframes");
                    this.OnPropertyChanged("SelectDuringRun");
                }
            }
        }

        public bool UseMagazineBasedBookkeeping
        {
            get
            {
                return _useMagazineBasedBookkeeping;
            }
            set
            {
                if (_useMagazineBasedBookkeeping != value)
                {
                    _useMagazineBasedBookkeeping = value;
                    this.OnPropertyChanged("UseMagazineBasedBookkeeping");
                }
            }
        }

        /// <summary>
        /// Plain auto-property without change notification, defaulting to Int32.MaxValue.
        /// </summary>
        public int MaxNrOfUnitsToTest { get; set; } = Int32.MaxValue;

        /// <summary>
        /// The selector list stays 1 to 100 whatever this is set to.
        /// </summary>
        public int NumberOfSlots
        {
            get => this._numberOfSlots;
            set
            {
                if (this._numberOfSlots != value)
                {
                    this._numberOfSlots = value;
                    this.OnPropertyChanged("NumberOfSlots");
                }
            }
        }

        public bool EnforceMaxNrOfUnitsToTest
        {
            get
            {
                return this._enforceMaxNrOfUnitsToTest;
            }
            set
            {
                if (this._enforceMaxNrOfUnitsToTest != value)
                {
                    this._enforceMaxNrOfUnitsToTest = value;
                    this.OnPropertyChanged("EnforceMaxNrOfUnitsToTest");
                }
            }
        }

        public UseLeadframeEntry()
        {
            base.CommandType = (byte)ENAutomationCommandTypes.UseLeadframe;
        }

        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight, bool error)
        {
            return Task.CompletedTask;
        }

        public override string ToString()
        {
            return "Use leadframe entry";
        }

        private Dictionary<int, string> GetSlotNrSelectors()
        {
            var toStringConverter = new MatrixElementNrToString();

            // The special keys get their text from the converter with invariant culture, and the
            // object it returns is turned into text with ToString.
            var result = new Dictionary<int, string>
                             {
                               {
                                 -4, toStringConverter.Convert(-4, typeof(string), null,
                                                                 CultureInfo.InvariantCulture).ToString()
                               },
                               {
                                 -2, toStringConverter.Convert(-2, typeof(string), null,
                                                                CultureInfo.InvariantCulture).ToString()
                               },
                               {
                                 -1,
                                 toStringConverter.Convert(-1, typeof(string), null,
                                                           CultureInfo.InvariantCulture).ToString()
                               },
                               {
                                 0,
                                 toStringConverter.Convert(0, typeof(string), null,
                                                           CultureInfo.InvariantCulture).ToString()
                               },
                             };

            // Numbered slots show as plain numbers, for example key 7 as "7", giving 104 entries
            // in all.
            for (int i = 1; i <= 100; i++)
                result.Add(i, string.Format("{0}", i));

            return result;
        }
    }
}
