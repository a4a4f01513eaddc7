/*
 * Moves the leadframe mask over a chosen element, given as a 1-based index, and can detect the
 * leadframe's right edge first. Index and Align are serialized settings. ColumnElementsItemsSource
 * builds display labels for indexes 1 to 25 for the editor. On execution, edge detection runs
 * first when Align is set, and then the mask moves to the element, with both steps using the run's
 * cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace AutomationModel.Entries
{
    [Serializable]
    public class LeadframeToIndexEntry : AutomationEntry
    {
        [XmlIgnore]
        public override string TypeName
        {
            // This is a fixed text, not a value from Resources.
            get { return "Goto leadframe index"; }
        }

        [XmlIgnore]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        /// <summary>
        /// The index is 1-based and defaults to the first element. ExecuteAsync turns it into the
        /// 0-based index used by the loading algorithm.
        /// </summary>
        private int _index = 1;
        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                if (_index != value)
                {
                    _index = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _align;
        public bool Align
        {
            get
            {
                return _align;
            }
            set
            {
                if (_align != value)
                {
                    _align = value;
                    OnPropertyChanged();
                }
            }
        }

        [XmlIgnore]
        public Dictionary<int, string> ColumnElementsItemsSource
        {
            // A new dictionary is built on every read, and it is left out of XML.
            get
            {
                return GetColumnItemSourceSelector();
            }
        }
        
        public LeadframeToIndexEntry() // Parameterless constructor needed, so the class can be serialized to (and deserialized from) xml
        {
        }

        public override string ToString()
        {
            return $"Leadframe goto index entry, index: {Index}, align {Align}";
        }

        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            var runSettings = GetActiveRunSettings();
            var tester = GetTester();
            // When Align is set, edge detection runs before the move.
            if(Align)
            {
                tester.LeadframeLoadingAlgorithm.DetectPositionOfRightEdgeOfLeadframe(runSettings.CancellationToken);
            }
            // Index 1 moves to element 0. An Index of 0 would pass -1.
            tester.LeadframeLoadingAlgorithm.MoveMaskOverElementWithIndex(Index - 1, runSettings.CancellationToken);
            return Task.CompletedTask;
        }


        private Dictionary<int, string> GetColumnItemSourceSelector()
        {
            Dictionary<int, string> dictionary = new Dictionary<int, string>();
            MatrixElementNrToString converter = new MatrixElementNrToString();
            // Always offers 25 entries, whatever the column count of the loaded leadframe. Each
            // label comes from MatrixElementNrToString with the invariant culture.
            for (int i = 1; i <= 25; i++)
            {
                dictionary.Add(i, converter.Convert(i, typeof(string), null, CultureInfo.InvariantCulture).ToString());
            }
            return dictionary;
        }
    }
}
