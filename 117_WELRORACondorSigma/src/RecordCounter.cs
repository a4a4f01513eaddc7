using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
	/// <summary>
	/// Number of records a query selects and the most that may be selected, shown under the query
	/// grid.
	/// </summary>
	public class RecordCounter : SimpleINotifyPropertyChangedImplementation
	{
		private int _currentRecords;
		private int _maximumRecords;

		public int CurrentRecords
		{
			get => _currentRecords;
			set
			{
				_currentRecords = value;
				OnPropertyChanged();
			}
		}

		public int MaximumRecords
		{
			get => _maximumRecords;
			set
			{
				_maximumRecords = value;
				OnPropertyChanged();
			}
		}
	}
}
