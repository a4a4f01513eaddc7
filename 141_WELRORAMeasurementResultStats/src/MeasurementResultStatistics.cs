/*
 * Keeps SPC statistics of measurement results, one TestResultTypeStatistic per result number. Each
 * of these holds an overall SpcAwareStatistics plus per-sample, per-group and per-resultcode
 * sub-statistics. InitResultStatistics, AddSampleMeasurements and InitQueryResultStatistics pass
 * results through AddorDelResultType. EnableMeasurement, DisableMeasurement and ChangeGrading
 * later adjust the same entries for a single measurement. CalculateStatistics recomputes every
 * entry, its Cpk and the statistics over statistics, then checks the method's SPC warnings and
 * publishes the outcome through the notifying SPCWarnings properties. Stored values, comparers and
 * limits are all multiplied by the result's unit_factor, and an init method has to run first
 * because it creates result_stats.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Collections.ObjectModel;
using UtilsSQLServer;
using WELRORA.CondorSigma;
using WELRORA.MeasurementResultStats.Exceptions;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.Statistics;
using WELRORA.StatisticsSpcAware;
using GeneralStatisticsWithCategory = WELRORA.StatisticsSpcAware.GeneralStatisticsWithCategory;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using static WELRORA.SharedClasses.Predicates;

namespace WELRORA.MeasurementResultStats
{
	/// <summary>
	/// Class MeasurementResultStatistics
	/// </summary>
	public class MeasurementResultStatistics : SimpleINotifyPropertyChangedImplementation
	{
        /// <summary>
        /// One entry per result number, found through ByResultNr. Entries are created on demand by
        /// AddTestResultTypeStatistic. Each init method replaces this with a new empty list, and it
        /// is null until one of them has run.
        /// </summary>
        public List<TestResultTypeStatistic> result_stats;
		/// <summary>
		/// Group columns of a query. Item1 is the key looked up in each row dictionary and Item2
		/// the display title, with Item1 used as the title when Item2 is null.
		/// </summary>
		public List<Tuple<string, string>> _groupnamesandtitles;
		/// <summary>
		/// Resultcodes searched by index number to resolve a measurement's grading.
		/// InitResultStatistics takes them from its caller; InitQueryResultStatistics loads them
		/// from the data provider.
		/// </summary>
		private List<ISPCResultcode> _allResultCodes;
		/// <summary>
		/// Resultcodes whose GroupNr belongs to a method history seen in the last query. Filled at
		/// the end of InitQueryResultStatistics.
		/// </summary>
		private List<ISPCResultcode> _queryResultCodes;
		/// <summary>
		/// Set when a method history of the last query has no resultcode group number; cleared at
		/// the start of each query.
		/// </summary>
		private bool _emptygroupfound;
        /// <summary>
        /// Source of the group level info and of the group item tree. Assigned by
        /// InitResultStatistics and read by SetStatGroupforData and RecurseGroupItems.
        /// </summary>
        private IGroupDataProvider _groupdataprovider;
        private IMethod _method;
        private ISensorAssembly _sensorAssembly;
        /// <summary>
        /// Slash-separated titles of the active grouping levels, built by the init methods.
        /// </summary>
        public string GroupName = "";
        /// <summary>
        /// Decides whether group entries are filled at all. It starts as true and is changed only
        /// by the init methods.
        /// </summary>
        public bool GroupStatistics { get; private set; } = true;
        /// <summary>
        /// Controls whether CalculateStatistics writes its statistics-over-statistics values to the
        /// trace.
        /// </summary>
        private static TraceSwitch _tslogCondorSigmaApp = new TraceSwitch("logCondorSigmaApp", "");
        /// <summary>
        /// Pairs of correlated value and resultcode description collected by
        /// InitQueryResultStatistics. A row is recorded when adding it left all_result_stats.D
        /// unchanged.
        /// </summary>
        private List<Tuple<double, string>> _measurementgradings = new List<Tuple<double, string>>();
        /// <summary>
        /// In GRR mode, GetComparer supplies a reference weight for ForcePeakValue.
        /// CalculateStatistics then judges sample, group and resultcode entries against limits 15
        /// percent below and above an average comparison value.
        /// </summary>
        private bool _grrMode;
        /// <summary>
        /// Set by InitResultStatistics when the first group level is samp_weight_01. It makes group
        /// entries receive the comparer and percentage base, as sample entries do in GRR mode.
        /// </summary>
        private bool _groupGrr;
        /// <summary>
        /// Handed to TestResultUnitSettings whenever a result entry is created.
        /// </summary>
        private readonly UnitSettings _unitsettings;
        
        /// <summary>
        /// Used to look up measurements, their results, samples, resultcodes and method histories.
        /// </summary>
        private readonly ISPCDataProviderInterface _spcDataProviderInterface;

        #region SPCWarnings
        /// <summary>
        /// Outcome of the last VerifySPCWarningsForStatistics pass. Each message collects the names
        /// of the warnings that triggered with that action.
        /// </summary>
        private bool _spcwarningsFail = false;
        private bool _spcwarningsWarning = false;
        private bool _spcwarningsBlockOperator = false;
        private string _spcFailMessage = null;
        private string _spcWarningMessage = null;
        private string _spcBlockMessage = null;
        /// <summary>
        /// The setters raise PropertyChanged only on a real change. Resetting a flag that is
        /// already false therefore notifies nobody.
        /// </summary>
        public bool SPCWarningsFail
        {
            get => _spcwarningsFail;
            set
            {
                if (_spcwarningsFail != value)
                {
                    _spcwarningsFail = value;
                    OnPropertyChanged(nameof(SPCWarningsFail));
                }
            }
        }

        public bool SPCWarningsWarning
        {
            get => _spcwarningsWarning;
            set
            {
                if (_spcwarningsWarning != value)
                {
                    _spcwarningsWarning = value;
                    OnPropertyChanged(nameof(SPCWarningsWarning));
                }
            }
        }

        public bool SPCWarningsBlockOperator
        {
            get => _spcwarningsBlockOperator;
            set
            {
                if (_spcwarningsBlockOperator != value)
                {
                    _spcwarningsBlockOperator = value;
                    OnPropertyChanged(nameof(SPCWarningsBlockOperator));
                }
            }
        }

        public string SPCFailMessage
        {
            get => _spcFailMessage;
            set
            {
                if (_spcFailMessage != value)
                {
                    _spcFailMessage = value;
                    OnPropertyChanged(nameof(SPCFailMessage));
                }
            }
        }

        public string SPCWarningMessage
        {
            get => _spcWarningMessage;
            set
            {
                if (_spcWarningMessage != value)
                {
                    _spcWarningMessage = value;
                    OnPropertyChanged(nameof(SPCWarningMessage));
                }
            }
        }

        public string SPCBlockMessage
        {
            get => _spcBlockMessage;
            set
            {
                if (_spcBlockMessage != value)
                {
                    _spcBlockMessage = value;
                    OnPropertyChanged(nameof(SPCBlockMessage));
                }
            }
        }

        /// <summary>
        /// Recomputes the six SPC outcome properties from scratch, clearing them first so that a
        /// warning which no longer triggers disappears. Without a method, without SPCWarnings or
        /// with an empty warning list, everything stays cleared.
        /// </summary>
        private void VerifySPCWarningsForStatistics()
        {
            SPCWarningsFail = false;
            SPCWarningsWarning = false;
            SPCWarningsBlockOperator = false;
            SPCBlockMessage = null;
            SPCWarningMessage = null;
            SPCFailMessage = null;
            
            if (_method == null) return;

            SPCWarnings SPCWarnings = _method.SPCWarnings;

            if (SPCWarnings == null) return;

            List<SPCWarning> warnings = SPCWarnings.Warnings;

            if (warnings == null || warnings.Count <= 0) return;

            foreach (SPCWarning warning in warnings)
            {
                // Value warnings judge single results through CheckIfResultIsFail, not the
                // aggregated statistics, so they are skipped here.
                if (warning.StatisticsType == StatisticsType.Value) continue;
                
                // The warning's TestResultType value serves as the result number, the same mapping
                // GetResultDefinitionfromMethod uses. A result type without collected data is
                // skipped.
                byte result_nr = (byte)warning.TestResultType;
                
                TestResultTypeStatistic tres = GetTestResultTypeStatistic(result_nr);

                if (tres == null) continue;

                SpcAwareStatistics all_result_stats = tres.all_result_stats;

                if (all_result_stats == null) continue;

                // Stored statistics were multiplied by unit_factor, so they are divided back
                // before the threshold check. With unit_factor 1000, a stored average of 2500 is
                // checked as 2.5. P and F are passed on undivided.
                switch (warning.StatisticsType)
                {
                    case StatisticsType.StdDev:
                        // A null standard deviation skips the StdDev check for this warning.
                        double? stdDev = all_result_stats.StandardDev;
                        if (stdDev != null) CheckSPCWarningForValue((double)stdDev / tres.unit_factor, warning);
                        break;
                    case StatisticsType.Range:
                        CheckSPCWarningForValue(all_result_stats.Range / tres.unit_factor, warning);
                        break;
                    case StatisticsType.Minimum:
                        CheckSPCWarningForValue(all_result_stats.Min / tres.unit_factor, warning);
                        break;
                    case StatisticsType.Maximum:
                        CheckSPCWarningForValue(all_result_stats.Max / tres.unit_factor, warning);
                        break;
                    case StatisticsType.Average:
                        CheckSPCWarningForValue(all_result_stats.Avg / tres.unit_factor, warning);
                        break;
                    case StatisticsType.Pass:
                        CheckSPCWarningForValue(all_result_stats.P, warning);
                        break;
                    case StatisticsType.Fails:
                        CheckSPCWarningForValue(all_result_stats.F, warning);
                        break;
                }
            }

            // The CRLF separators are stripped, so all collected names appear on one line of the
            // progress report.
            if (!string.IsNullOrEmpty(SPCFailMessage))
                Utils.ReportProgress("Show fail message:" + SPCFailMessage.Replace("\r\n", ""));

            if (!string.IsNullOrEmpty(SPCWarningMessage))
                Utils.ReportProgress("Show warning message:" + SPCWarningMessage.Replace("\r\n", ""));

            if (!string.IsNullOrEmpty(SPCBlockMessage))
                Utils.ReportProgress("Show block message:" + SPCBlockMessage.Replace("\r\n", ""));
        }

        /// <summary>
        /// Runs the branch that matches the warning's Action. A triggered warning appends a space,
        /// its name and CRLF to the matching message, so fails on warnings A and B give " A", line
        /// break, " B", line break. The Contains test skips any name already present in the
        /// message, including one that only appears inside a longer name. Flags only move from
        /// false to true here; VerifySPCWarningsForStatistics resets them.
        /// </summary>
        private void CheckSPCWarningForValue(double val, SPCWarning warning)
        {
            if (warning.Action == ENActions.ConsiderFail)
            {
                bool result = warning.CheckIfValueIsFail(val, warning.TestResultType, warning.StatisticsType);
                if (result)
                {
                    if (SPCFailMessage == null || !SPCFailMessage.Contains(warning.WarningName))
                        SPCFailMessage = $"{SPCFailMessage} {warning.WarningName}\r\n";
                    if (!SPCWarningsFail) SPCWarningsFail = result;
                }
            }

            if (warning.Action == ENActions.ConsiderWarning)
            {
                bool result = warning.CheckIfValueIsWarning(val, warning.TestResultType, warning.StatisticsType);
                if (result)
                {
                    if (SPCWarningMessage == null || !SPCWarningMessage.Contains(warning.WarningName))
                        SPCWarningMessage = $"{SPCWarningMessage} {warning.WarningName}\r\n";
                    if (!SPCWarningsWarning) SPCWarningsWarning = result;
                }
            }

            // UnlockByEngineer warnings end up in the block message and in
            // SPCWarningsBlockOperator.
            if (warning.Action == ENActions.UnlockByEngineer)
            {
                bool result = warning.CheckIfValueIsUnlockByEngineer(val, warning.TestResultType,
                    warning.StatisticsType);
                if (result)
                {
                    if (SPCBlockMessage == null || !SPCBlockMessage.Contains(warning.WarningName))
                        SPCBlockMessage = $"{SPCBlockMessage} {warning.WarningName}\r\n";
                    if (!SPCWarningsBlockOperator) SPCWarningsBlockOperator = result;
                }
            }
        }
        #endregion

        /// <summary>
        /// Categories compare by value for int, long, double, decimal, string, MeasurementPercentage and List of object;
        /// any other type, or a null on either side, never matches, so such a category gets a new
        /// group each time it is looked up.
        /// </summary>
        private static Predicate<GeneralStatisticsWithCategory> ByCategory(object category)
        {
            return stat =>
            {
                object statcategory = stat.Category;
                if (statcategory == null || category == null) return false;

                // Ints match only ints. A boxed long 5 against an int 5 falls through every test
                // below and returns false.
                if (statcategory is int statint && category is int categoryint) return statint == categoryint;

                // Boxed Equals also needs the same type on both sides, so 5L against 5.0 is false.
                if (statcategory is long || statcategory is double || statcategory is decimal) return statcategory.Equals(category);

                if (statcategory is string statstring && category is string categorystring) return statstring == categorystring;

                // Both sides must be exactly MeasurementPercentage; equality then rests on
                // MeasurementPercentage.Equals.
                if (statcategory.GetType() == typeof(MeasurementPercentage) && category.GetType() == typeof(MeasurementPercentage))
                {
                    MeasurementPercentage statpercentage = (MeasurementPercentage)statcategory;
                    MeasurementPercentage categorypercentage = (MeasurementPercentage)category;
                    return statpercentage.Equals(categorypercentage);
                }

                // List categories compare element by element. A non-list category arrives as null
                // through the as-cast, and AreGroupValuesEquals returns false for it.
                return statcategory.GetType() == typeof(List<object>) && AreGroupValuesEquals(statcategory as List<object>, category as List<object>);
            };
        }

        /// <summary>
        /// Matches on result_nr, which AddorDelResultType assigns. A freshly created entry cannot
        /// be found before that.
        /// </summary>
        private static Predicate<TestResultTypeStatistic> ByResultNr(byte resultnr)
        {
            return tres => tres.result_nr == resultnr;
        }

        /// <summary>
        /// Only stores the collaborators; result_stats stays null until an init method runs.
        /// </summary>
        public MeasurementResultStatistics(ISPCDataProviderInterface spcDataProviderInterface, UnitSettings unitsettings)
        {
            _spcDataProviderInterface = spcDataProviderInterface;
            _unitsettings = unitsettings;
        }

        /// <summary>
        /// Rebuilds all statistics from a complete set of results: it stores the context, replaces
        /// result_stats, derives the grouping, adds each result and recalculates. A null result
        /// list leaves result_stats empty and skips the calculation, so the SPC outcome properties
        /// keep their previous values.
        /// </summary>
        public void InitResultStatistics(List<ISPCResultcode> rcodlist, IEnumerable<ISPCMeasurementResult> measurementResults, IGroupDataProvider groupdataprovider, IMethod method, ISensorAssembly sensorassembly, bool showgroup, bool grrmode)
        {
            _allResultCodes = rcodlist;
            _groupdataprovider = groupdataprovider;
            _method = method;
            _sensorAssembly = sensorassembly;
            _grrMode = grrmode;

            result_stats = new List<TestResultTypeStatistic>();

            if (measurementResults == null) return;
            
            if (showgroup)
            {
                GroupName = "";

                // Only the first level decides GroupStatistics. Levels titled Date and Operator
                // give "Date/Operator". A first level SampleNr turns grouping off, and a following
                // Operator level still yields "/Operator". With no level info, GroupStatistics
                // keeps its current value.
                int level_counter = 1;
	            List<IGroupLevelInfo> grouplevelsinfoList = _groupdataprovider.GetGroupLevelsInfo();
                if (grouplevelsinfoList != null && grouplevelsinfoList.Count > 0)
                {
					foreach (IGroupLevelInfo groupLevelInfo in grouplevelsinfoList)
					{
						if (level_counter == 1)
						{
							if (groupLevelInfo.FieldName == "SampleNr" || groupLevelInfo.FieldName == "ResultcodeIndex")
                            {
								GroupStatistics = false;
                                GroupName = "";
                            }
							else
							{
								GroupStatistics = true;
                                // samp_weight_01 as top level enables the GRR comparison values
                                // for group entries.
                                if (groupLevelInfo.FieldName == "samp_weight_01")
                                {
										GroupName = groupLevelInfo.Title.ToString();
                                        _groupGrr = true;
                                }
                                else GroupName = groupLevelInfo.Title.ToString();
							}
						}
						else if (groupLevelInfo.FieldName != "SampleNr" && groupLevelInfo.FieldName != "ResultcodeIndex") GroupName = GroupName + '/' + groupLevelInfo.Title;

						level_counter++;
					}
                }
            }
            else GroupStatistics = false;

            // Each value is the result times its correlation. groupvalues is null, so the group
            // comes from the provider's group item tree.
            foreach (ISPCMeasurementResult mr in measurementResults)
            {
                AddorDelResultType(mr.SampleNr, mr.MeasurementNr, mr.ResultNr,
                    mr.Correlation * mr.Result, ENStatisticModes.AddData, null);
            }
            
            CalculateStatistics();
        }

        /// <summary>
        /// Adds more results on top of the existing statistics, without clearing them, and
        /// recalculates everything. It relies on result_stats from an earlier init call and
        /// replaces the method used for definitions and warnings.
        /// </summary>
        public void AddSampleMeasurements(IMethod method, IEnumerable<ISPCMeasurementResult> measurementResults)
		{
            _method = method;

            foreach (var mr in measurementResults)
            {
                AddorDelResultType(mr.SampleNr, mr.MeasurementNr, mr.ResultNr,
                    mr.Correlation*mr.Result, ENStatisticModes.AddData, null);
            }

			CalculateStatistics();
		}

		/// <summary>
		/// Builds statistics from query rows whose group values come from the columns in
		/// groupnamesandtitles. It also records gradings for rows that did not change
		/// all_result_stats.D. After calculating, it resolves the resultcodes of the method
		/// histories involved.
		/// </summary>
		public void InitQueryResultStatistics(List<Tuple<string, string>> groupnamesandtitles, List<object> queryresults, IMethod method)
		{
			_allResultCodes = new List<ISPCResultcode>(_spcDataProviderInterface.GetAllSPCResultCodes());
			_queryResultCodes = new List<ISPCResultcode>();
			_emptygroupfound = false;

            _method = method;
            _groupnamesandtitles = groupnamesandtitles;
			
			// GroupStatistics is set only to false here and otherwise keeps its current value. The
			// name starts with a slash: titles Date and Operator give "/Date/Operator". Later
			// levels skip only SAMP_SampNr.
			if (_groupnamesandtitles == null || _groupnamesandtitles.Count == 0)
				GroupStatistics = false;
			else
			{
				GroupName = "";
				int level_counter = 1;
				foreach (Tuple<string, string> groupnamesandtitle in _groupnamesandtitles)
				{
					if (level_counter == 1)
					{
						if (groupnamesandtitle.Item1 == "SAMP_SampNr" || groupnamesandtitle.Item1 == "RCOD_ResultcodeDescription")
						{
							GroupStatistics = false;
							GroupName = "";
						}
						else GroupName = GroupName + '/' + (groupnamesandtitle.Item2 ?? groupnamesandtitle.Item1);
					}
					else if (groupnamesandtitle.Item1 != "SAMP_SampNr") GroupName = GroupName + '/' + (groupnamesandtitle.Item2 ?? groupnamesandtitle.Item1);
					level_counter++;
				}
			}
			result_stats = new List<TestResultTypeStatistic>();

			int rowindexer = 0;

			_measurementgradings.Clear();

			List<object> groupvalues = null;
			List<int> methodhistoryrows = new List<int>();
			foreach (object queryresult in queryresults)
			{
				// Rows that are not string-keyed dictionaries, or that lack any of the five
				// required fields, add nothing.
				if (queryresult is IDictionary<string, object> rowdictionary)
				{
					rowdictionary.TryGetValue("SAMP_SampNr", out var p_sampnr);
					rowdictionary.TryGetValue("MEAS_MeasurementNr", out var p_seqnr);
					rowdictionary.TryGetValue("MRES_ResultNr", out var p_resultnr);
					rowdictionary.TryGetValue("MRES_Correlation", out var p_correlation);
					rowdictionary.TryGetValue("MRES_Result", out var p_result);
					rowdictionary.TryGetValue("RCOD_ResultcodeDescription", out var p_rcod_description);
					rowdictionary.TryGetValue("MHIS_MethodHistoryNr", out var p_Methodhistorynr);

					// The casts below unbox. The row must therefore hold int sample and
					// measurement numbers, a byte result number, and a double correlation and
					// result; any other boxed type throws InvalidCastException.
					if (p_sampnr != null && p_seqnr != null && p_resultnr != null && p_result != null && p_correlation != null)
					{
					    // D is read before and after adding. A row that leaves it unchanged, for
					    // example 4 before and 4 after, or at 0 for a newly created result type,
					    // is recorded with its resultcode description, or with an empty string
					    // when there is none.
					    TestResultTypeStatistic trestAllResultBeforeAdding = GetTestResultTypeStatistic((byte)p_resultnr);
						int nfoundbefore = trestAllResultBeforeAdding?.all_result_stats.D ?? 0;
						
						AddorDelResultType((int)p_sampnr, (int)p_seqnr, (byte)p_resultnr, (double)p_correlation * (double) p_result, ENStatisticModes.AddData, GetValuesFromRowDictionary(rowdictionary));
						
						// The result type did not exist yet, so it is looked up again. It stays
						// null when the method has no definition for it, and then nothing is
						// recorded.
						if(trestAllResultBeforeAdding == null)
						{
							TestResultTypeStatistic trestAllResultAfterAdding = GetTestResultTypeStatistic((byte)p_resultnr);
							
							if (trestAllResultAfterAdding != null && trestAllResultAfterAdding.all_result_stats.D == 0)
								_measurementgradings.Add(new Tuple<double, string>((double)p_correlation * (double)p_result, p_rcod_description == null ? string.Empty : (string)p_rcod_description));
						}
						else
						{
							// This is the same object read before adding, so nfoundafter sees the
							// change made by AddorDelResultType.
							int nfoundafter = trestAllResultBeforeAdding.all_result_stats.D;
							if (nfoundbefore == nfoundafter)
								_measurementgradings.Add(new Tuple<double, string>((double)p_correlation * (double)p_result, p_rcod_description == null ? string.Empty : (string)p_rcod_description));
						}
						
						// Each method history number is collected once, and only when the column
						// holds a boxed int.
						if (p_Methodhistorynr is int historynr)
						{
							if(!methodhistoryrows.Contains(historynr)) methodhistoryrows.Add(historynr);
						}

						if (GroupStatistics)
						{
							List<object> newvalues = GetValuesFromRowDictionary(rowdictionary);

							if (groupvalues == null || !AreGroupValuesEquals(groupvalues, newvalues))
							{
								groupvalues = new List<object>(newvalues);
							}
						}
					}
				}

				rowindexer++;
			}

			// The statistics do not depend on the resultcode lookup below, so calculating first is
			// harmless.
			CalculateStatistics();

			List<int> resultcodegroupnrs = new List<int>();
			// Histories that are not found are ignored. A history without ResultcodeGroupNr sets
			// _emptygroupfound. Group numbers may repeat, which only affects the Contains test
			// below.
			foreach (var methodhistorynr in methodhistoryrows)
			{
				ISPCMethodHistory mh = _spcDataProviderInterface.TryGetMethodHistoryFromHistorynr(methodhistorynr);
				if (mh != null)
				{
					if (mh.ResultcodeGroupNr.HasValue)
					{
						resultcodegroupnrs.Add(mh.ResultcodeGroupNr.GetValueOrDefault());
					}
					else _emptygroupfound = true;
				}
			}

			// Appends each resultcode whose GroupNr is among the collected numbers, in the order
			// of _allResultCodes.
			if(resultcodegroupnrs.Count > 0)
				_queryResultCodes.AddRange(from c in _allResultCodes where resultcodegroupnrs.Contains(c.GroupNr) select c);
		}

		/// <summary>
		/// Returns the held list itself, which is null until InitQueryResultStatistics runs.
		/// </summary>
		public List<ISPCResultcode> GetQueryResultcodes()
		{
			return _queryResultCodes;
		}
		/// <summary>
		/// True when the last query included a method history without a resultcode group.
		/// </summary>
		public bool EmptyQueryResultcodesAvailable()
        {
            return _emptygroupfound;
		}

		/// <summary>
		/// Returns the live list. The next InitQueryResultStatistics or ClearMeasurementGradings
		/// empties it in place.
		/// </summary>
		public List<Tuple<double, string>> GetMeasurementGradings()
		{
			return _measurementgradings;
		}

        public void ClearMeasurementGradings()
        {
            _measurementgradings.Clear();
        }

        /// <summary>
        /// Null when no init method has run or no entry has that result number.
        /// </summary>
        public TestResultTypeStatistic GetTestResultTypeStatistic(byte resultnr)
        {
            return result_stats?.Find(ByResultNr(resultnr));
        }

        /// <summary>
        /// Creates the entry only when the method defines this result type. Otherwise it returns
        /// null without adding anything, so AddorDelResultType drops such results and tries again
        /// for each later one. Defaults are a unit factor of 1, an empty unit name and empty
        /// SPCParameters; result_nr is not set here.
        /// </summary>
        public TestResultTypeStatistic AddTestResultTypeStatistic(byte resultnr)
        {
            TestResultTypeStatistic tres = new TestResultTypeStatistic
            {
                all_result_stats = new SpcAwareStatistics(),
                rcod_stats = new ObservableCollection<GeneralStatisticsWithCategory>(),
                group_stats = new ObservableCollection<GeneralStatisticsWithCategory>(),
                samp_stats = new ObservableCollection<GeneralStatisticsWithCategory>(),
                unit_factor = 1.0,
                unit_name = "",
                spc_parameters = new SPCParameters()
            };

            TestResultDefinition trdef = GetResultDefinitionfromMethod(resultnr);
            if (trdef != null)
            {
                // TestResultUnitSettings receives the unit settings and the result type before
                // factor and unit are read from UnitCurrentTestResultPreset. unit_factor then
                // scales every value, comparer and limit stored for this result.
                TestResultUnitSettings.SetUnitSettings(_unitsettings);
                TestResultUnitSettings.SetUserUnitforTestResult(trdef.TestResultType);

                tres.result_filter = trdef.FilterResult;
                tres.unit_factor = UnitCurrentTestResultPreset.Factor;
                tres.unit_name = UnitCurrentTestResultPreset.Unit;

                SPCParameters spcpars = trdef.SPCParameters;
                // Without SPCParameters the entry keeps the empty default and the default control
                // limit factor. Sub-entries copy ControlLimitFactor from all_result_stats when
                // they are created.
                if (spcpars != null)
                {
                    tres.unit_name = UnitCurrentTestResultPreset.Unit;
                    tres.spc_parameters = spcpars;
                    tres.all_result_stats.ControlLimitFactor = spcpars.TimesSigmaForLimitCalculations;
                }

                result_stats.Add(tres);
                return tres;
            }

            return null;
        }

        /// <summary>
        /// Only single-value limits are checked here, by passing StatisticsType.Value; any error counts as
        /// a fail rather than a pass.
        /// </summary>
        public bool CheckIfResultIsFail(byte resultnr, double val, double fac)
        {
            try
            {
                bool fail = false;

                // Result numbers are TestResultType values. Callers pass either the raw result
                // with its correlation as fac, or an already correlated value with fac 1.0.
                // Without a method or SPCWarnings the result is not a fail.
                TestResultType trtype = (TestResultType)resultnr;
                if (_method != null)
                {
                    SPCWarnings localwarnings = _method.SPCWarnings;
                    if (localwarnings != null)
                    {
                        if(localwarnings.CheckIfValueIsFail(val, fac, trtype, StatisticsType.Value))
                            fail = true;
                    }
                }

                return fail;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }

            return true;
        }

        /// <summary>
        /// Linear search over a copy of group_stats using the ByCategory rules, so a null name
        /// finds nothing.
        /// </summary>
        private GeneralStatisticsWithCategory GetStatGroup(TestResultTypeStatistic tres, object group_item_name)
        {
            return tres.group_stats.ToList().Find(ByCategory(group_item_name));
        }

        /// <summary>
        /// New group entries inherit the control limit factor of the overall statistics; a null
        /// group_stats is recreated first.
        /// </summary>
        private GeneralStatisticsWithCategory AddStatGroup(TestResultTypeStatistic tres, object group_item_name)
        {
            GeneralStatisticsWithCategory sc = new GeneralStatisticsWithCategory {Category = group_item_name, ControlLimitFactor = tres.all_result_stats.ControlLimitFactor};

            if (tres.group_stats == null) tres.group_stats = new ObservableCollection<GeneralStatisticsWithCategory>();
            tres.group_stats.Add(sc);

            return sc;
        }

        private GeneralStatisticsWithCategory GetStatSamp(TestResultTypeStatistic tres, int sampnr)
        {
            return tres.samp_stats.ToList().Find(ByCategory(sampnr));
        }

        /// <summary>
        /// Sample entries are keyed by the int sample number. Unlike group and resultcode entries,
        /// they get CalculateStatus set.
        /// </summary>
        private GeneralStatisticsWithCategory AddStatSamp(TestResultTypeStatistic tres, int sampnr)
        {
            GeneralStatisticsWithCategory sc = new GeneralStatisticsWithCategory
            {
                Category = sampnr,
                ControlLimitFactor = tres.all_result_stats.ControlLimitFactor,
                CalculateStatus = true
            };

            if (tres.samp_stats == null) tres.samp_stats = new ObservableCollection<GeneralStatisticsWithCategory>();
            tres.samp_stats.Add(sc);

            return sc;
        }

        /// <summary>
        /// Resolves the resultcode by index, then searches for an entry whose category equals that
        /// resultcode plus percentage. It returns null when the resultcode list is missing or holds
        /// no such index, and callers then fall back to AddStatRcod.
        /// </summary>
        private GeneralStatisticsWithCategory GetStatRcod(TestResultTypeStatistic tres, long indexnr, byte? percentage)
        {
            ISPCResultcode rcod = _allResultCodes?.Find(ByResultcodeIndexNr(indexnr));

            if (rcod == null) return null;

            MeasurementPercentage measPerc = new MeasurementPercentage
            {
                Percentage = percentage,
                RCOD_Code = rcod
            };

            return tres.rcod_stats.ToList().Find(ByCategory(measPerc));
        }

        /// <summary>
        /// Only a missing resultcode list returns null. An index with no matching resultcode still
        /// creates an entry, with a null RCOD_Code.
        /// </summary>
        private GeneralStatisticsWithCategory AddStatRcod(TestResultTypeStatistic tres, long indexnr, byte? percentage)
        {
            if (_allResultCodes == null) return null;

            GeneralStatisticsWithCategory sc = new GeneralStatisticsWithCategory();

            MeasurementPercentage measPerc = new MeasurementPercentage
            {
                Percentage = percentage,
                RCOD_Code = _allResultCodes.Find(ByResultcodeIndexNr(indexnr))
            };

            sc.Category = measPerc;
            sc.ControlLimitFactor = tres.all_result_stats.ControlLimitFactor;

            if (tres.rcod_stats == null) tres.rcod_stats = new ObservableCollection<GeneralStatisticsWithCategory>();
            tres.rcod_stats.Add(sc);

            return sc;
        }

        /// <summary>
        /// Applies EnableObservation for each result of one measurement to the sample, group,
        /// overall and resultcode entries, re-reading the results from the data provider.
        /// CalculateStatistics is not called here.
        /// </summary>
        public void EnableMeasurement(ISPCMeasurement meas)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            IList<ISPCMeasurementResult> meas_results = _spcDataProviderInterface.GetSPCMeasurementResults(meas.SampleNr, meas.MeasurementNr);

            // get the grading
            ISPCResultcode rcod = null;
            // Without a ResultcodeIndex there is no grading, and no resultcode entry is touched.
            if (meas.ResultcodeIndex != null)
            {
                rcod = _allResultCodes?.Find(ByResultcodeIndexNr(meas.ResultcodeIndex.Value));
            }
            
			foreach (ISPCMeasurementResult result in meas_results)
            {
                // for normal results I see in _spcWarnings if the result has an SPCWarning
                bool fail = CheckIfResultIsFail(result.ResultNr, result.Result, result.Correlation);

                // for special edge cases I overscore with the Method SPCFailModes, or the Resultcode action
                bool NoStatisticsdone = false;
                
                // Action 2 turns a pass into a fail. Action 4 leaves this measurement's results
                // out of all statistics.
                if (rcod != null)
                {
                    int action = rcod.Action;
                    if (fail == false && action == 2) fail = true;
                    else if (action == 4) NoStatisticsdone = true;
                }

                if (!NoStatisticsdone)
                {
                    try
                    {
                        TestResultTypeStatistic tres = result_stats.Find(ByResultNr(result.ResultNr));
                        if (tres != null)
                        {
                            // Same scaling as AddorDelResultType: result 2.0 with correlation 0.98
                            // and unit_factor 1000 gives 1960.
                            double val = result.Result * result.Correlation * tres.unit_factor;

                            GeneralStatisticsWithCategory stat_group_sample = GetStatSamp(tres, result.SampleNr);

                            // A missing sample entry is created here, and a missing resultcode
                            // entry further down.
                            if (stat_group_sample == null)
                            {
                                stat_group_sample = AddStatSamp(tres, result.SampleNr);
                            }

                            stat_group_sample?.EnableObservation(val, fail, _method?.SPCWarnings);

                            // The group always comes from the provider's group item tree here, not
                            // from row values.
                            if (GroupStatistics)
                            {
                                GeneralStatisticsWithCategory stat_group_for_data = SetStatGroupforData(tres, meas);
                                stat_group_for_data?.EnableObservation(val, fail, _method?.SPCWarnings);
                            }

                            // The overall entry is checked only after the sample and group entries
                            // were updated. The exception is handled for this result, and the loop
                            // continues with the next one.
                            if (tres.all_result_stats == null)
                            {
                                throw new ResultStatisticsNotAvailableException("Unexpected all result statistics not available error during " + methodName + " for the result: " + result.SampleNr + "," + result.MeasurementNr + "," + result.ResultNr);
                            }

                            tres.all_result_stats.EnableObservation(val, fail, _method?.SPCWarnings);

                            if (rcod != null)
                            {
                                byte? percentage = null;
                                if (rcod.UsePercentage) percentage = meas.ResultcodePercentage;

                                GeneralStatisticsWithCategory stat_rod = GetStatRcod(tres, meas.ResultcodeIndex.Value, percentage);

                                if (stat_rod == null) stat_rod = AddStatRcod(tres, meas.ResultcodeIndex.Value, percentage);
                                stat_rod?.EnableObservation(val, fail, _method?.SPCWarnings);
                            }
                        }
                    }
                    catch (ResultStatisticsNotAvailableException ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of EnableMeasurement that uses DisableObservation. Only existing sample and
        /// resultcode entries are touched, while SetStatGroupforData still adds a group entry when
        /// none matches. Resultcode action 2 again turns a pass into a fail. CalculateStatistics is
        /// not called here.
        /// </summary>
        public void DisableMeasurement(ISPCMeasurement meas)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            IList<ISPCMeasurementResult> meas_results = _spcDataProviderInterface.GetSPCMeasurementResults(meas.SampleNr, meas.MeasurementNr);

            ISPCResultcode rcod = null;
            if (meas.ResultcodeIndex != null)
            {
				rcod = _allResultCodes?.Find(ByResultcodeIndexNr(meas.ResultcodeIndex.Value));
            }

			foreach (ISPCMeasurementResult result in meas_results)
            {
                // for normal results I see in _spcWarnings if the result has an SPCWarning
                bool fail = CheckIfResultIsFail(result.ResultNr, result.Result, result.Correlation);

                // for special edge cases I overscore with the Method SPCFailModes, or the Resultcode action
                if (rcod != null)
                {
                    int action = rcod.Action;
                    if (fail == false && action == 2) fail = true;
                }

                try
                {
                    TestResultTypeStatistic tres = result_stats.Find(ByResultNr(result.ResultNr));
                    if (tres != null)
                    {
                        double val = result.Result * result.Correlation * tres.unit_factor;

                        GeneralStatisticsWithCategory stat_group_sample = GetStatSamp(tres, result.SampleNr);
                        stat_group_sample?.DisableObservation(val, fail, _method?.SPCWarnings);

                        if (GroupStatistics)
                        {
                            GeneralStatisticsWithCategory stat_group_for_data = SetStatGroupforData(tres, meas);
                            stat_group_for_data?.DisableObservation(val, fail, _method?.SPCWarnings);
                        }

                        if (tres.all_result_stats == null)
                        {
                            throw new ResultStatisticsNotAvailableException("Unexpected all result statistics not available error during " + methodName + " for the result: " + result);
                        }

                        tres.all_result_stats.DisableObservation(val, fail, _method?.SPCWarnings);

                        if (rcod != null)
                        {
                            byte? percentage = null;
                            if (rcod.UsePercentage) percentage = meas.ResultcodePercentage;

                            GeneralStatisticsWithCategory stat_rod = GetStatRcod(tres, meas.ResultcodeIndex.Value, percentage);
							stat_rod?.DisableObservation(val, fail, _method?.SPCWarnings);
                        }
                    }
                }
                catch (ResultStatisticsNotAvailableException ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// Moves each result of a measurement from the old grading's resultcode entry to the new
        /// one, leaving sample, group and overall statistics as they are. The old entry is removed
        /// once its N is 0; otherwise it is recalculated at once, as is the new entry. Both
        /// gradings must be non-null, and the percentages are used as given.
        /// </summary>
        public void ChangeGrading(ISPCMeasurement meas, ISPCResultcode old_grading, ISPCResultcode new_grading, byte? old_percentage, byte? new_percentage)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            IList<ISPCMeasurementResult> meas_results = _spcDataProviderInterface.GetSPCMeasurementResults(meas.SampleNr, meas.MeasurementNr);

            foreach (ISPCMeasurementResult result in meas_results)
            {
                TestResultTypeStatistic tres = result_stats.Find(ByResultNr(result.ResultNr));

                try
                {
                    if (tres != null)
                    {
                        double val = result.Result * result.Correlation * tres.unit_factor;

                        bool fail = CheckIfResultIsFail(result.ResultNr, result.Result, result.Correlation);
                        // Fail is judged per side, with action 2 of the old grading applied to the
                        // removal and action 2 of the new grading to the addition. This mirrors
                        // how AddorDelResultType forces a fail for the grading in effect.
                        bool del_fail = fail;

                        GeneralStatisticsWithCategory stat_rod_del = GetStatRcod(tres, old_grading.Index, old_percentage);
                        if (stat_rod_del != null)
                        {
                            if (del_fail == false && old_grading.Action == 2) del_fail = true;

                            // Value and comparer are both the scaled value here; the removal uses
                            // ChangeOrRemoveData mode.
                            stat_rod_del.AddorDelWeighted(val, val, meas.Disabled, del_fail, ENStatisticModes.ChangeOrRemoveData, _method?.SPCWarnings);

                            if (stat_rod_del.N == 0)
                            {
                                tres.rcod_stats.Remove(stat_rod_del);
                                stat_rod_del = null;
                            }
                            else stat_rod_del.CalculateStatistics();
                        }

                        GeneralStatisticsWithCategory stat_rod_add = GetStatRcod(tres, new_grading.Index, new_percentage);
                        if (stat_rod_add == null) stat_rod_add = AddStatRcod(tres, new_grading.Index, new_percentage);
                        if (stat_rod_add != null)
                        {
                            if (fail == false && new_grading.Action == 2) fail = true;

                            stat_rod_add.AddorDelWeighted(val, val, meas.Disabled, fail, ENStatisticModes.AddData, _method?.SPCWarnings);
                            stat_rod_add.CalculateStatistics();
                        }
                    }
                }
                catch (ResultStatisticsNotAvailableException ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// Only in GRR mode and only for ForcePeakValue is the comparison value replaced. It is the
        /// measurement's Comparer if set, else the sample's GRRWeight, else the value itself. With
        /// no Comparer and a GRRWeight of 50, the result is 50, which the caller multiplies by
        /// unit_factor.
        /// </summary>
        private double GetComparer(ISPCMeasurement meas, double val, byte resultnr)
        {
            if (_grrMode && resultnr == (byte)TestResultType.ForcePeakValue)
            {
                //first, get comparer from measurement
                if (meas.Comparer == null)
                {
                    //second, get from sample gwg
                    ISPCSample spcSample = _spcDataProviderInterface.TryGetSPCSampleFromNr(meas.SampleNr);
                    if (spcSample != null)
                    {
                        return spcSample.GRRWeight;
                    }
                }
                else
                {
                    return (double)meas.Comparer;
                }
            }
            return val;
        }


        /// <summary>
        /// Turns a row's group columns into group values in groupnamesandtitles order. Columns
        /// missing from the row are skipped, so the list can be shorter than the column list. Keys
        /// containing Date or Time with an int value become a local short date or time string in
        /// the current culture; other values there, and any null, become empty strings. Returns
        /// null when there are no group columns.
        /// </summary>
        private List<object> GetValuesFromRowDictionary(IDictionary<string, object> rowdictionary)
        {
	        if (_groupnamesandtitles != null && _groupnamesandtitles.Count > 0)
	        {
		        List<object> values = new List<object>();

		        foreach (Tuple<string, string> groupnameandtitle in _groupnamesandtitles)
		        {
			        if (rowdictionary.TryGetValue(groupnameandtitle.Item1, out object value))
			        {
				        // A key containing both Date and Time takes the Date branch.
				        if (groupnameandtitle.Item1.Contains("Date"))
				        {
					        if (value is int date)
					        {
						        DateTimeConversions.DatabaseDateAndTime2DateTime(out var dtdate, date, 0);
						        values.Add(dtdate.LocalDateTime.ToShortDateString());
					        }
					        else values.Add(string.Empty);
				        }
				        else if (groupnameandtitle.Item1.Contains("Time"))
				        {
					        if (value is int time)
					        {
						        DateTimeConversions.DatabaseDateAndTime2DateTime(out var dttime, 0, time);
						        values.Add(dttime.LocalDateTime.ToShortTimeString());
					        }
					        else values.Add(string.Empty);
				        }
				        else if (value == null) values.Add(string.Empty);
				        else values.Add(value);
			        }
		        }

		        return values;
	        }

	        return null;
        }

		/// <summary>
		/// Two null lists are equal, and a null list never equals a non-null one. Otherwise equal
		/// length and pairwise Equals in both directions are required, so a boxed int 5 and a boxed
		/// long 5 differ.
		/// </summary>
		private static bool AreGroupValuesEquals(List<object> compare1, List<object> compare2)
		{
			if (compare1 == null && compare2 == null) return true;
			if (compare1 == null && compare2 != null) return false;
            if (compare1 != null && compare2 == null) return false;
            if (compare1.Count != compare2.Count) return false;

			for (int index = 0; index < compare1.Count; index++)
			{
				var oV1 = compare1[index];
				var oV2 = compare2[index];
				if (oV1 == null && oV2 != null) return false;
				if (oV1 != null && oV2 == null) return false;
				if (oV1 != null && !oV1.Equals(oV2)) return false;
				if (oV2 != null && !oV2.Equals(oV1)) return false;
			}
			return true;
		}

		private static object GroupValuesToObjectOrString(List<object> groupvalues)
		{
            // A null or empty list gives an empty string. A single value keeps its own type, so an
            // int still matches through the int rule of ByCategory. Several values are joined with
            // slashes: "A", 3, null gives "A/3/".
            if (groupvalues == null || groupvalues.Count == 0) return string.Empty;
			string output = string.Empty;
			if (groupvalues.Count == 1) return groupvalues.FirstOrDefault();

			int valuescounter = 0;
			foreach (var groupvalue in groupvalues)
			{
				if (valuescounter == 0)
					output = groupvalue == null || groupvalue.ToString() == string.Empty ? string.Empty : groupvalue.ToString();
				else
					output = $"{output}/{groupvalue}";
				valuescounter++;
			}

			return output;
		}

		/// <summary>
		/// Central update for one correlated result value. It finds the measurement by sample and
		/// measurement number and creates the result entry in AddData mode. It judges fail from the
		/// SPC warnings and resultcode action 2. Then it applies the value to the sample, group,
		/// resultcode and overall entries in that order. Sub-entries are created only in AddData
		/// mode and removed once their N is 0. Nothing happens for an unknown measurement or a
		/// result type the method does not define.
		/// </summary>
		[SuppressMessage("ReSharper", "UnusedMember.Global")]
        public void AddorDelResultType(int snr, int seq, byte resultnr, double val, ENStatisticModes mode, List<object> groupvalues)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            ISPCMeasurement meas = _spcDataProviderInterface.GetSPCMeasurement(snr, seq);
            if (meas != null)
            {
                TestResultTypeStatistic tres = GetTestResultTypeStatistic(resultnr);

                if (mode == ENStatisticModes.AddData && tres == null)
                {
                    tres = AddTestResultTypeStatistic(resultnr);
                }

                if (tres != null)
                {
                    // val is already multiplied by the correlation, so fac is 1.0.
                    bool fail = CheckIfResultIsFail(resultnr, val, 1.0);

                    // get the grading
                    ISPCResultcode rcod = null;
                    if (meas.ResultcodeIndex != null)
                    {
                        rcod = _allResultCodes?.Find(ByResultcodeIndexNr(meas.ResultcodeIndex.Value));
                        if (rcod != null)
                        {
                            int action = rcod.Action;
                            if (fail == false && action == 2) fail = true;
                        }
                    }

                    // Value and comparer are stored scaled: val 2.5 with unit_factor 1000 is
                    // stored as 2500.
                    double val_conv = val * tres.unit_factor;

                    double comparer = GetComparer(meas, val, resultnr) * tres.unit_factor;
                    
                    // if there is no grading selected we have sta for all  sampnr x and  resultnr y
                    try
                    {
                        GeneralStatisticsWithCategory stat_group_sample = GetStatSamp(tres, snr);
                        if (mode == ENStatisticModes.AddData && stat_group_sample == null)
                        {
                            stat_group_sample = AddStatSamp(tres, snr);
                        }

                        if (stat_group_sample != null)
                        {
                            // In GRR mode, for samples the provider knows, the entry receives the
                            // comparer and a percentage base of force range times unit_factor
                            // before the value is added. This needs the sensor assembly set by
                            // InitResultStatistics.
                            if (_grrMode && _spcDataProviderInterface.TryGetSPCSampleFromNr(snr) != null)
                            {
                                stat_group_sample.PercentageComparison = (double)(tres.unit_factor * _sensorAssembly.GetForceRange());
                                stat_group_sample.compvalue = (double)comparer;
                            }
                            
                            stat_group_sample.AddorDelWeighted(val_conv, comparer, meas.Disabled, fail, mode,
                                _method?.SPCWarnings);
                            if (stat_group_sample.N == 0)
                            {
                                tres.samp_stats?.Remove(stat_group_sample);
                            }
                        }

                        #region otptional

                        if (GroupStatistics)
                        {
                            GeneralStatisticsWithCategory stat_group_for_data = null;
                            // Query rows pass their own group values; other callers pass null and
                            // are resolved through the provider's group item tree.
                            if (groupvalues == null)
                            {
                                stat_group_for_data = SetStatGroupforData(tres, meas);
                            }
                            else
                            {
                                stat_group_for_data = SetStatGroupforData(tres, groupvalues);
                            }

                            if (stat_group_for_data != null)
                            {
                                // Group entries receive these GRR values only when the first group
                                // level was samp_weight_01.
                                if (_groupGrr && _spcDataProviderInterface.TryGetSPCSampleFromNr(snr) != null)
                                {
                                    stat_group_for_data.PercentageComparison = (double)(tres.unit_factor * _sensorAssembly.GetForceRange());
                                    stat_group_for_data.compvalue = (double)comparer;
                                }
                                stat_group_for_data.AddorDelWeighted(val_conv, comparer, meas.Disabled, fail, mode,
                                    _method?.SPCWarnings);
                                if (stat_group_for_data.N == 0)
                                {
                                    tres.group_stats.Remove(stat_group_for_data);
                                }
                            }
                        }
                        #endregion

                        if (rcod != null)
                        {
                            byte? percentage = null;
                            if (rcod.UsePercentage == true) percentage = meas.ResultcodePercentage;

                            GeneralStatisticsWithCategory stat_rod = GetStatRcod(tres, meas.ResultcodeIndex.Value, percentage);
                            if (mode == ENStatisticModes.AddData && stat_rod == null)
                            {
                                stat_rod = AddStatRcod(tres, meas.ResultcodeIndex.Value, percentage);
                            }
                            stat_rod?.AddorDelWeighted(val_conv, comparer, meas.Disabled, fail, mode, _method?.SPCWarnings);

                            if (stat_rod is {N: 0})
                            {
                                tres.rcod_stats?.Remove(stat_rod);
                            }
                        }

                        // result_nr is assigned here rather than in AddTestResultTypeStatistic, so
                        // ByResultNr finds a new entry only from this point on.
                        tres.result_nr = resultnr;

                        // add all result stat here
                        if (tres.all_result_stats != null)
                        {
                            tres.all_result_stats.AddorDelWeighted(val_conv, comparer, meas.Disabled, fail, mode, _method?.SPCWarnings);
                        }
                        else throw new ResultStatisticsNotAvailableException("Unexpected all result statistics not available error during " + methodName + " for the result: " + snr + "," + seq + "," + resultnr);
                    }
                    catch (ResultStatisticsNotAvailableException ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }
            }
        }

        /// <summary>
        /// Query path: the row's group values become one category, either a single raw value or a
        /// slash-joined string, which is found or added. An empty name only writes an empty trace
        /// line.
        /// </summary>
        private GeneralStatisticsWithCategory SetStatGroupforData(TestResultTypeStatistic tres, List<object> groupvalues)
		{
			object group_item_name;
			group_item_name = GroupValuesToObjectOrString(groupvalues);
			if (group_item_name is string nw && nw.Length < 1) Trace.WriteLine(nw);

			GeneralStatisticsWithCategory stat_group_for_data = GetStatGroup(tres, group_item_name);
			if (stat_group_for_data == null)
				stat_group_for_data = AddStatGroup(tres, group_item_name);
			return stat_group_for_data;
		}

        /// <summary>
        /// Tree path: searches the top containers in order and uses the first name found as
        /// category. If no container holds the measurement the name stays null, which ByCategory
        /// never matches. Returns null when the provider lists no containers, or after an
        /// exception, which is handled here.
        /// </summary>
        private GeneralStatisticsWithCategory SetStatGroupforData(TestResultTypeStatistic tres, ISPCMeasurement meas)
        {
            GeneralStatisticsWithCategory stat_group_for_data = null;

            try
            {
                List<IGroupItemContainer> groupitemlist = _groupdataprovider.GetGroupItemContainers();
                if (groupitemlist != null && groupitemlist.Count > 0)
                {
                    object group_item_name = "";
                    int level = 0;
                    foreach (IGroupItemContainer group in groupitemlist)
                    {
                        group_item_name = RecurseGroupItems(group, meas, group_item_name, level);
                        if (group_item_name != null) break;
                    }

                    stat_group_for_data = GetStatGroup(tres, group_item_name) ?? AddStatGroup(tres, group_item_name);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            
            return stat_group_for_data;
        }

        /// <summary>
        /// Depth-first search for the measurement by Index. A container whose first item is a
        /// measurement counts as a leaf and yields its Name when it holds the measurement.
        /// Otherwise level is raised and each child is searched with the level info at that
        /// position. For top container T holding leaf C, the result is "/C", since the caller
        /// passes an empty group_object and T's name is not added. It becomes just the empty string
        /// when that level's field is SampleNr, SAMP_SampNr or ResultcodeIndex. A non-container
        /// child throws InvalidCastException, which the caller handles.
        /// </summary>
        private object RecurseGroupItems(IGroupItemContainer group, ISPCMeasurement meas, object group_object, int level)
        {
            object group_item_name = null;
            
            if (group.Items.Count > 0 && group.Items.FirstOrDefault() is ISPCMeasurement)
            {
                if (group.Items.FirstOrDefault() is ISPCMeasurement)
                {
                    foreach (var item in group.Items)
                    {
                        if (item is ISPCMeasurement isM)
                        {
                            if (meas.Index == isM.Index) group_item_name = group.Name;
                        }
                    }
                }
            }
            else
            {
				List<IGroupLevelInfo> grouplevelsinfo = _groupdataprovider.GetGroupLevelsInfo();
                level++;
                IGroupLevelInfo groupLevelInfo = null;
                if (level > -1 && level < grouplevelsinfo.Count)
                {
                    groupLevelInfo = grouplevelsinfo[level];
                    
                    if (groupLevelInfo != null)
                    {
                        foreach (var item in group.Items)
                        {
                            group_item_name = RecurseGroupItems((IGroupItemContainer) item, meas, group_object, level);
                            if (group_item_name != null)
                            {
                                if (groupLevelInfo.FieldName == "SampleNr" ||
                                    groupLevelInfo.FieldName == "SAMP_SampNr" ||
                                    groupLevelInfo.FieldName == "ResultcodeIndex")
                                    group_item_name = group_object;
                                else group_item_name = group_object + "/" + group_item_name;
                                break;
                            }
                        }
                    }
                }
            }

            return group_item_name;
        }

        /// <summary>
        /// Linear search of the method's definitions by TestResultType value; null without a method
        /// or a match.
        /// </summary>
        private TestResultDefinition GetResultDefinitionfromMethod(byte resultnr)
        {
            if (_method != null)
            {
                foreach (TestResultDefinition testResultDefinition in _method.TestResultDefinitions)
                {
                    if ((int)testResultDefinition.TestResultType == resultnr)
                    {
                        return testResultDefinition;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Recalculates each result entry. The overall statistics and Cpk come first, then every
        /// sample, group and resultcode entry with its Cpk, and for each of these lists a
        /// statistics-over-statistics entry. SPC warnings are checked at the end because they read
        /// the computed values. Any of the three handled exceptions stops the whole pass, skipping
        /// later entries and the warning check; other exceptions propagate.
        /// </summary>
        public void CalculateStatistics()
        {
            try
            {
                if (result_stats == null) return;

                foreach (TestResultTypeStatistic tres in result_stats)
                {
                    // The list position, not the result number, is checked against the count of
                    // test result definitions: three entries need at least three definitions.
                    int index = result_stats.IndexOf(tres);
                    SpcAwareStatistics all_result_stats = tres.all_result_stats;

                    if (all_result_stats == null)
                    {
                        throw new ResultStatisticsNotAvailableException("All result statistics not available during CalculateStatistics() for the result: " + tres.result_nr);
                    }

                    // Without a method nothing is recalculated, and the warning check at the end
                    // then just clears the SPC outcome.
                    if (_method == null) continue;

                    if (_method.TestResultDefinitions == null || index >= _method.TestResultDefinitions.Count)
                    {
                        throw new TestResultDefinitionNotAvailableException("Test result definition not available during CalculateStatistics() for: " + _method + ", result nr : " + index);
                    }

                    // Specification limits are scaled like the stored values: USL 3.0 with
                    // unit_factor 1000 becomes 3000.
                    double LSL = (tres.spc_parameters.LSL * tres.unit_factor);
                    double USL = (tres.spc_parameters.USL * tres.unit_factor);

                    all_result_stats.CalculateStatistics();
                    all_result_stats.CalculateCpk(LSL, USL);

                    if (tres.samp_stats != null)
                    {
                        tres.samp_osta = null;
                        List<SpcAwareStatistics> stats_for_osta = new List<SpcAwareStatistics>();
                        foreach (var stat in tres.samp_stats)
                        {
                            if (stat != null)
                            {
                                stat.CalculateStatistics();
                                // In GRR mode each sample entry is judged against 15 percent below
                                // and above its own average comparison value: an AvgCompValue of
                                // 200 gives limits 170 and 230.
                                if (_grrMode)
                                {
                                    double modLSL = (stat.AvgCompValue * 0.85);
                                    double modUSL = (stat.AvgCompValue * 1.15);
                                    stat.CalculateCpk(modLSL, modUSL);
                                }
                                else
                                {
                                    stat.CalculateCpk(LSL, USL);
                                }
                                stats_for_osta.Add(stat);
                            }
                        }
                        // The entry over all sample entries uses the scaled specification limits,
                        // also in GRR mode. CalculateCpk runs before CalculateStatistics for it.
                        tres.samp_osta = StatisticsOverStatistics.FromStatistics(stats_for_osta);
                        tres.samp_osta.CalculateCpk(LSL, USL);
                        tres.samp_osta.CalculateStatistics();

                        // Written only when the logCondorSigmaApp switch is at Warning level or
                        // above.
                        Trace.WriteLineIf(_tslogCondorSigmaApp.TraceWarning, string.Format(CultureInfo.InvariantCulture, "show  avg from stats over stats for sample nrs : {0} min : {1} max : {2} sdv: {3}", tres.samp_osta.Avg, tres.samp_osta.Min, tres.samp_osta.Max, tres.samp_osta.StandardDev));
                    }

                    if (tres.group_stats != null)
                    {
                        tres.group_osta = null;
                        List<SpcAwareStatistics> stats_for_osta = new List<SpcAwareStatistics>();
                        foreach (var stat in tres.group_stats)
                        {
                            stat.CalculateStatistics();
                            // In GRR mode group entries use their own average comparison value, as
                            // sample entries do.
                            if (_grrMode)
                            {
                                double modLSL = (stat.AvgCompValue * 0.85);
                                double modUSL = (stat.AvgCompValue * 1.15);
                                stat.CalculateCpk(modLSL, modUSL);
                            }
                            else
                            {
                                stat.CalculateCpk(LSL, USL);
                            }
                            stats_for_osta.Add(stat);
                        }
                        tres.group_osta = StatisticsOverStatistics.FromStatistics(stats_for_osta);
                        tres.group_osta.CalculateCpk(LSL, USL);
                        tres.group_osta.CalculateStatistics();

                        Trace.WriteLineIf(_tslogCondorSigmaApp.TraceWarning, string.Format(CultureInfo.InvariantCulture, "show  avg from stats over stats for groups : {0}", tres.group_osta.Avg));
                    }

                    if (tres.rcod_stats != null)
                    {
                        tres.rcod_osta = null;
                        List<SpcAwareStatistics> stats_for_osta = new List<SpcAwareStatistics>();
                        foreach (var stat in tres.rcod_stats)
                        {
                            stat.CalculateStatistics();
                            // In GRR mode resultcode entries use the overall average comparison
                            // value rather than their own.
                            if (_grrMode)
                            {
                                double modLSL = (0.85 * all_result_stats.AvgCompValue);
                                double modUSL = (1.15 * all_result_stats.AvgCompValue);
                                stat.CalculateCpk(modLSL, modUSL);
                            }
                            else
                            {
                                stat.CalculateCpk(LSL, USL);
                            }
                            stats_for_osta.Add(stat);
                        }
                        tres.rcod_osta = StatisticsOverStatistics.FromStatistics(stats_for_osta);
                        tres.rcod_osta.CalculateCpk(LSL, USL);
                        tres.rcod_osta.CalculateStatistics();
                    }
                }

                VerifySPCWarningsForStatistics();
            }
            catch (ResultStatisticsNotAvailableException syntaxex)
            {
                // These expected exceptions are reported through HandleExpectedException and not
                // rethrown.
                Utils.HandleExpectedException(syntaxex, true, false);
            }
            catch (TestResultDefinitionNotAvailableException syntaxex)
            {
                Utils.HandleExpectedException(syntaxex, true, false);
            }
            catch (SPCParametersNotAvailableException syntaxex)
            {
                Utils.HandleExpectedException(syntaxex, true, false);
            }
        }

    }
}
