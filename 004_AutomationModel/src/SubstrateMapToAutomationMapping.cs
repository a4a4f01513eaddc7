/*
 * Links substrate maps, which are grids of per-cell bincodes with a tested flag, to a nested chain
 * of automation matrices, and plans which slot and bincode each test repeat handles. Initialize
 * must run first: it stores the slot numbers and bincode priorities, builds the matrix entries and
 * rejects a unit limit larger than the slots can hold. Each repeat then goes through
 * SetCurrentRepeatNr, which sets the current slot and bincode, and SetSubstrateMapForSlotnumber,
 * which validates and stores the slot's map and programs matrix locations for matching untested
 * cells. CountBins marks tested cells in the stored maps, and the counters feed CheckCount,
 * CheckTotalTestCount and the unload decision.
 */
namespace AutomationModel
{
    using AutomationModel.Entries;
    using AutomationModel.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using WELRORA.SecsGemUsingFabLink;
    using WELRORA.SigmaInterfaces;

    /// <summary>
    /// Map substrate map entries to available matrices
    /// </summary>
    public class SubstrateMapToAutomationMapping
    {

        /// <summary>
        /// Prepare all matrices
        /// </summary>
        /// <param name="indexedAutomation"></param>
        /// <param name="slotNumbers"></param>
        /// <param name="bincodePriorities"></param>
        /// <param name="testerBincode"></param>
        /// <param name="skippedBincode"></param>
        /// <param name="maxNrOfUnitsToTest"></param>
        /// <param name="priorityFirst"></param>
        /// <param name="matrixSelectionMode"></param>
        public void Initialize(IndexedAutomation indexedAutomation, 
            List<int> slotNumbers, List<char> bincodePriorities, 
            char? testerBincode, char? skippedBincode, 
            int maxNrOfUnitsToTest, bool priorityFirst,
            int matrixSelectionMode)
        {
            // Clears the stored maps and counters, but the current slot, bincode and repeat number
            // from any earlier run remain until SetCurrentRepeatNr sets them.
            _maxNrOfUnitsToTest = maxNrOfUnitsToTest;
            _countedNrOfBins = 0;
            _countedTestBins = 0;
            _slotNumbers = slotNumbers;
            _slotNumbersWithSubstrateMapData.Clear();
            _indexedMatrixEntries = IndexedAutomationHelpers.MatricesFromIndexedAutomation(indexedAutomation, matrixSelectionMode);
            _bincodePriorities = bincodePriorities;
            _testedBincode = testerBincode;
            _skippedBincode = skippedBincode;
            _priorityFirst = priorityFirst;
            _matrixSelectionMode = matrixSelectionMode;
            // Throws TargetNotMetSecsGemException here, before any repeat starts, when the unit
            // limit exceeds the bins of all slots.
            VerifyMaxNumberOfUnitsWithMatrixStructure();
        }

        /// <summary>
        /// Check to see if a substrate map has been set for the current slotnumber
        /// </summary>
        /// <returns></returns>
        public bool SetSubstrateMapForSlotnumber(ISubstrateMapData substrateMapData)
        {
            if (substrateMapData != null)
            {
                // A map already accepted for the current slot takes precedence over the argument,
                // which is then ignored. This keeps the map's tested flags and bincodes when a
                // slot is loaded again.
                if (_slotNumbersWithSubstrateMapData.TryGetValue(_currentSlotNr, out var data) == true)
                {
                    SetupSubstrateMapMatrixForSlotnr(data);
                    return true;
                }
                else
                {
                    // Returns false without storing the map when there are no matrix entries; a
                    // size mismatch throws instead.
                    if (VerifySubstrateMapWithMatrix(substrateMapData))
                    {
                        _slotNumbersWithSubstrateMapData.Add(_currentSlotNr, substrateMapData);
                        SetupSubstrateMapMatrixForSlotnr(substrateMapData);
                        return true;
                    }
                }
            }
            return false;
        }

        public ISubstrateMapData SubstrateMapDataForSlotNr()
        {
            // Returns null when the current slot has no accepted map.
            if (_slotNumbersWithSubstrateMapData.TryGetValue(_currentSlotNr, out var data) == true)
            {
                return data;
            }
            return null;
        }

        /// <summary>
        /// Calculate number of repeats based on automation settings
        /// </summary>
        /// <returns></returns>
        public int GetNrRepeats()
        {
            // Every slot is paired with every priority; for example, 3 slots and 2 priorities give
            // 6 repeats.
            return _slotNumbers.Count * _bincodePriorities.Count;
        }
        
        /// <summary>
        /// Provide the slotnumber and bincode-priority configuration based on the repeat number
        /// </summary>
        /// <param name="repeatNr"></param>
        /// <returns></returns>
        public Tuple<int,char> GetSlotNumberAndPriorityFromRepeatNr(int repeatNr)
        {
            // Repeat numbers are 1-based, and any number above the total gives null.
            if (repeatNr <= GetNrRepeats())
            {
                if (_priorityFirst)
                {
                    // Priority first walks all slots with one bincode before moving to the next
                    // bincode. With slots [5,7,9] and priorities ['A','B'], repeat 4 gives
                    // ceiling(4/3) = 2, so 'B', and 4 % 3 = 1, so slot 5; a remainder of 0 selects
                    // the last slot.
                    int numberOfSlotNrs = _slotNumbers.Count;
                    int modValueForBincodeList = (int)Math.Ceiling((decimal)repeatNr / numberOfSlotNrs);
                    int modValueForSlotNrList = repeatNr % numberOfSlotNrs;
                    int slotNrIndex = (modValueForSlotNrList == 0) ? numberOfSlotNrs : modValueForSlotNrList;
                    int slotNr = _slotNumbers[slotNrIndex - 1];
                    char priority = _bincodePriorities[modValueForBincodeList - 1];
                    return OptimizeSlotnumberloadingForPriorityFirst(slotNr, priority,repeatNr);
                }
                else
                {
                    // Slot first finishes every bincode on one slot before moving on; here
                    // modValueForBincodeList indexes the slot list and slotNrIndex indexes the
                    // priority list. With the same lists, repeat 4 gives ceiling(4/2) = 2, so slot
                    // 7, and 4 % 2 = 0, so the last priority, 'B'.
                    int numberOfBincodes = _bincodePriorities.Count;
                    int modValueForBincodeList = (int)Math.Ceiling((decimal)repeatNr / numberOfBincodes);
                    int modValueForSlotNrList = repeatNr % numberOfBincodes;
                    int slotNrIndex = (modValueForSlotNrList == 0) ? numberOfBincodes : modValueForSlotNrList;
                    return new Tuple<int,char>(_slotNumbers[modValueForBincodeList - 1], _bincodePriorities[slotNrIndex-1]);
                }
            }
            return null;
        }

        /// <summary>
        /// Substrate map needs to be reported when the matrices are selected using the substrate map.
        /// </summary>
        /// <returns></returns>
        public bool SubstrateMapNeedsToBeReportedToHost()
        {
            // True only when the selection mode equals the UseSubstrateMap constant.
            if (_matrixSelectionMode == UseSubstrateMap)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With priority first, if the depth of bincode priority has been met, change to a new slotnumber
        /// </summary>
        /// <param name="slotNr"></param>
        /// <param name="priority"></param>
        /// <param name="repeatNr"></param>
        /// <returns></returns>
        private Tuple<int, char> OptimizeSlotnumberloadingForPriorityFirst(int slotNr, char priority, int repeatNr)
        {
            // The first pass over the slots is used exactly as computed, so each slot is visited
            // once before any optimizing.
            if (repeatNr <= _slotNumbers.Count)
            {
                return new Tuple<int, char>(slotNr, priority);
            }

            // If the current slot still has untested cells of this bincode, testing stays there
            // and no unload is needed. A current slot without a stored map yields null here, so
            // the test fails.
            var priorityCount = CountUntestedPrioritiesForSubstrateMap(new List<char>() { priority });
            if (priorityCount.FirstOrDefault(c => c.Item1 == _currentSlotNr)?.Item2 > 0)
            {
                return new Tuple<int, char>(_currentSlotNr, priority);
            }

            // Otherwise the slot with the most untested cells is chosen; when none is found, the
            // current slot is kept.
            var newslotNrAndBincode = GetSlotNrAndPriorityFromMaxCount(priority);
            if (newslotNrAndBincode == null)
            {
                return new Tuple<int, char>(_currentSlotNr, priority);
            }
            return newslotNrAndBincode;
        }

        private Tuple<int, char> GetSlotNrAndPriorityFromMaxCount(char priority)
        {
            Tuple<int, char> maxCount = null;

            // Without a current bincode there is no starting point, so the caller keeps the
            // current slot.
            if (_currentBinToTest == null)
            {
                return null;
            }

            // The search starts at whichever of the current bincode and the requested one comes
            // later in the priority list, so it never returns to an earlier bincode. An index of
            // -1, for a bincode not in the list, always loses to the other index.
            var currentPriorityIndex = _bincodePriorities.IndexOf(_currentBinToTest.Value);
            var calcPriorityIndex = _bincodePriorities.IndexOf(priority);
            for (int i = (currentPriorityIndex > calcPriorityIndex ? currentPriorityIndex : calcPriorityIndex) ; i < _bincodePriorities.Count;i++)
            {
                var bincode = _bincodePriorities[i];

                var priorityCount = CountUntestedPrioritiesForSubstrateMap(new List<char>() { bincode });
                // When no slot has map data yet, the count is taken as zero.
                var maxprioritycount = priorityCount.Count > 0 ? priorityCount.Max(c => c.Item2) : 0;

                // The first bincode with any untested cell in any mapped slot ends the search. Its
                // slot is the first entry, in dictionary enumeration order, that holds the highest
                // count.
                if (maxprioritycount > 0)
                {
                    maxCount = new Tuple<int, char>(priorityCount.FirstOrDefault(c => c.Item2 == maxprioritycount)?.Item1 ?? 0, bincode);
                    break;
                }
            }
            return maxCount;
        }

        private List<Tuple<int,int>> CountUntestedPrioritiesForSubstrateMap(List<char> priorities)
        {
            var result = new List<Tuple<int, int>>();
            // Only slots with an accepted map are counted, and the result holds one (slot, count)
            // pair per such slot.
            foreach (var mapEntry in _slotNumbersWithSubstrateMapData)
            {
                var substrateMap = mapEntry.Value;
                if (substrateMap != null)
                {
                    result.Add(new Tuple<int, int>(mapEntry.Key, CountUntestedPriorityForSubstrateMap(substrateMap, priorities)));
                }
            }
            return result;
        }

        private int CountUntestedPriorityForSubstrateMap(ISubstrateMapData substrateMapData, List<char> priorities)
        {
            var counter = 0;

            // Counts are summed over the given bincodes, so a bincode listed twice is counted
            // twice. Cells already tested are skipped, and CountBins also overwrites their
            // bincode.
            foreach (var priority in priorities)
            {
                for (int x = 0; x < substrateMapData.SubstrateMapSizeX; x++)
                {
                    for (int y = 0; y < substrateMapData.SubstrateMapSizeY; y++)
                    {
                        var bincodeData = substrateMapData.BincodeMatrix[x, y];
                        if (bincodeData.IsTested == false && bincodeData.Bincode == priority)
                        {
                            counter++;
                        }
                    }
                }
            }
            return counter;
        }

        /// <summary>
        /// Set the current repeat number which need to process
        /// </summary>
        /// <param name="repeatNr"></param>
        /// <returns></returns>
        public int SetCurrentRepeatNr(int repeatNr)
        {
            Tuple<int, char> result = GetSlotNumberAndPriorityFromRepeatNr(repeatNr);
            // For an out-of-range repeat, the current state is left unchanged and the previous
            // slot is returned.
            if(result != null)
            {
                _currentSlotNr = result.Item1;
                _currentBinToTest = result.Item2;
                _currentRepeatNr = repeatNr;
            }
            return _currentSlotNr;
        }

        /// <summary>
        /// Check to see if next repeat number requires unload/load to next slot nr
        /// </summary>
        /// <returns></returns>
        public bool DoesNextRepeatNrRequireUnload()
        {
            // Reaching the limit of scheduled bins forces an unload before any other check.
            if (CheckCount() == true)
            {
                return true;
            }

            // For priority-first runs this runs the same optimizing as SetCurrentRepeatNr, based
            // on the current slot, the current bincode and the map counts at this moment.
            var nextRequirement = GetSlotNumberAndPriorityFromRepeatNr(_currentRepeatNr + 1);
            
            // No next repeat means the run ends, which also requires an unload.
            if(nextRequirement == null)
            {
                return true;
            }

            if(nextRequirement.Item1 != _currentSlotNr)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get the current slot nr which is being used for testing
        /// </summary>
        /// <returns></returns>
        public int GetCurrentSlotNr()
        {
            return _currentSlotNr;
        }

        /// <summary>
        /// Get the current bincode to test
        /// </summary>
        /// <returns></returns>
        public char? GetCurrentBinToTest()
        {
            return _currentBinToTest;
        }

        /// <summary>
        /// Count all positions which are tested
        /// </summary>
        /// <param name="location"></param>
        public void CountBins(string location)
        {
            // A cell is counted only when the current slot has an accepted map and the location
            // resolves to a cell.
            if (_slotNumbersWithSubstrateMapData.TryGetValue(_currentSlotNr, out var substrateData))
            {
                Tuple<int, int> xy = MatrixLocationToSubstrateMapXY(location,
                    substrateData.SubstrateMapSizeX,
                    substrateData.SubstrateMapSizeY);

                if (xy != null)
                {
                    var bincodeData = substrateData.BincodeMatrix[xy.Item1, xy.Item2];
                    if (bincodeData.IsTested == false)
                    {
                        // The cell is marked tested and its bincode is replaced by the tester
                        // bincode, so it drops out of later priority counts. Because .Value is
                        // read, the tester bincode must be set in Initialize. A cell is counted
                        // only the first time it is hit.
                        bincodeData.IsTested = true;
                        bincodeData.Bincode = _testedBincode.Value;
                        _countedTestBins++;
                    }
                }
            }
        }
        
        public bool CheckCount()
        {
            // Compares the number of cells scheduled onto matrices by
            // SetupSubstrateMapMatrixForSlotnr, not the number of cells tested, against the limit.
            return ((_countedNrOfBins >= _maxNrOfUnitsToTest));
        }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            // Leaves the stored maps, their tested flags and the current slot untouched.
            _countedNrOfBins = 0;
            _countedTestBins = 0;
        }

        public bool CheckTotalTestCount()
        {
            // Uses the cells actually marked tested through CountBins.
            return _countedTestBins >= _maxNrOfUnitsToTest;
        }

        public Tuple<int,int> SubstrateMapRowsColsFromMatrix()
        {
            if(_indexedMatrixEntries != null && _indexedMatrixEntries.Count > 0)
            {
                // Rows and columns multiply across all matrix levels: an outer 2x3 matrix over an
                // inner 4x5 matrix gives 8 rows and 15 columns. Returns null when there are no
                // matrix entries.
                var rows = 1;
                var columns = 1;

                foreach (var indexedEntry in _indexedMatrixEntries)
                {
                    if( indexedEntry.Value.Item is MatrixElementEntry matrixElementEntry)
                    {
                        if (matrixElementEntry.Matrix is MatrixEntry matrix)
                        {
                            rows *= matrix.NrRows;
                            columns *= matrix.NrColumns;
                        }                        
                    }
                }
                return new Tuple<int, int>(rows, columns);
            }
            return null;
        }

        public void AutomationFinishedChecks(IRemoteHost remoteHost)
        {
            if (_matrixSelectionMode == UseSubstrateMap)
            {
                // Int32.MaxValue means there is no unit limit, so no target check applies. A
                // report is sent only in substrate-map mode, when the scheduled count stayed below
                // the limit and a host is given.
                if (_maxNrOfUnitsToTest != Int32.MaxValue)
                {
                    if (CheckCount() == false)
                    {
                        if (remoteHost != null)
                        {
                            remoteHost.ReportException(
                                new TargetNotMetSecsGemException(
                                    $"Automation finished. Target cannot be met. Max number of units '{_maxNrOfUnitsToTest}' is larger than the total number of bins '{_countedTestBins}' tested.",
                                    AutomationApplicationErrors.TargetMaximumNumberOfUnitsCannotBeMet));
                        }
                    }
                }
            }
        }

        private bool VerifySubstrateMapWithMatrix(ISubstrateMapData substrateMapData)
        {
            if (_indexedMatrixEntries != null && _indexedMatrixEntries.Count > 0)
            {
                var rows = 1;
                var columns = 1;

                foreach (var indexedEntry in _indexedMatrixEntries)
                {
                    if (indexedEntry.Value.Item is MatrixElementEntry matrixElementEntry)
                    {
                        if (matrixElementEntry.Matrix is MatrixEntry matrix)
                        {
                            rows *= matrix.NrRows;
                            columns *= matrix.NrColumns;
                        }
                    }
                }

                // Map X must equal the total column count and map Y the total row count, which
                // keeps the integer divisions in the coordinate conversions exact.
                if (substrateMapData.SubstrateMapSizeX != columns || substrateMapData.SubstrateMapSizeY != rows)
                {
                    throw new SubstrateMapCannotBeHandledSecsGemException(
                        $"Substrate map data does not match matrix structure. Substrate map uses matrix of {substrateMapData.SubstrateMapSizeX}x{substrateMapData.SubstrateMapSizeY}, matrix structure available {columns}x{rows}",
                        AutomationApplicationErrors.SubstrateMapCannotBeHandled);
                }   
                return true;
            }
            return false;
        }

        private void VerifyMaxNumberOfUnitsWithMatrixStructure()
        {
            if (_maxNrOfUnitsToTest != Int32.MaxValue)
            {
                // Capacity per slot is the product of rows times columns over all levels. For
                // example, 2x3 over 4x5 gives 120 bins, so 3 slots hold 360 and a limit of 400
                // throws.
                var bins = 1;
                foreach (var indexedEntry in _indexedMatrixEntries)
                {
                    if (indexedEntry.Value.Item is MatrixElementEntry matrixElementEntry)
                    {
                        if (matrixElementEntry.Matrix is MatrixEntry matrix)
                        {
                            bins *= matrix.NrRows * matrix.NrColumns;
                        }
                    }
                }
                var totalBins = _slotNumbers.Count * bins;

                if (_maxNrOfUnitsToTest != Int32.MaxValue && _maxNrOfUnitsToTest > totalBins)
                {
                    throw new TargetNotMetSecsGemException(
                        $"Target cannot be met. Max number of units '{_maxNrOfUnitsToTest}' is larger then the total number of bins in the available slot numbers, total number of bins is: '{totalBins}', available slot numbers: {_slotNumbers.Count}. Select additional slots for testing or adjust the maximum number of units.",
                        AutomationApplicationErrors.TargetMaximumNumberOfUnitsCannotBeMet);
                }
            }
        }

        private Tuple<int, int> MatrixLocationToSubstrateMapXY(string location, int substrateMapSizeX, int substrateMapSizeY)
        {
            // The location is a '|'-separated list in which each matrix name must be followed by
            // its cell X and Y. Empty pieces are dropped, and a location with no pieces gives
            // null.
            var locationParts = location.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            if (locationParts.Length > 0)
            {
                int resultX = 0;
                int resultY = 0;
                int offsetX = substrateMapSizeX;
                int offsetY = substrateMapSizeY;

                foreach (var indexedEntry in _indexedMatrixEntries)
                {
                    if (indexedEntry.Value.Item is MatrixElementEntry matrixElementEntry)
                    {
                        if (matrixElementEntry.Matrix is MatrixEntry matrix)
                        {
                            // locationParts_i tracks the position of locationPart so that the two
                            // values after a matching name can be read.
                            int locationParts_i = 0;
                            foreach (string locationPart in locationParts)
                            {
                                if (locationPart == matrix.Name)
                                {
                                    if (int.TryParse(locationParts[locationParts_i + 1], out int matrixCellX))
                                    {
                                        if (int.TryParse(locationParts[locationParts_i + 2], out int matrixCellY))
                                        {
                                            var nrColumns = matrix.NrColumns;
                                            var nrRows = matrix.NrRows;

                                            // Each level divides the span left by the outer levels
                                            // by its own cell count and adds the cell offset. On a
                                            // map 15 wide, an outer 3-column matrix gives span 5,
                                            // so cell 2 adds 10; an inner 5-column matrix gives
                                            // span 1, so cell 3 adds 3, for X = 13. A level whose
                                            // values do not parse is skipped without narrowing the
                                            // span.
                                            int displayX = offsetX / nrColumns;
                                            int displayY = offsetY / nrRows;

                                            resultX += displayX * matrixCellX;
                                            resultY += displayY * matrixCellY;

                                            offsetX = displayX;
                                            offsetY = displayY;
                                        }
                                    }
                                }
                                locationParts_i++;
                            }
                        }
                    }
                }

                // A location that names no known matrix gives (0, 0).
                return new Tuple<int, int>(resultX, resultY);
            }
            return null;
        }

        /// <summary>
        /// Inverse conversion: at each level, the coordinate divided by the level's span gives the
        /// cell, and the remainder passes on to the next level. For X = 13 on a 15-wide map, span 5
        /// gives cell 2 with remainder 3, then span 1 gives cell 3.
        /// </summary>
        private void MapSubstrateMapXYToMatrices(int substrateMapX, int substrateMapY, ISubstrateMapData substrateMapData)
        {
            int offsetX = substrateMapData.SubstrateMapSizeX;
            int offsetY = substrateMapData.SubstrateMapSizeY;

            int resultX = substrateMapX;
            int resultY = substrateMapY;
            
            foreach (var indexedEntry in _indexedMatrixEntries)
            {
                if (indexedEntry.Value.Item is MatrixElementEntry matrixElementEntry)
                {
                    if (matrixElementEntry.Matrix is MatrixEntry matrix)
                    {
                        var nrColumns = matrix.NrColumns;
                        var nrRows = matrix.NrRows;

                        int displayX = offsetX / nrColumns;
                        int displayY = offsetY / nrRows;

                        int matrixX = resultX / displayX;
                        int matrixY = resultY / displayY;

                        resultX -= matrixX * displayX;
                        resultY -= matrixY * displayY;

                        Trace.WriteLine($"Substrate map (x,y) {substrateMapX},{substrateMapY} is remapped to matrix '{matrix.Description}' with (x,y) {matrixX},{matrixY}");

                        // Each level's active cell is set first, and the resulting
                        // cell-and-postfix value is then passed to SetRemoteControlledLocation on
                        // its element.
                        matrix.CurrentActiveColumn = matrixX;
                        matrix.CurrentActiveRow = matrixY;
                        matrixElementEntry.SetRemoteControlledLocation(matrix.GetCurrentCellAndMatrixPostfix());

                        offsetX = displayX;
                        offsetY = displayY;
                    }
                }
            }
        }

        private void SetupSubstrateMapMatrixForSlotnr(ISubstrateMapData substrateMapData)
        {
            // Nothing is programmed when there are no bincode priorities.
            if(_bincodePriorities != null && _bincodePriorities.Count > 0)
            {
                bool substrateMatricesExists = false;
                foreach (var indexedEntry in _indexedMatrixEntries)
                {
                    if (indexedEntry.Value.Item is MatrixElementEntry matrixElementEntry)
                    {
                        if (matrixElementEntry.Matrix is MatrixEntry matrix)
                        {
                            // Only matrices whose element row or column uses the UseSubstrateMap
                            // marker are reset, clearing their earlier remote-controlled and
                            // matrix locations before the new slot's cells are applied.
                            if (matrixElementEntry.Row == UseSubstrateMap || matrixElementEntry.Column == UseSubstrateMap)
                            {
                                matrix.ResetRemoteControlledLocations();
                                matrix.ResetMatrixLocations();

                                substrateMatricesExists = true;
                            }
                        }
                    }
                }

                // Cells are scanned column by column (x outer, y inner), so when a limit applies
                // the earliest columns are scheduled first.
                if (substrateMatricesExists)
                {
                    for (int x = 0; x < substrateMapData.SubstrateMapSizeX; x++)
                    {
                        for (int y = 0; y < substrateMapData.SubstrateMapSizeY; y++)
                        {
                            var bincodeData = substrateMapData.BincodeMatrix[x, y];
                            if (bincodeData.IsTested == false)
                            {
                                var bincode = bincodeData.Bincode;
                                // Only untested cells of the current bincode are scheduled.
                                // _countedNrOfBins is not reset between slots, so the limit covers
                                // all slots together until Reset or Initialize.
                                if (bincode == _currentBinToTest && _countedNrOfBins < _maxNrOfUnitsToTest)
                                {
                                    MapSubstrateMapXYToMatrices(x, y, substrateMapData);
                                    _countedNrOfBins++;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The same value marks both the substrate-map selection mode and a matrix element row or
        /// column that the map drives.
        /// </summary>
        const int UseSubstrateMap = -4;
        Dictionary<int, IndexedAutomationEntry> _indexedMatrixEntries;
        /// <summary>
        /// Holds one accepted map per slot, kept until Initialize; it carries the tested flags that
        /// CountBins updates.
        /// </summary>
        Dictionary<int, ISubstrateMapData> _slotNumbersWithSubstrateMapData = new Dictionary<int, ISubstrateMapData>();
        int _maxNrOfUnitsToTest;
        /// <summary>
        /// Counts cells scheduled onto matrices, which CheckCount compares with the limit.
        /// </summary>
        int _countedNrOfBins;
        /// <summary>
        /// Counts cells marked tested by CountBins, which CheckTotalTestCount compares with the
        /// limit.
        /// </summary>
        int _countedTestBins;
        List<int> _slotNumbers;
        List<char> _bincodePriorities;
        char? _testedBincode;
        char? _skippedBincode;
        /// <summary>
        /// Set by SetCurrentRepeatNr together with _currentSlotNr; read by the scheduling and by
        /// the optimizing search.
        /// </summary>
        char? _currentBinToTest;
        int _currentSlotNr;
        int _currentRepeatNr;
        bool _priorityFirst;
        int _matrixSelectionMode;
    }
}
