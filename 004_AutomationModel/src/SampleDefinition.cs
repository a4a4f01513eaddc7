namespace AutomationModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using WELRORA.CondorSigma;
    using WELRORA.SharedClasses;

    /// <summary>
    /// Stores a sample definition
    /// </summary>
    public class SampleDefinition : ISampleDefinition
    {
        
        private int? _locationX;
        private int? _locationY;
        private List<Models.SampleNumberMatrixLocationModel> _sampleNumberLocations = new List<Models.SampleNumberMatrixLocationModel>();

        /// <summary>
        ///     Sample Nr
        /// </summary>
        public int DefinitionNr { get; set; }

        /// <summary>
        ///     Flag (0/1) to indicate that the sample is no longer or is used
        /// </summary>
        public bool IsUsed;

        /// <summary>
        /// If true, grading will be automatically performed when automation is complete
        /// </summary>
        public bool PerformAutoGradingWhenClosed;

        /// <summary>
        /// If true, the picture run will be automatically performed when automation is complete
        /// </summary>
        public bool PerformPictureRunWhenClosed;
        /// <summary>
        /// This property holds the picture run information
        /// </summary>
        public Entries.PictureRunSettings PictureRunSettings;

        /// <summary>
        /// If true, the grading overview with shown when the automation is done
        /// </summary>
        public bool ShowGradingOverViewWhenClosed;

        /// <summary>
        ///     Default result code to use when unit is scrapped during automation testing
        /// </summary>
        public long? DefaultResultCodeNr { get; set; }

        /// <summary>
        /// True if the amount of units to be tested is constant (therefore automation will count the units, if not the maximum amount of units is Int32.Max and the testing is stopped by the PLC)
        /// </summary>
        public bool FixedSampleSize { get; set; }

        /// <summary>
        ///     Automation run will be offline (no interaction with PLC)
        /// </summary>
        public bool Offline;

        /// <summary>
        ///     Automation used for a fully automated test run with 1 press or a manual stop
        /// </summary>
        public bool FullAutomationRun;

        /// <summary>
        ///     User-given name of the sample run
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Total SampleSize in number of units of a fixed sample size run (number of bins or intensity measurements)
        /// </summary>
        public int SampleSize { get; set; }

        /// <summary>
        ///     Specification on the different force ranges that will be used on the product
        /// </summary>
        public IMethod Method { get; set; }

        /// <summary>
        ///     Optional force range to use
        /// </summary>
        public double? ForceRange { get; set; }

        /// <summary>
        ///     Optional Nr of Form to use
        /// </summary>
        public int? FormNr { get; set; }

        /// <summary>
        ///     Pre-fill form? (default, vertical sample run, or especially with forms with pattern as page)
        /// </summary>
        public bool PreFillForm { get; set; }

        /// <summary>
        ///     File with additional information about the sample definition, automatically opened/launched
        /// </summary>
        public string SampleDefinitionInformation;

        /// <summary>
        /// Contains the grading run settings
        /// </summary>
        public GradingRunSettings GradingRunForAutomation;

        /// <summary>
        /// Set X,Y location begin/end of column
        /// </summary>
        /// <param name="locationX"></param>
        /// <param name="locationY"></param>
        public void SetLocation(int? locationX, int locationY)
        {
            // The X value may be null while the Y value is always stored. HasLocation then reports
            // false until both are set.
            _locationX = locationX;
            _locationY = locationY;
        }

        /// <summary>
        /// Get the X,Y location
        /// </summary>
        /// <returns></returns>
        public Tuple<int?, int?> GetLocation()
        {
            return new Tuple<int?, int?>(_locationX, _locationY);
        }

        /// <summary>
        /// Check if there is a X,Y location
        /// </summary>
        /// <returns></returns>
        public bool HasLocation()
        {
            return _locationX.HasValue && _locationY.HasValue;
        }

        /// <summary>
        /// Appends a new sample number with its sequence counter at 0. Duplicate sample numbers are
        /// not rejected, and lookups by sample number always hit the first match.
        /// </summary>
        public void AddSampleNr(int sampleNr, int? locationX, int? locationY)
        {
            _sampleNumberLocations.Add(new Models.SampleNumberMatrixLocationModel()
            {
                SampleNr = sampleNr,
                LastSequenceNr = 0,
                LocationX = locationX,
                LocationY = locationY,
            });
        }

        /// <summary>
        /// Clear sample numbers
        /// </summary>
        public void ClearCurrentSampleNr()
        {
            if (_sampleNumberLocations.Count > 0)
            {
                if (_locationX.HasValue && _locationY.HasValue)
                {
                    // The entry at the current X,Y location is removed. If no entry sits there,
                    // the most recently added entry is removed.
                    int foundIndex = _sampleNumberLocations.FindIndex(s => s.LocationX == _locationX && s.LocationY == _locationY);
                    if (foundIndex >= 0)
                    {
                        _sampleNumberLocations.RemoveAt(foundIndex);
                    }
                    else
                    {
                        _sampleNumberLocations.RemoveAt(_sampleNumberLocations.Count - 1);
                    }
                }
                else 
                {
                    // With no complete location set, the most recently added sample number is
                    // removed. An empty list is left untouched by the count check above.
                    _sampleNumberLocations.RemoveAt(_sampleNumberLocations.Count - 1);
                }
            }
        }

        /// <summary>
        /// Clear all sample numbers
        /// </summary>
        public void ClearSampleNumbers()
        {
            _sampleNumberLocations.Clear();
        }

        /// <summary>
        /// Reset the last sequence numbers
        /// </summary>
        public void ResetLastSequenceNumbers()
        {
            foreach (var _sampleNumberLocation in _sampleNumberLocations)
            {
                _sampleNumberLocation.LastSequenceNr = 0;
            }
        }

        /// <summary>
        /// Number of available sample numbers
        /// </summary>
        /// <returns></returns>
        public int CountSampleNumbers()
        {
            return _sampleNumberLocations.Count;
        }

        /// <summary>
        /// Get the current sample number
        /// </summary>
        /// <returns></returns>
        public int GetCurrentSampleNr()
        {
            // An entry matching the current location wins. Otherwise the last added entry is used,
            // and 0 is returned when there are none.
            if (_locationX.HasValue && _locationY.HasValue)
            {
                int foundIndex = _sampleNumberLocations.FindIndex(s => s.LocationX == _locationX && s.LocationY == _locationY);
                if (foundIndex >= 0)
                {
                    return _sampleNumberLocations[foundIndex].SampleNr;
                }
            }

            var mostRecent = _sampleNumberLocations.LastOrDefault();
            if (mostRecent != null)
                return mostRecent.SampleNr;

            // 0 also stands for "no sample number", so a real sample number of 0 cannot be told
            // apart from an empty list.
            return 0;
        }

        /// <summary>
        /// Get all available sample numers
        /// </summary>
        /// <returns></returns>
        public List<int> GetSampleNumbers()
        {
            var sampleNumbers = new List<int>();

            foreach (var sampleNumberMatrixLocation in _sampleNumberLocations)
            {
                sampleNumbers.Add(sampleNumberMatrixLocation.SampleNr);
            }

            return sampleNumbers;
        }

        /// <summary>
        /// Get the current sequence number for specific sample number
        /// </summary>
        /// <param name="sampleNr"></param>
        /// <returns></returns>
        public int CurrentSequenceNrForSampleNr(int sampleNr)
        {
            // Only the first entry with this sample number is read. An unknown sample number gives
            // 0.
            var sampleIndex = _sampleNumberLocations.FindIndex(s => s.SampleNr == sampleNr);
            if (sampleIndex >= 0)
            {
                 return _sampleNumberLocations[sampleIndex].LastSequenceNr;
            }
            return 0;
        }

        /// <summary>
        /// Get the next sequence number for specific sample number
        /// </summary>
        /// <param name="sampleNr"></param>
        /// <returns></returns>
        public int NextSequenceNumberForSampleNr(int sampleNr)
        {
            var sampleIndex = _sampleNumberLocations.FindIndex(s => s.SampleNr == sampleNr);
            if (sampleIndex >= 0)
            {
                return _sampleNumberLocations[sampleIndex].LastSequenceNr + 1;
            }
            // An unknown sample number gives 0 rather than 1. Callers cannot tell "not found" from
            // a counter at -1.
            return 0;
        }

        /// <summary>
        /// Get the previous sequence number for specific sample number
        /// </summary>
        /// <param name="sampleNr"></param>
        /// <returns></returns>
        private int PreviousSequenceNumberForSampleNr(int sampleNr)
        {
            var sampleIndex = _sampleNumberLocations.FindIndex(s => s.SampleNr == sampleNr);
            if (sampleIndex >= 0)
            {
                // This result can go below zero; nothing clamps the counter at 0. For example, a
                // LastSequenceNr of 0 gives -1.
                return _sampleNumberLocations[sampleIndex].LastSequenceNr - 1;
            }
            return 0;
        }

        /// <summary>
        /// Increment the last sequence number for specific sample number
        /// </summary>
        /// <param name="sampleNr"></param>
        public void IncrementLastSequenceNumberForSampleNr(int sampleNr)
        {
            var sampleIndex = _sampleNumberLocations.FindIndex(s => s.SampleNr == sampleNr);
            if (sampleIndex >= 0)
            {
                // This searches the list a second time. The stored value becomes LastSequenceNr +
                // 1, so 4 becomes 5.
                _sampleNumberLocations[sampleIndex].LastSequenceNr = NextSequenceNumberForSampleNr(sampleNr);
            }
        }

        /// <summary>
        /// Decrement the last sequence numer for specific sample number
        /// </summary>
        /// <param name="sampleNr"></param>
        public void DecrementLastSequenceNumberForSampleNr(int sampleNr)
        {
            var sampleIndex = _sampleNumberLocations.FindIndex(s => s.SampleNr == sampleNr);
            if (sampleIndex >= 0)
            {
                // Decrementing past zero stores negative sequence numbers.
                _sampleNumberLocations[sampleIndex].LastSequenceNr = PreviousSequenceNumberForSampleNr(sampleNr);
            }
        }

    }
}
