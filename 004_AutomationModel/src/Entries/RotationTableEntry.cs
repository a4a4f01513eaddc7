/*
 * Automation step that turns the tester's rotating table to a stored angle in degrees. Execution
 * is skipped when the tester has no rotating table, and the setter raises PropertyChanged only on
 * a real change.
 */
using System;
using System.Xml.Serialization;
using System.Threading.Tasks;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;

namespace AutomationModel.Entries
{
    [Serializable]
    public class RotationTableEntry : AutomationEntry
    {
		private double _postionInDegrees;
        
        [XmlIgnore]
        public override string TypeName => Resources.Rotation_table;

		[XmlIgnore]
		public override bool SupportEditAction => true;

		public double PositionInDegrees
		{
			get { return _postionInDegrees; }
			set 
			{ 
				if (_postionInDegrees != value)
				{
					_postionInDegrees = value; 
					OnPropertyChanged(nameof(PositionInDegrees)); 
				}
			}
		}

		public RotationTableEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.RotationTable;
        }

        public override Task ExecuteAsync(IndexedAutomationEntry indexedEntry, bool useSafeZHeight = true, bool error = false)
        {
            var tester = GetTester();
            if(tester.RotatingTable != null)
                tester.RotatingTable.MoveTo(PositionInDegrees);

            return Task.CompletedTask;
        }

        public override string ToString()
        {
			// Converts the stored degree value through the user's angle-unit preference and
			// appends that preset's unit label, so the number shown may be in a unit other than
			// degrees.
			var text = new FormatterAngleToUserPreference().Convert(PositionInDegrees, typeof(string), null, UnitAnglePreset.Culture);
			return $"Rotation table entry, {text} {UnitAnglePreset.UnitInBrackets}"; 
        }
    }
}
