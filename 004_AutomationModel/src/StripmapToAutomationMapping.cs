using AutomationModel.Entries;
using AutomationModel.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
	/// <summary>
	/// Maps bin codes from a per-slot stripmap onto the nested matrices, one slot and one bin-code
	/// priority per repeat. Two counters run side by side: bins queued for test and bins actually
	/// marked tested.
	/// </summary>
	public class StripmapToAutomationMapping
	{
		#region FIELDS
		Dictionary<int, IndexedAutomationEntry> _indexedMatrixEntries;
		Dictionary<int, IStripmapData> _slotNumbersWithStripmapData = new Dictionary<int, IStripmapData>();
		int _maxNrOfUnitsToTest;
		int _countedNrOfBins;
		int _countedTestBins;
		int _matrixSelectionMode;
		List<char> _bincodePriorities;

		List<int> _slotNumbers;
		char? _testedBincode;
		char? _skippedBincode;

		char? _currentBinToTest;
		int _currentSlotnr;
		int _currentRepeatNr;
		bool _priorityFirst;
		#endregion

		#region PUBLIC METHODS
		/// <summary>
		/// Initialize the Mapping class, containing all we need to process stripmap data
		/// with respect to the automation. Run before AP4.0 selection recipe is started
		/// </summary>
		/// <param name="indexedAutomation"></param>
		/// <param name="slotNumbers"></param>
		/// <param name="bincodePriorities"></param>
		/// <param name="testerBincode"></param>
		/// <param name="skippedBincode"></param>
		/// <param name="maxNrOfUnitsToTest"></param>
		/// <param name="priorityFirst"></param>
		/// <param name="matrixSelectionMode"></param>
		public void Initialize(IndexedAutomation indexedAutomation, List<int> slotNumbers, List<char> bincodePriorities,
			char? testerBincode, char? skippedBincode, int maxNrOfUnitsToTest, bool priorityFirst, int matrixSelectionMode)
		{
			_maxNrOfUnitsToTest = maxNrOfUnitsToTest;
			_countedNrOfBins = 0;
			_countedTestBins = 0;
			_slotNumbers = slotNumbers;
			_slotNumbersWithStripmapData.Clear();
			//create column,row combination from matrix dimensions and nr of sides
			_indexedMatrixEntries = IndexedAutomationHelpers.MatricesFromIndexedAutomation(indexedAutomation, matrixSelectionMode);

			_bincodePriorities = bincodePriorities;
			_testedBincode = testerBincode;
			_skippedBincode = skippedBincode;
			_priorityFirst = priorityFirst;
			_matrixSelectionMode = matrixSelectionMode;
			// Runs last because it needs both the slot list and the matrix entries set above; it
			// throws when the unit limit exceeds slots times cells.
			VerifyMaxNumberOfUnitsWithMatrixStructure();
		}

		public bool SetStripmapForSlotnumber(IStripmapData stripmapData)
		{
			//check slot nr, store in the correct stripmapdata object for each slot
			if (stripmapData == null)
			{
				return false;
			}
			// A slot seen before keeps its first stripmap, so tested flags carry over and the
			// passed-in data is ignored.
			if (_slotNumbersWithStripmapData.TryGetValue(_currentSlotnr, out var currentStripmapData))
			{
				//on a new stripmap, this will check for _testedBincode counter to set to false
				//bincodes are always not tested when a new wafer is checked and stripmap is received.
				SetupStripmapMatrixForSlotnr(currentStripmapData);
				return true;
				//stripmap already exists
			}
			// Throws when the sizes differ, and returns false only when no matrix entries exist.
			if (VerifyStripmapWithMatrix(stripmapData))
			{
				//first time this slotnr was tested
				_slotNumbersWithStripmapData.Add(_currentSlotnr, stripmapData);
				//on a new stripmap, this will check for _testedBincode counter to set to false
				//bincodes are always not tested when a new wafer is checked and stripmap is received.
				SetupStripmapMatrixForSlotnr(stripmapData);
				return true;
			}

			return false;
		}

		public IStripmapData StripmapDataForSlotNr()
		{
			if (_slotNumbersWithStripmapData.TryGetValue(_currentSlotnr, out var currentStripmapData))
			{
				return currentStripmapData;
			}
			return null;
		}

		public int GetNrRepeats()
		{
			// Repeats cover every slot and priority pair, for example 3 slots and 2 priorities
			// give 6 repeats.
			return _slotNumbers.Count * _bincodePriorities.Count;
		}

		/// <summary>
		/// repeatNr is 1-based, and anything above GetNrRepeats() gives null; 0 or a negative value
		/// would index before the start of the lists.
		/// </summary>
		public Tuple<int, char> GetSlotNumberAndPriorityFromRepeatNr(int repeatNr)
		{
			if (repeatNr <= GetNrRepeats())
			{
				if (_priorityFirst)
				{
					int nrSlotnrs = _slotNumbers.Count;
					// Priority first: with 3 slots, repeats 1..3 use priority 1 and repeats 4..6
					// use priority 2, while the slot cycles 1,2,3,1,2,3 by the modulo below.
					int priorityIndex = (int)(Math.Ceiling((decimal)repeatNr / nrSlotnrs));
					int slotIndex = repeatNr % nrSlotnrs;
					// A remainder of 0 means the last slot of the block, not slot 0.
					slotIndex = (slotIndex == 0) ? nrSlotnrs : slotIndex;
					int slotnr = _slotNumbers[slotIndex - 1];
					char priority = _bincodePriorities[priorityIndex - 1];
					return OptimizeSlotnumberloadingForPriorityFirst(slotnr, priority, repeatNr);
				}
				int nrBincodePriorities = _bincodePriorities.Count;

				// Slot first: with 2 priorities, repeats 1,2 use slot 1 and repeats 3,4 use slot
				// 2, while the priority alternates.
				int slotIndexStripFirst = (int)(Math.Ceiling((decimal)repeatNr / nrBincodePriorities));
				int priorityIndexStripFirst = repeatNr % nrBincodePriorities;
				priorityIndexStripFirst = (priorityIndexStripFirst == 0) ? nrBincodePriorities : priorityIndexStripFirst;
				return new Tuple<int, char>(_slotNumbers[slotIndexStripFirst - 1], _bincodePriorities[priorityIndexStripFirst - 1]);
			}
			return null;
		}

		public bool StripmapNeedsToBeReportedToHost()
		{
			if (_matrixSelectionMode == MatrixConstants.ControlledByStripmap)
			{
				return true;
			}
			return false;
		}
		#endregion
		#region PRIVATE METHODS
		/// <summary>
		/// From the second block on, the loaded slot is kept while it still has untested bins of
		/// this priority, which saves an unload. Otherwise the slot with the most untested bins of
		/// the best priority still left is chosen.
		/// </summary>
		private Tuple<int, char> OptimizeSlotnumberloadingForPriorityFirst(int slotNr, char priority, int repeatNr)
		{
			// The first pass over the slots has no stripmaps to count yet, so the plain rotation
			// is used.
			if (repeatNr <= _slotNumbers.Count)
			{
				return new Tuple<int, char>(slotNr, priority);
			}
			var currentBinIsFoundCurrentSlotnrCount = CountUntestedPrioritiesForStripmaps(new List<char>() { priority });
			var currentSlotNrCount = currentBinIsFoundCurrentSlotnrCount.FirstOrDefault(c => c.Item1 == _currentSlotnr);
			// FirstOrDefault gives null when the current slot has no stripmap stored, and reading
			// Item2 on it then throws.
			if (currentSlotNrCount.Item2 > 0)
			{
				return new Tuple<int, char>(_currentSlotnr, priority);
			}

			var newSlotNumberAndPriority = GetSlotNrAndPriorityFromMaxCount(priority);

			if (newSlotNumberAndPriority == null)
			{
				//will apparently stay since we can not find a slotnr with the priority left...
				return new Tuple<int, char>(_currentSlotnr, priority);
			}
			return newSlotNumberAndPriority;
		}

		//get other higher or equal priority in matrix for other slot numbers and get best theoretical count from that, and get correct SlotNr for that
		private Tuple<int, char> GetSlotNrAndPriorityFromMaxCount(char priority)
		{
			Tuple<int, char> result = null;

			//get max out of _currentBin and the new priority 
			var currentIndex = _bincodePriorities.IndexOf(_currentBinToTest.Value);
			var newIndex = _bincodePriorities.IndexOf(priority);

			var maxIndex = currentIndex > newIndex ? currentIndex : newIndex;

			for (int bincodePrioIndex = maxIndex; bincodePrioIndex < _bincodePriorities.Count; bincodePrioIndex++)
			{
				var newBincode = _bincodePriorities[bincodePrioIndex];
				var theoreticalMax = CountUntestedPrioritiesForStripmaps(new List<char>() { newBincode });
				// Max throws on an empty sequence, which happens when no stripmap has been stored
				// yet.
				var maxPriorityCount = theoreticalMax.Max(c => c.Item2);
				if (maxPriorityCount > 0)
				{
					result = new Tuple<int, char>(theoreticalMax.FirstOrDefault(c => c.Item2 == maxPriorityCount).Item1, newBincode);
					break;
				}
			}
			//if there is no higher priority, we have to load another slotnr of the same priority
			//so that is the default
			return result;
		}

		private List<Tuple<int, int>> CountUntestedPrioritiesForStripmaps(List<char> priorities)
		{
			//list of slot nrs for priorities
			List<Tuple<int, int>> slotnrPriorityCounts = new List<Tuple<int, int>>();
			foreach (var stripmapForSlotEntries in _slotNumbersWithStripmapData)
			{

				var stripmapData = stripmapForSlotEntries.Value;
				if (stripmapData != null)
				{
					var counter = CountUntestedPriorityForStripmap(stripmapData, priorities);

					slotnrPriorityCounts.Add(new Tuple<int, int>(stripmapForSlotEntries.Key, counter));
				}
			}
			return slotnrPriorityCounts;
		}

		/// <summary>
		/// Counts untested cells whose bin code equals each priority, so a priority listed twice is
		/// counted twice.
		/// </summary>
		private int CountUntestedPriorityForStripmap(IStripmapData stripmapData, List<char> priorities)
		{
			int sum = 0;
			foreach (char priority in priorities)
			{
				for (int cnt = 0; cnt < stripmapData.StripmapSizeX; cnt++)
				{
					for (int cnt2 = 0; cnt2 < stripmapData.StripmapSizeY; cnt2++)
					{
						var bin = stripmapData.BincodeMatrix[cnt, cnt2];

						if (bin.IsTested == false && bin.Bincode == priority)
						{
							sum++;
						}
					}
				}
			}
			return sum;
		}

		public int SetCurrentRepeatNr(int repeatNr)
		{
			var slotnrAndPriority = GetSlotNumberAndPriorityFromRepeatNr(repeatNr);
			if (slotnrAndPriority != null)
			{
				_currentSlotnr = slotnrAndPriority.Item1;
				_currentBinToTest = slotnrAndPriority.Item2;
				_currentRepeatNr = repeatNr;
			}

			// An out-of-range repeat leaves the previous slot and bin in place.
			return _currentSlotnr;
		}

		public bool DoesNextRepeatNrRequireUnload()
		{
			//When counter is maximum, we request to unload directly
			if (CheckCount())
			{
				return true;
			}
			// An unload is needed when the limit is reached, when the repeats run out, or when the
			// next repeat moves to another slot.
			Tuple<int, char> nextSlotnrAndPriority = GetSlotNumberAndPriorityFromRepeatNr(this._currentRepeatNr + 1);
			if ((nextSlotnrAndPriority == null) || (nextSlotnrAndPriority.Item1 != this._currentSlotnr))
			{
				return true;
			}
			return false;
		}

		public int GetCurrentSlotNr()
		{
			return _currentSlotnr;
		}

		public char? GetCurrentBinToTest()
		{
			return _currentBinToTest;
		}

		/// <summary>
		/// location is a '|'-separated path of name, column and row triples. The cell is marked
		/// tested and its bin code is overwritten, so it is never counted or selected again.
		/// </summary>
		public void CountBins(string location)
		{
			if (_slotNumbersWithStripmapData.TryGetValue(_currentSlotnr, out var currentStripmapData))
			{
				Tuple<int, int> xy = MatrixLocationToStripmapXY(location,
					currentStripmapData.StripmapSizeX, currentStripmapData.StripmapSizeY);

				if (xy != null)
				{
					var bincodeData = currentStripmapData.BincodeMatrix[xy.Item1, xy.Item2];
					if (bincodeData.IsTested == false)
					{
						bincodeData.IsTested = true;
						// Throws when the tested bin code passed to Initialize was null.
						bincodeData.Bincode = _testedBincode.Value;
						_countedTestBins++;
					}
				}
			}
		}

		public bool CheckCount()
		{
			// Compares the bins queued for test, not the bins actually tested; CheckTotalTestCount
			// compares the bins tested.
			return _countedNrOfBins >= _maxNrOfUnitsToTest;
		}

		public void Reset()
		{
			_countedNrOfBins = 0;
			_countedTestBins = 0;
		}

		public bool CheckTotalTestCount()
		{
			return _countedTestBins >= _maxNrOfUnitsToTest;
		}

		public Tuple<int, int> StripmapRowsColsFromMatrix()
		{
			if (_indexedMatrixEntries != null && _indexedMatrixEntries.Count > 0)
			{
				// Dimensions multiply across nesting levels, for example a 2x3 matrix inside a 4x5
				// one gives 8 rows and 15 columns.
				int nrRows = 1;
				int nrCols = 1;
				foreach (var indexedEntry in _indexedMatrixEntries)
				{
					var element = indexedEntry.Value.Item as MatrixElementEntry;
					if (element != null)
					{
						var matrix = element.Matrix;
						if (matrix != null)
						{
							nrRows *= matrix.NrRows;
							nrCols *= matrix.NrColumns;
						}
					}
				}
				return new Tuple<int, int>(nrRows, nrCols);
			}
			return null;
		}
		/// <summary>
		/// Run at the end of a automation STD, sequence or DLL to see if the automaion can still be completed
		/// and report an error if it cannot
		/// </summary>
		/// <param name="remoteHost"></param>
		public void AutomationFinishedChecks(IRemoteHost remoteHost)
		{
			if (_matrixSelectionMode == MatrixConstants.ControlledByStripmap
				&& _maxNrOfUnitsToTest != int.MaxValue
				&& !CheckCount() && remoteHost != null)
			{
				remoteHost.ReportException(new TargetNotMetSecsGemException(
					string.Format("Automation finished. Target cannot be met. " +
					"Max number of units '{0}' is larger than the total number of bins '{1}' tested.",
					_maxNrOfUnitsToTest, _countedTestBins),
					AutomationApplicationErrors.TargetMaximumNumberOfUnitsCannotBeMet));
			}
		}

		/// <summary>
		/// For both automation and the Stripmap DLL, we used to use 
		/// the stripmap data dimensions to check if there are enough row and columns for it.
		/// Now we base our assumption on the Matrix structure for automation.
		/// The stripmap can still internally use KOR or probecard or whatever other structure is necessary
		/// </summary>
		/// <param name="stripmapData"></param>
		/// <returns></returns>
		private bool VerifyStripmapWithMatrix(IStripmapData stripmapData)
		{
			if (_indexedMatrixEntries != null && _indexedMatrixEntries.Count > 0)
			{
				int nrRows = 1;
				int nrCols = 1;
				foreach (var indexedEntry in _indexedMatrixEntries)
				{
					var element = indexedEntry.Value.Item as MatrixElementEntry;
					if (element != null)
					{
						var matrix = element.Matrix;
						if (matrix != null)
						{
							nrRows *= matrix.NrRows;
							nrCols *= matrix.NrColumns;
						}
					}
				}
				// X is matched against the columns and Y against the rows.
				if (stripmapData.StripmapSizeX == nrCols
					&& stripmapData.StripmapSizeY == nrRows)
				{
					return true;
				}
				throw new StripmapCannonBeHandledSecsGemException(
					string.Format("Stripmap data does not match matrix structure. " +
					"Stripmap uses matrix of {0}x{1}, matrix structure available {2}x{3}",
					stripmapData.StripmapSizeX, stripmapData.StripmapSizeY, nrCols, nrRows),
					AutomationApplicationErrors.StripmapCannotBeHandled);
			}
			return false;
		}

		private void VerifyMaxNumberOfUnitsWithMatrixStructure()
		{
			int nrMatrixEntries = 1;
			foreach (var indexedEntry in _indexedMatrixEntries)
			{
				var element = indexedEntry.Value.Item as MatrixElementEntry;
				if (element != null)
				{
					var matrix = element.Matrix;
					if (matrix != null)
					{
						nrMatrixEntries *= matrix.NrRows * matrix.NrColumns;
					}
				}
			}
			// For example, 2 slots and nested 2x2 and 3x3 matrices give 2*36 = 72 units.
			int nrOfAutomationUnits = _slotNumbers.Count * nrMatrixEntries;
			if (_maxNrOfUnitsToTest != int.MaxValue
				&& _maxNrOfUnitsToTest > nrOfAutomationUnits)
			{
				throw new TargetNotMetSecsGemException(
					string.Format("Target cannot be met. Max number of units '{0}' is larger then the total number of bins in the available slot numbers, " +
					"total number of bins is: '{1}', available slot numbers: {2}. Select additional slots for testing or adjust the maximum number of units.",
					_maxNrOfUnitsToTest, nrOfAutomationUnits, _slotNumbers.Count),
					AutomationApplicationErrors.TargetMaximumNumberOfUnitsCannotBeMet);
			}
		}

		private Tuple<int, int> MatrixLocationToStripmapXY(string location, int stripSizeX, int stripSizeY)
		{
			var splitted = location.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
			if (splitted != null && splitted.Length > 0)
			{
				//create a stripmap x,y coordinate
				//splitted gives a list of 'Matrix name - x - y' items
				//that goes from the subordinate or higher in hierarchy, to the lowest.
				//dividing the size of the current matrix by the columns and rows in that matrix
				//gives us the partial needed for our stripmap coordinate based on the x,y values
				int stripX = 0, stripY = 0;
				int currentSizeX = stripSizeX, currentSizeY = stripSizeY;
				foreach (var matrixEntry in _indexedMatrixEntries)
				{
					var element = matrixEntry.Value.Item as MatrixElementEntry;
					if (element != null)
					{
						var matrix = element.Matrix;
						if (matrix != null)
						{
							int i = 0;
							foreach (var entry in splitted)
							{
								// The name is followed by its column and row, so a name in the
								// last two items makes splitted[i + 1] or [i + 2] go out of range.
								if (entry == matrix.Name && int.TryParse(splitted[i + 1], out int x) && int.TryParse(splitted[i + 2], out int y))
								{
									var matrixCols = matrix.NrColumns;
									var matrixRows = matrix.NrRows;
									// Each level splits the remaining span. For example, a strip
									// of 6 columns over 2 outer columns gives 3 per cell, so outer
									// x=1 with inner x=2 gives 3+2 = 5.
									var sizeX = currentSizeX / matrixCols;
									var sizeY = currentSizeY / matrixRows;
									stripX += (sizeX * x);
									stripY += (sizeY * y);
									currentSizeX = sizeX;
									currentSizeY = sizeY;
								}
								i++;
							}
						}
					}
				}

				return new Tuple<int, int>(stripX, stripY);
			}
			return null;
		}

		//convert stripmap x y coordinate to a matrix by their dimensions
		private void MapStripmapXYToMatrices(int stripmapX, int stripmapY, IStripmapData stripmapData)
		{
			// Need to convert stripmap coordinates to matrix indexes
			// the "left" matrix is the matrix with the highest columns x rows
			int stripSizeX = stripmapData.StripmapSizeX;
			int stripSizeY = stripmapData.StripmapSizeY;

			int newStripX = stripmapX;
			int newStripY = stripmapY;
			foreach (var indexedEntry in _indexedMatrixEntries)
			{
				var element = indexedEntry.Value.Item as MatrixElementEntry;
				if (element != null)
				{
					var matrix = element.Matrix;
					if (matrix != null)
					{
						var nrColumns = matrix.NrColumns;
						var nrRows = matrix.NrRows;
						// This is the inverse of MatrixLocationToStripmapXY. For example, X=5 with
						// 6 columns over 2 gives 5/3 = 1, remainder 2, and the remainder passes to
						// the next level.
						var nextSizeX = stripSizeX / nrColumns;
						var nextSizeY = stripSizeY / nrRows;
						int x = newStripX / nextSizeX;
						int y = newStripY / nextSizeY;
						newStripX = newStripX - (x * nextSizeX);
						newStripY = newStripY - (y * nextSizeY);
						Trace.WriteLine(string.Format("Stripmap (x,y) {0},{1} is remapped to matrix '{2}' with (x,y) {3},{4}",
							stripmapX, stripmapY, matrix.Description, x, y));
						matrix.CurrentActiveColumn = x;
						matrix.CurrentActiveRow = y;
						// The location must be stored while CurrentActiveColumn and
						// CurrentActiveRow hold this cell.
						element.SetRemoteControlledLocation(matrix.GetCurrentCellAndMatrixPostfix());
						stripSizeX = nextSizeX;
						stripSizeY = nextSizeY;
					}
				}
			}
		}

		private void SetupStripmapMatrixForSlotnr(IStripmapData stripmapData)
		{
			if (_bincodePriorities != null && _bincodePriorities.Count > 0)
			{
				bool controlledByStripmap = false;
				foreach (var indexedEntry in _indexedMatrixEntries)
				{
					var element = indexedEntry.Value.Item as MatrixElementEntry;
					if (element != null)
					{
						var matrix = element.Matrix;
						if (matrix != null)
						{
							if (element.Row == MatrixConstants.ControlledByStripmap
								|| element.Column == MatrixConstants.ControlledByStripmap)
							{
								//important: reset remote controlled locations!
								//otherwise all locations will be 
								//cumulative instead of one wafer at a time
								matrix.ResetRemoteControlledLocations();
								matrix.ResetMatrixLocations();
								controlledByStripmap = true;
							}
						}
					}
				}
				if (controlledByStripmap)
				{
					// Queues every untested cell with the current bin code until the unit limit is
					// reached, and the limit counts across slots until Reset.
					for (int x = 0; x < stripmapData.StripmapSizeX; x++)
					{
						for (int y = 0; y < stripmapData.StripmapSizeY; y++)
						{
							var bincodeData = stripmapData.BincodeMatrix[x, y];
							if (bincodeData.IsTested == false && bincodeData.Bincode == _currentBinToTest && _countedNrOfBins < _maxNrOfUnitsToTest)
							{
								MapStripmapXYToMatrices(x, y, stripmapData);
								_countedNrOfBins++;
							}
						}
					}
				}
			}
		}
		#endregion
	}

	#region EXCEPTIONS
	public class StripmapCannonBeHandledSecsGemException : WELRORAApplicationException
	{
		const ErrorCategory errorCategory = ErrorCategory.SecsGem;
		const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Critical;

		public StripmapCannonBeHandledSecsGemException(string message, AutomationApplicationErrors error)
			: base(message, errorCategory, (int)error)
		{
			ErrorSeverity = defaultErrorSeverity;
		}

		public StripmapCannonBeHandledSecsGemException(string message, AutomationApplicationErrors error, Exception inner)
			: base(message, errorCategory, (int)error, inner)
		{
			ErrorSeverity = defaultErrorSeverity;
		}

		public override string Message
		{
			get
			{
				return string.Format("{0} Error {1}, {2}",
					ErrorCategory.ToString(), (AutomationApplicationErrors)ErrorNumber, base.Message);
			}
		}
	}

	public class AutomationEditOrRunWindowOpenException : RunAutomationException
	{
		public AutomationEditOrRunWindowOpenException(string message, AutomationApplicationErrors error) : base(message, error) { }
	}

	#endregion
}
