/*
 * Moves the tester to a position looked up by name, "Park" unless changed, and can home the
 * measurement unit afterwards. The name is stored with the entry. NamedSpecialPositions is
 * excluded from XML and is a list that callers set, with change notification. Execution does not
 * compute or check any position itself and completes synchronously.
 */
using System;
using WELRORA.SharedClasses;
using WELRORA.MoveApi;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace AutomationModel.Entries
{
    [Serializable]
    public class MoveSpecialPositionEntry : AutomationEntry
    {
        public string SpecialPositionName
        {
            get { return _specialPositionName; }
            set
            {
                if (_specialPositionName != value)
                {
                    _specialPositionName = value;
                    OnPropertyChanged("SpecialPositionName");
                }
            }
        }

        /// <summary>
        /// Default name for newly created entries.
        /// </summary>
        private string _specialPositionName = "Park";

        public bool HomeP
        {
            get
            {
                return _homeP;
            }
            set
            {
                if (_homeP != value)
                {
                    _homeP = value;
                    OnPropertyChanged("HomeP");
                }
            }
        }
        private bool _homeP;

        public MoveSpecialPositionEntry() { CommandType = (byte)ENAutomationCommandTypes.MoveSpecialPosition; }

        [XmlIgnore]
        public override string TypeName { get { return Resources.Move_to_special_position_quoted; } }

        [XmlIgnore]
        public override bool SupportEditAction => true;

        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight, bool error = false)
        {
            var tester = GetTester();
            // The named move runs first, so homing, when HomeP is set, happens at the special
            // position.
            tester.GotoNamedSpecialPosition(SpecialPositionName);
            if (HomeP)
            {
                tester.MeasurementUnit.Home(true);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Not serialized; it holds whatever list a caller assigns, and a new list instance raises
        /// NamedSpecialPositions change notification.
        /// </summary>
        private List<NamedSpecialPosition> _namedSpecialPositions;
        [XmlIgnore]
        public List<NamedSpecialPosition> NamedSpecialPositions
        {
            get { return _namedSpecialPositions; }
            set
            {
                if (_namedSpecialPositions != value)
                {
                    _namedSpecialPositions = value;
                    OnPropertyChanged("NamedSpecialPositions");
                }
            }
        }
    }
}
