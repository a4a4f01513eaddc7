/*
 * Keeps running statistics of measurement results for each test result number. Each result number
 * is also broken down per sample, per grid group, and per result code with an optional percentage,
 * and the overall figures are checked against the method's SPC warnings. InitResultStatistics
 * (from a stored dictionary) and InitQueryResultStatistics (from query grid rows) each reset
 * result_stats, read the grid's grouping to decide whether group statistics are kept, feed every
 * value through AddorDelResultType, and then call CalculateStatistics. EnableMeasurement,
 * DisableMeasurement and ChangeGrading re-read a measurement's results from the repository and
 * adjust the same category statistics in place. An Init method must run first, because they all
 * use result_stats, _control and _allresultcodes set there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using WELRORA.Statistics;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.BridgeInterfaces;

using System.Diagnostics;

namespace WELRORA.CondorSigma
{
	/// <summary>
	/// The SPC flag and message properties raise OnPropertyChanged only when the new value differs,
	/// so assigning the same value again sends no notification.
	/// </summary>
	public class MeasurementResultStatistics : SimpleINotifyPropertyChangedImplementation
	{
		private bool _spcwarningsFail;
		/// <summary>
		/// Becomes true when a Fail-action warning reports its statistic as failing, and is reset
		/// to false at the start of every VerifySPCWarningsForStatistics.
		/// </summary>
		public bool SPCWarningsFail
		{
			get { return _spcwarningsFail; }
			set
			{
				if (_spcwarningsFail != value)
				{
					_spcwarningsFail = value;
					OnPropertyChanged("SPCWarningsFail");
				}
			}
		}

		private bool _spcwarningsWarning;
		/// <summary>
		/// Becomes true when a Warning-action warning triggers, and is reset with the other flags
		/// in VerifySPCWarningsForStatistics.
		/// </summary>
		public bool SPCWarningsWarning
		{
			get { return _spcwarningsWarning; }
			set
			{
				if (_spcwarningsWarning != value)
				{
					_spcwarningsWarning = value;
					OnPropertyChanged("SPCWarningsWarning");
				}
			}
		}

		private bool _spcwarningsBlockOperator;
		/// <summary>
		/// Becomes true when a Block-action warning triggers, and is reset with the other flags in
		/// VerifySPCWarningsForStatistics.
		/// </summary>
		public bool SPCWarningsBlockOperator
		{
			get { return _spcwarningsBlockOperator; }
			set
			{
				if (_spcwarningsBlockOperator != value)
				{
					_spcwarningsBlockOperator = value;
					OnPropertyChanged("SPCWarningsBlockOperator");
				}
			}
		}

		private string _spcFailMessage;
		/// <summary>
		/// Holds each triggered warning name prefixed by a space and followed by CRLF. The first
		/// append onto null gives " Name\r\n", because concatenating null adds nothing.
		/// </summary>
		public string SPCFailMessage
		{
			get { return _spcFailMessage; }
			set
			{
				if (_spcFailMessage != value)
				{
					_spcFailMessage = value;
					OnPropertyChanged("SPCFailMessage");
				}
			}
		}
		private string _spcWarningMessage;
		public string SPCWarningMessage
		{
			get { return _spcWarningMessage; }
			set
			{
				if (_spcWarningMessage != value)
				{
					_spcWarningMessage = value;
					OnPropertyChanged("SPCWarningMessage");
				}
			}
		}
		private string _spcBlockMessage;
		public string SPCBlockMessage
		{
			get { return _spcBlockMessage; }
			set
			{
				if (_spcBlockMessage != value)
				{
					_spcBlockMessage = value;
					OnPropertyChanged("SPCBlockMessage");
				}
			}
		}


		/// <summary>
		/// True by default. It is set false when grouping is off or the grid's first group level is
		/// by sample number or result code; AddorDelResultType, EnableMeasurement and
		/// DisableMeasurement then skip group statistics.
		/// </summary>
		public bool GroupStatistics
		{
			get { return _group_statistics; }
		}

		/// <summary>
		/// Holds one entry per result number, in the order each number first appears. Each Init
		/// method replaces it with an empty list, and lookups are linear through ByResultNr.
		/// </summary>
		public List<TestResultTypeStatistic> result_stats; //public

		/// <summary>
		/// Matches only when both categories have the same runtime type: int, long, double, decimal,
		/// string or MeasurementPercentage. A null on either side, or mixed types such as an int against a
		/// string, never matches, so a lookup misses and a new category is added.
		/// </summary>
		private static Predicate<GeneralStatisticsWithCategory> ByCategory(object category)
		{
			return delegate(GeneralStatisticsWithCategory stat)
			{
				object stat_cat = stat.Category;
				object searched_cat = category;

				if (stat_cat == null || searched_cat == null)
					return false;

				if (stat_cat.GetType() == typeof(int) && searched_cat.GetType() == typeof(int))
				{

					int samp_nr0 = (int)stat_cat;
					int samp_nr1 = (int)searched_cat;

					return (samp_nr0 == samp_nr1);
				}
				else if (stat_cat.GetType() == typeof(string) && searched_cat.GetType() == typeof(string))
				{

					string cat0 = stat_cat.ToString();
					string cat1 = searched_cat.ToString();

					return (cat0 == cat1);
				}
				else if (stat_cat.GetType() == typeof(MeasurementPercentage) &&
					searched_cat.GetType() == typeof(MeasurementPercentage))
				{
					MeasurementPercentage measpercentage0 = (MeasurementPercentage)stat_cat;
					MeasurementPercentage measpercentage1 = (MeasurementPercentage)searched_cat;

					// GetStatRcod builds a new MeasurementPercentage for every lookup, so finding
					// an existing result code category relies entirely on this Equals.
					return measpercentage0.Equals(measpercentage1);
				}
				else if (stat_cat is long || stat_cat is double || stat_cat is decimal)
					return stat_cat.Equals(searched_cat);
				return false;
			};
		}

		/// <summary>
		/// result_nr is assigned in AddorDelResultType after its updates, not when
		/// AddTestResultTypeStatistic creates the entry.
		/// </summary>
		private static Predicate<TestResultTypeStatistic> ByResultNr(byte resultnr)
		{
			return delegate(TestResultTypeStatistic tres)
			{
				return (tres.result_nr == resultnr);
			};
		}

		/// <summary>
		/// Joins the titles of the grid's group levels with "/", leaving out levels on sample
		/// number or result code. It is empty when the first level is one of those.
		/// </summary>
		public string GroupName = "";
		bool _group_statistics = true;

		MachineParameters machineParameters;
		User user;
		ITesterRepository repository;

		/// <summary>
		/// App.MachineParameters is read once, so the repository and user used later are those
		/// current at construction.
		/// </summary>
		public MeasurementResultStatistics()
		{
			machineParameters = App.MachineParameters;
			repository = machineParameters.repository;
			user = machineParameters.CurrentUser;
		}
		/// <summary>
		/// All flags and messages are cleared before checking, so they reflect only the current
		/// statistics; with no method they stay cleared. Stored values were multiplied by
		/// unit_factor, so each value is divided by it again: with a factor of 1000, an average of
		/// 2500 is checked as 2.5.
		/// </summary>
		private void VerifySPCWarningsForStatistics()
		{
			SPCWarningsFail = false;
			SPCWarningsWarning = false;
			SPCWarningsBlockOperator = false;
			SPCBlockMessage = null;
			SPCWarningMessage = null;
			SPCFailMessage = null;

			if (_method == null)
				return;

			SPCWarnings warnings = _method.SPCWarnings;
			if (warnings != null)
			{
				List<SPCWarning> warninglist = warnings.Warnings;
				if (warninglist != null && warninglist.Count > 0)
				{
					foreach (SPCWarning w in warninglist)
					{
						if (w.StatisticsType != StatisticsType.NoStats)
						{
							// The warning's result type becomes the byte result number used as the
							// key in result_stats.
							byte tr_nr = System.Convert.ToByte(w.TestResultType);
							TestResultTypeStatistic tres = GetTestResultTypeStatistic(tr_nr);

							if (tres != null)
							{
								GeneralStatistics s = tres.all_result_stats;

								if (s != null)
								{
									switch (w.StatisticsType)
									{
										case StatisticsType.Avg:
											CheckSPCWarningForValue(s.Avg / tres.unit_factor, w);
											break;
										case StatisticsType.Max:
											CheckSPCWarningForValue(s.Max / tres.unit_factor, w);
											break;
										case StatisticsType.Min:
											CheckSPCWarningForValue(s.Min / tres.unit_factor, w);
											break;
										case StatisticsType.Range:
											CheckSPCWarningForValue(s.Range / tres.unit_factor, w);
											break;
										case StatisticsType.Sdv:
											// StandardDev is nullable; an Sdv warning is skipped
											// while no deviation is available.
											if (s.StandardDev != null)
												CheckSPCWarningForValue((double) s.StandardDev / tres.unit_factor, w);
											break;
										default:
											break;
									}
								}
							}
						}
					}
					// Messages are logged with their CRLF separators removed, and only when the
					// method has at least one warning.
					if (!string.IsNullOrEmpty(this.SPCFailMessage))
					{
						Utils.ReportProgress("Show fail message:" + SPCFailMessage.Replace("\r\n", ""));
					}
					if (!string.IsNullOrEmpty(this.SPCWarningMessage))
					{
						Utils.ReportProgress("Show warning message:" + SPCWarningMessage.Replace("\r\n", ""));
					}
					if (!string.IsNullOrEmpty(this.SPCBlockMessage))
					{
						Utils.ReportProgress("Show block message:" + SPCBlockMessage.Replace("\r\n", ""));
					}
				}
			}
		}
		/// <summary>
		/// Each warning is tested only for its own action, using that action's check. A name is
		/// appended only if the message does not already contain it; this is a substring test, so a
		/// name found inside an earlier name counts as present.
		/// </summary>
		private void CheckSPCWarningForValue(double val, SPCWarning warning)
		{
			//Fail message first
			if (warning.Action == ENActions.Fail)
			{
				bool fail = warning.CheckIfValueIsFail(val, warning.TestResultType, warning.StatisticsType);
				if (fail)
				{
					if (this.SPCFailMessage == null ||
						!this.SPCFailMessage.Contains(warning.WarningName))
					{
						this.SPCFailMessage = this.SPCFailMessage + " " + warning.WarningName + "\r\n";
					}

					// Flags only move from false to true here; resetting happens only in
					// VerifySPCWarningsForStatistics.
					if (!this.SPCWarningsFail)
						this.SPCWarningsFail = fail;
				}
			}
			if (warning.Action == ENActions.Warning)
			{
				bool warn = warning.CheckIfValueIsWarning(val, warning.TestResultType, warning.StatisticsType);
				if (warn)
				{
					if (this.SPCWarningMessage == null ||
						!this.SPCWarningMessage.Contains(warning.WarningName))
					{
						this.SPCWarningMessage = this.SPCWarningMessage + " " + warning.WarningName + "\r\n";
					}

					if (!this.SPCWarningsWarning)
						this.SPCWarningsWarning = warn;
				}
			}
			if (warning.Action == ENActions.Block)
			{
				// Block warnings use the engineer-unlock check rather than a fail or warning
				// check.
				bool block = warning.CheckIfValueIsUnlockByEngineer(val, warning.TestResultType, warning.StatisticsType);
				if (block)
				{
					if (this.SPCBlockMessage == null ||
						!this.SPCBlockMessage.Contains(warning.WarningName))
					{
						this.SPCBlockMessage = this.SPCBlockMessage + " " + warning.WarningName + "\r\n";
					}
					if (!this.SPCWarningsBlockOperator)
						this.SPCWarningsBlockOperator = block;
				}
			}
		}

		/// <summary>
		/// Result codes searched by index on every result code lookup. They are supplied by
		/// InitResultStatistics or loaded from the repository in InitQueryResultStatistics.
		/// </summary>
		ObservableCollection<WELRORA.SPCDatabase.RCOD_Resultcodes> _allresultcodes;

		/// <summary>
		/// The grid whose group level descriptions and groups decide GroupName and the group
		/// category of each measurement.
		/// </summary>
		Xceed.Wpf.DataGrid.DataGridControl _control;
		IMethod _method;
		ISensorAssembly _sensorassembly;
		/// <summary>
		/// In GRR mode, SPC parameters come from the sensor's force range, and the sample and group
		/// Cpk use limits at 85% and 115% of the comparison value.
		/// </summary>
		bool _grrmode;
		/// <summary>
		/// Set when the first group level of InitResultStatistics is samp_weight_01. It makes
		/// AddorDelResultType give group statistics a comparison value and percentage base.
		/// </summary>
		bool _group_grr;

		static TraceSwitch tslogCondorSigmaApp = new TraceSwitch("logCondorSigmaApp", "");

		/// <summary>
		/// With a null dictionary, result_stats stays empty and nothing is calculated, though the
		/// control, method and modes are still stored. Each stored result enters as correlation
		/// times result in Add mode with no record, so its group is found by searching the grid's
		/// groups for the measurement.
		/// </summary>
		public void InitResultStatistics(
			ObservableCollection<SPCDatabase.RCOD_Resultcodes> rcodlist,
			Dictionary<MeasurementResultIndex, WELRORA.SPCDatabase.MRES_MeasurementResults> mresdict,
			Xceed.Wpf.DataGrid.DataGridControl meascontrol,
			IMethod method, ISensorAssembly sensorassembly, bool showgroup, bool grrmode)
		{
			_allresultcodes = rcodlist;
			_control = meascontrol;
			_method = method;
			_sensorassembly = sensorassembly;
			_grrmode = grrmode;

			this.result_stats = new List<TestResultTypeStatistic>();

			if (mresdict != null)
			{
				if (showgroup)
				{
					GroupName = "";
					int counter = 1;
					// Only the first level decides whether group statistics are kept. Later levels
					// add their titles unless they are sample number or result code levels; levels
					// titled Date, a sample number level and Operator give "Date/Operator".
					foreach (Xceed.Wpf.DataGrid.GroupLevelDescription gld in _control.GroupLevelDescriptions)
					{
						if (counter == 1)
						{
							if (gld.FieldName == "MEAS_SampleNr" || gld.FieldName == "MEAS_ResultcodeIndex")
							{
								_group_statistics = false;
								GroupName = "";
							}
							else
							{
								_group_statistics = true;
								if (gld.FieldName == "samp_weight_01")
								{
									GroupName = gld.Title.ToString();
									_group_grr = true;
								}
								else
								{
									GroupName = gld.Title.ToString();
								}
							}
						}
						else
						{
							if (gld.FieldName == "MEAS_SampleNr" || gld.FieldName == "MEAS_ResultcodeIndex")
							{
							}
							else
								GroupName = GroupName + "/" + gld.Title.ToString();
						}
						counter++;
					}
				}
				else
					_group_statistics = false;

				// Null entries in the dictionary are skipped.
				foreach (KeyValuePair<MeasurementResultIndex, SPCDatabase.MRES_MeasurementResults> kvp in mresdict)
				{
					SPCDatabase.MRES_MeasurementResults mres = null;
					if (mresdict.TryGetValue(kvp.Key, out mres))
						if (mres != null)
							AddorDelResultType(
								mres.MRES_SampleNr,
								mres.MRES_MeasurementNr,
								mres.MRES_ResultNr,
								(mres.MRES_Correlation * mres.MRES_Result),
								 WELRORA.Statistics.ENStatisticModes.Add,
								 null,
								 false);
				}
				CalculateStatistics();
			}
		}
		/// <summary>
		/// Result codes are reloaded from the repository. The sample level field here is
		/// SAMP_SampNr rather than MEAS_SampleNr, and samp_weight_01 is not treated specially, so
		/// _group_grr, _grrmode and _sensorassembly keep their earlier values.
		/// </summary>
		public void InitQueryResultStatistics(
			Xceed.Wpf.DataGrid.DataGridControl querycontrol,
			System.Data.DataRowView[] queryresults,
			bool showgroup, IMethod method )
		{
			_allresultcodes = new ObservableCollection<SPCDatabase.RCOD_Resultcodes>(
				repository.GetAllResultcodes() );

			_control = querycontrol;
			_method = method;

			this.result_stats = new List<TestResultTypeStatistic>();

			{
				if (showgroup)
				{
					Xceed.Wpf.DataGrid.GroupLevelDescriptionCollection glds = _control.GroupLevelDescriptions;
					if (glds != null)
					{
						GroupName = "";
						int counter = 1;
						foreach (Xceed.Wpf.DataGrid.GroupLevelDescription gld in glds)
						{
							if (counter == 1)
							{
								if (gld.FieldName == "SAMP_SampNr" || gld.FieldName == "MEAS_ResultcodeIndex")
								{
									this._group_statistics = false;
									GroupName = "";
								}
								else
								{
									this._group_statistics = true;
									GroupName = gld.Title.ToString();
								}
							}
							else
							{
								if (gld.FieldName == "SAMP_SampNr" || gld.FieldName == "MEAS_ResultcodeIndex")
								{
								}
								else
									GroupName = GroupName + "/" + gld.Title.ToString();
							}
							counter++;
						}
					}
				}
				else
					this._group_statistics = false;

				int i = 0;
				// Each row is passed as the record, so SetStatGroupforData matches its group by
				// the row's own field values. The columns are unboxed as int, int, byte, double
				// and double, so they must have exactly those types.
				foreach (System.Data.DataRowView row in queryresults)
				{
					object o0 = row["MRES_SampleNr"];
					object o1 = row["MRES_MeasurementNr"];
					object o2 = row["MRES_ResultNr"];
					object o3 = row["MRES_Result"];
					object o4 = row["MRES_Correlation"];

					if (o0 != null && o1 != null && o2 != null && o3 != null && o4 != null)
						AddorDelResultType(
							(int)o0, (int)o1, (byte)o2,
							(double)o4 * (double)o3,
							WELRORA.Statistics.ENStatisticModes.Add,
							row,
							false);
					i++;
				}

				// Inside CalculateStatistics, CannotCalculateCpkException is caught only around
				// the single statistics. One raised by a statistics-over-statistics Cpk call
				// reaches this handler instead.
				try
				{
					CalculateStatistics();
				}
				catch (CannotCalculateCpkException cce)
				{
					Utils.HandleExpectedException(cce, true);
				}
			}
		}


		/// <summary>
		/// Returns null when no entry exists for the result number.
		/// </summary>
		public TestResultTypeStatistic GetTestResultTypeStatistic(byte resultnr)
		{
			return result_stats.Find(ByResultNr(resultnr));
		}
		/// <summary>
		/// An entry is created only for result numbers defined in the current method; otherwise
		/// null is returned and AddorDelResultType drops the value. SetUserUnitforTestResult runs
		/// before UnitCurrentTestResultPreset is read, since the factor and unit come from that
		/// call.
		/// </summary>
		public TestResultTypeStatistic AddTestResultTypeStatistic(byte resultnr)
		{
			TestResultTypeStatistic tresfound = new TestResultTypeStatistic();
			tresfound.all_result_stats = new GeneralStatistics();
			tresfound.rcod_stats = new ObservableCollection<GeneralStatisticsWithCategory>();
			tresfound.group_stats = new ObservableCollection<GeneralStatisticsWithCategory>();
			tresfound.samp_stats = new ObservableCollection<GeneralStatisticsWithCategory>();
			tresfound.unit_factor = 1;
			tresfound.unit_name = "";
			tresfound.spc_parameters = new SPCParameters();

			TestResultDefinition trd = GetResultDefinitionfromMethod(resultnr);
			if (trd != null)
			{
				TestResultUnitSettings.SetUserUnitforTestResult(user, trd.TestResultType);
				tresfound.result_filter = trd.FilterResult;
				tresfound.unit_factor = UnitCurrentTestResultPreset.Factor;
				tresfound.unit_name = UnitCurrentTestResultPreset.Unit;

				// In GRR mode the full range is expressed in user units: a force range of 50 with
				// a factor of 1000 gives 50000.
				if( this._grrmode && _sensorassembly != null )
				{
					double fullrange = _sensorassembly.GetForceRange() * tresfound.unit_factor;
					tresfound.spc_parameters = SPCParameters.ForGRRAnalysis( fullrange );
					tresfound.all_result_stats.ControlLimitFactor = tresfound.spc_parameters.TimesSigmaForLimitCalculations;
				}
				else
				{
					// Without method SPC parameters, a default SPCParameters is kept and the
					// control limit factor is left at its default.
					SPCParameters spc = trd.SPCParameters;
					if (spc != null)
					{
						tresfound.unit_name = UnitCurrentTestResultPreset.Unit;
						tresfound.spc_parameters = spc;
						tresfound.all_result_stats.ControlLimitFactor = spc.TimesSigmaForLimitCalculations;
					}
				}
				this.result_stats.Add(tresfound);
				return tresfound;

			}
			return null;
		}

		/// <summary>
		/// Returns false with no method or no SPC warnings, and true if the check throws, so an
		/// error counts the result as failed. Callers pass either the raw result with its
		/// correlation as fac, or a value already correlated with fac 1.
		/// </summary>
		public bool CheckIfResultIsFail(byte resultnr, double val, double fac)
		{
			try
			{
				bool resultisfail = false;
				TestResultType tr = (TestResultType)resultnr;
				if (_method != null)
				{
					SPCWarnings warnings = _method.SPCWarnings;
					if (warnings != null && warnings.CheckIfValueIsFail(val, fac, tr))
					{
						resultisfail = true;
					}
				}
				return resultisfail;

			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
			return true;
		}

		/// <summary>
		/// The group collection is copied to a list for Find. ByCategory needs the same runtime
		/// type, so a group name stored as a string never matches a numeric key.
		/// </summary>
		private GeneralStatisticsWithCategory GetStatGroup(TestResultTypeStatistic tres, object group_item_name)
		{
			List<GeneralStatisticsWithCategory> grouplist = tres.group_stats.ToList();
			return grouplist.Find(ByCategory(group_item_name));
		}
		/// <summary>
		/// A new category takes the overall statistics' control limit factor as it is at creation.
		/// </summary>
		private GeneralStatisticsWithCategory AddStatGroup(TestResultTypeStatistic tres, object group_item_name)
		{
			GeneralStatisticsWithCategory stat = new GeneralStatisticsWithCategory()
			{
				Category = group_item_name
			};
			stat.ControlLimitFactor = tres.all_result_stats.ControlLimitFactor;

			if (tres.group_stats == null)
				tres.group_stats = new ObservableCollection<GeneralStatisticsWithCategory>();
			tres.group_stats.Add(stat);
			return stat;
		}

		/// <summary>
		/// Sample categories are keyed by the boxed int sample number.
		/// </summary>
		private GeneralStatisticsWithCategory GetStatSamp(TestResultTypeStatistic tres, int sampnr)
		{
			List<GeneralStatisticsWithCategory> samplist = tres.samp_stats.ToList();
			return samplist.Find(ByCategory(sampnr));
		}
		private GeneralStatisticsWithCategory AddStatSamp(TestResultTypeStatistic tres, int sampnr)
		{
			GeneralStatisticsWithCategory stat = new GeneralStatisticsWithCategory();
			stat.Category = sampnr;
			stat.ControlLimitFactor = tres.all_result_stats.ControlLimitFactor;

			if (tres.samp_stats == null)
				tres.samp_stats = new ObservableCollection<GeneralStatisticsWithCategory>();
			tres.samp_stats.Add(stat);
			return stat;
		}

		/// <summary>
		/// Returns null for an unknown result code index. The key pairs the code with the
		/// percentage, which callers pass as null for codes without a percentage, so the same code
		/// at different percentages gives separate categories.
		/// </summary>
		private GeneralStatisticsWithCategory GetStatRcod(TestResultTypeStatistic tres, long indexnr, byte? percentage)
		{
			SPCDatabase.RCOD_Resultcodes rcodfound = _allresultcodes.ToList().Find(Predicates.ByResultcodeIndexNr(indexnr));
			if (rcodfound == null)
				return null;
			MeasurementPercentage measp = new MeasurementPercentage()
			{
				Percentage = percentage,
				RCOD_Code = rcodfound
			};
			List<GeneralStatisticsWithCategory> rcodlist = tres.rcod_stats.ToList();
			return rcodlist.Find(ByCategory(measp));
		}
		/// <summary>
		/// An index not found in _allresultcodes still creates a category whose RCOD_Code is null.
		/// </summary>
		private GeneralStatisticsWithCategory AddStatRcod(TestResultTypeStatistic tres, long indexnr, byte? percentage)
		{
			GeneralStatisticsWithCategory stat = new GeneralStatisticsWithCategory();
			MeasurementPercentage measp = new MeasurementPercentage();
			measp.Percentage = percentage;
			measp.RCOD_Code = _allresultcodes.ToList().Find(Predicates.ByResultcodeIndexNr(indexnr));
			stat.Category = measp;
			stat.ControlLimitFactor = tres.all_result_stats.ControlLimitFactor;

			if (tres.rcod_stats == null)
				tres.rcod_stats = new ObservableCollection<GeneralStatisticsWithCategory>();
			tres.rcod_stats.Add(stat);
			return stat;
		}

		/// <summary>
		/// Each stored result of the measurement is enabled as an observation in its sample, group,
		/// overall and result code statistics. Missing sample and result code categories are
		/// created; CalculateStatistics is not called here.
		/// </summary>
		public void EnableMeasurement(SPCDatabase.MEAS_Measurements meas)
		{
			string method_name = System.Reflection.MethodBase.GetCurrentMethod().Name;

			List<SPCDatabase.MRES_MeasurementResults> mreslist = repository.GetMeasurementResults(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr);
			SPCDatabase.RCOD_Resultcodes rcodfound = null;
			if (meas.MEAS_ResultcodeIndex != null)
				rcodfound = _allresultcodes.ToList().Find(Predicates.ByResultcodeIndexNr(meas.MEAS_ResultcodeIndex.Value));

			foreach (SPCDatabase.MRES_MeasurementResults mres in mreslist)
			{
				bool resultisfail = CheckIfResultIsFail(
						mres.MRES_ResultNr,
						mres.MRES_Result,
						mres.MRES_Correlation);
				bool skipresult = false;

				if (rcodfound != null)
				{
					Int32 rcodaction = rcodfound.RCOD_ResultcodeAction;
					// Result code action 2 makes a passing result count as failed. Action 4 leaves
					// the result out entirely and is checked only when the first condition did not
					// apply.
					if (resultisfail == false && rcodaction == 2)
						resultisfail = true;
					else if (rcodaction == 4)
						skipresult = true;
				}

				if (skipresult == false)
				{
					try
					{
						TestResultTypeStatistic tres = result_stats.Find(ByResultNr(mres.MRES_ResultNr));
						if (tres != null)
						{
							// Uses the same scaling as AddorDelResultType: result times
							// correlation times unit factor.
							double val = mres.MRES_Result *
									mres.MRES_Correlation * tres.unit_factor;

							GeneralStatisticsWithCategory stat = GetStatSamp(tres, mres.MRES_SampleNr);
							if (stat == null)
								stat = AddStatSamp(tres, mres.MRES_SampleNr);
							if (stat != null)
								stat.EnableObservation(
									val,
									resultisfail);

							if (this._group_statistics)
							{
								// No record is passed, so the group is found by searching the
								// grid's groups for this measurement's MEAS_Index.
								GeneralStatisticsWithCategory stat_group = SetStatGroupforData(tres, meas, null);
								if (stat_group != null)
									stat_group.EnableObservation(
										val,
										resultisfail);
							}

							if (tres.all_result_stats == null)
								throw new ResultStatisticsNotAvailableException(
										"Unexpected all result statistics not available error during " +
										method_name + " for the result: " +
										mres.MRES_SampleNr + "," +
										mres.MRES_MeasurementNr + "," + mres.MRES_ResultNr);

							tres.all_result_stats.EnableObservation(
									val,
									resultisfail);


							if (rcodfound != null)
							{
								byte? perc = null;
								if (rcodfound.RCOD_ResultcodePercentage)
									perc = meas.MEAS_Percentage;

								GeneralStatisticsWithCategory rcod_stat = GetStatRcod(tres, meas.MEAS_ResultcodeIndex.Value, perc);

								if (rcod_stat == null)
									rcod_stat = AddStatRcod(tres, meas.MEAS_ResultcodeIndex.Value, perc);

								if (rcod_stat != null)
									rcod_stat.EnableObservation(val, resultisfail) ;
							}
						}
					}
					catch (ResultStatisticsNotAvailableException rsn)
					{ Utils.HandleException(rsn); }
				}
			}
		}


		/// <summary>
		/// Mirrors EnableMeasurement but creates no missing sample or result code categories. Only
		/// action 2 is checked; action 4 is not tested here.
		/// </summary>
		public void DisableMeasurement(SPCDatabase.MEAS_Measurements meas)
		{
			string method_name = System.Reflection.MethodBase.GetCurrentMethod().Name;

			List<SPCDatabase.MRES_MeasurementResults> mreslist = repository.GetMeasurementResults(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr);
			SPCDatabase.RCOD_Resultcodes rcodfound = null;
			if (meas.MEAS_ResultcodeIndex != null)
				rcodfound = _allresultcodes.ToList().Find(Predicates.ByResultcodeIndexNr( meas.MEAS_ResultcodeIndex.Value ));
			foreach (SPCDatabase.MRES_MeasurementResults mres in mreslist)
			{
				bool resultisfail = CheckIfResultIsFail(
						mres.MRES_ResultNr,
						mres.MRES_Result,
						mres.MRES_Correlation);
				if (rcodfound != null)
				{
					Int32 rcodaction = rcodfound.RCOD_ResultcodeAction;
					if (resultisfail == false && rcodaction == 2)
						resultisfail = true;
				}
				try
				{
					TestResultTypeStatistic tres = result_stats.Find(ByResultNr(mres.MRES_ResultNr));
					if (tres != null)
					{
						double val = mres.MRES_Result *
								mres.MRES_Correlation * tres.unit_factor;

						GeneralStatisticsWithCategory stat = GetStatSamp(tres, mres.MRES_SampleNr);
						if (stat != null)
							stat.DisableObservation(
								val,
								resultisfail);


						if (this._group_statistics)
						{
							GeneralStatisticsWithCategory stat_group = SetStatGroupforData(tres, meas, null);
							if (stat_group != null)
								stat_group.DisableObservation(
									val,
									resultisfail);
						}

						if (tres.all_result_stats == null)
							throw new ResultStatisticsNotAvailableException(
									"Unexpected all result statistics not available error during " +
									method_name + " for the result: " +
									mres);

						tres.all_result_stats.DisableObservation(
								val,
								resultisfail);


						if (rcodfound != null)
						{
							byte? perc = null;
							if (rcodfound.RCOD_ResultcodePercentage)
								perc = meas.MEAS_Percentage;

							GeneralStatisticsWithCategory rcod_stat = GetStatRcod(tres, meas.MEAS_ResultcodeIndex.Value, perc);
							if (rcod_stat != null)
								rcod_stat.DisableObservation(val, resultisfail);
						}
					}
				}
				catch (ResultStatisticsNotAvailableException rsn)
				{ Utils.HandleException(rsn); }
			}
		}

		/// <summary>
		/// Moves each of the measurement's results from the old result code category to the new
		/// one. The old category is removed once its count reaches zero, and only these two
		/// categories are recalculated. Sample, group and overall statistics are left unchanged.
		/// </summary>
		public void ChangeGrading(
			SPCDatabase.MEAS_Measurements meas,
			SPCDatabase.RCOD_Resultcodes old_grading,
			SPCDatabase.RCOD_Resultcodes new_grading,
			byte? old_percentage,
			byte? new_percentage )
		{
			string method_name = System.Reflection.MethodBase.GetCurrentMethod().Name;

			List<SPCDatabase.MRES_MeasurementResults> mreslist = repository.GetMeasurementResults(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr);

			foreach (SPCDatabase.MRES_MeasurementResults mres in mreslist)
			{
				TestResultTypeStatistic tres = result_stats.Find(ByResultNr(mres.MRES_ResultNr));
				try
				{
					if (tres != null)
					{
						double valuetimescorrelation = mres.MRES_Result *
							mres.MRES_Correlation * tres.unit_factor;

						bool resultisfail = CheckIfResultIsFail(
							mres.MRES_ResultNr,
							mres.MRES_Result,
							mres.MRES_Correlation);
						// Kept separate so a reject decision from the old grading does not carry
						// over to the new one; each grading applies its own RejectPart rule to the
						// same base result.
						bool groupedfail = resultisfail;

						GeneralStatisticsWithCategory rcod_stat = GetStatRcod(tres, old_grading.RCOD_Index, old_percentage);
						if (rcod_stat != null)
						{
							if (groupedfail == false &&
								old_grading.RCOD_ResultcodeAction ==
									System.Convert.ToByte(ENResultAction.RejectPart))
								groupedfail = true;
							rcod_stat.AddorDelWeighted(
								valuetimescorrelation,
								meas.MEAS_Disabled, groupedfail, WELRORA.Statistics.ENStatisticModes.Del, true);

							if (rcod_stat.N == 0)
							{
								tres.rcod_stats.Remove(rcod_stat);
								rcod_stat = null;
							}
							else
								rcod_stat.CalculateStatistics();
						}

						rcod_stat = GetStatRcod(tres, new_grading.RCOD_Index, new_percentage);
						if (rcod_stat == null)
							rcod_stat = AddStatRcod(tres, new_grading.RCOD_Index, new_percentage);
						if (rcod_stat != null)
						{

							if (resultisfail == false &&
								new_grading.RCOD_ResultcodeAction ==
									System.Convert.ToByte(ENResultAction.RejectPart))
								resultisfail = true;

							rcod_stat.AddorDelWeighted(
								valuetimescorrelation,
								meas.MEAS_Disabled, resultisfail, WELRORA.Statistics.ENStatisticModes.Add, true);
							rcod_stat.CalculateStatistics();
						}
					}
				}
				catch (ResultStatisticsNotAvailableException rsn)
				{ Utils.HandleException(rsn); }
			}
		}



		/// <summary>
		/// val must already include the correlation; unit_factor is applied here. Nothing happens
		/// when the repository has no such measurement, or when no statistic exists for the result
		/// number. In Del mode missing categories are not created, and categories whose count drops
		/// to zero are removed.
		/// </summary>
		public void AddorDelResultType(int snr, int seq, byte resultnr, double val,
					ENStatisticModes mode, DataRowView record, bool afterload)
		{
			string method_name = System.Reflection.MethodBase.GetCurrentMethod().Name;

			SPCDatabase.MEAS_Measurements meas = repository.GetMeasurement( snr, seq );
			if (meas != null)
			{
				TestResultTypeStatistic tres = GetTestResultTypeStatistic(resultnr);
				if (mode == WELRORA.Statistics.ENStatisticModes.Add &&
					tres == null)
					tres = AddTestResultTypeStatistic(resultnr);

				if (tres != null)
				{
					// The factor is 1 because val already includes the correlation.
					bool resultisfail = CheckIfResultIsFail(resultnr, val, 1);


					SPCDatabase.RCOD_Resultcodes rcodfound=null;
					if( meas.MEAS_ResultcodeIndex != null && this._allresultcodes != null )
					{
						List<SPCDatabase.RCOD_Resultcodes> allrescodes =
							_allresultcodes.ToList();
						if (allrescodes != null)
						{
							rcodfound = allrescodes.Find(Predicates.ByResultcodeIndexNr(meas.MEAS_ResultcodeIndex.Value));
							if (rcodfound != null)
							{
								Int32 rcodaction = rcodfound.RCOD_ResultcodeAction;
								if (resultisfail == false && rcodaction == 2)
									resultisfail = true;
							}
						}
					}

					try
					{
						GeneralStatisticsWithCategory stat = GetStatSamp(tres, snr);
						if ((mode == WELRORA.Statistics.ENStatisticModes.Add) &&
							(stat == null))
							stat = AddStatSamp(tres, snr);

						if (stat != null)
						{
							// In GRR mode the sample's comparison value and the percentage base
							// are in user units. The overall statistics take the comparison value
							// of the sample added last.
							if (this._grrmode)
							{
								SPCDatabase.SAMP_Samples samp = repository.TryGetSampleFromNr(snr);
								if (samp != null)
								{
									stat.PercentageComparison = tres.unit_factor * _sensorassembly.GetForceRange();
									stat.compvalue = samp.SAMP_ComparisonValue * tres.unit_factor;
									tres.all_result_stats.compvalue = stat.compvalue;
								}
							}
							// Only the sample category receives the caller's afterload flag;
							// group, result code and overall statistics always get true.
							stat.AddorDelWeighted(
								val * tres.unit_factor,
								meas.MEAS_Disabled, resultisfail, mode, afterload);

							// Dropping an emptied sample category means a later Add for that
							// sample creates a fresh one.
							if (stat.N == 0)
							{
								ObservableCollection<GeneralStatisticsWithCategory> samplist = tres.samp_stats;
								if (samplist != null)
								{
									samplist.Remove(stat);
								}
							}
						}

						if (_group_statistics)
						{
							GeneralStatisticsWithCategory stat_group = SetStatGroupforData(tres, meas, record);
							if (stat_group != null)
							{
								if (this._group_grr)
								{
									SPCDatabase.SAMP_Samples samp = repository.TryGetSampleFromNr(snr);
									if (samp != null)
									{
										stat_group.PercentageComparison = tres.unit_factor * _sensorassembly.GetForceRange();
										stat_group.compvalue = samp.SAMP_ComparisonValue * tres.unit_factor;
									}
								}

								stat_group.AddorDelWeighted(
									val * tres.unit_factor,
									meas.MEAS_Disabled, resultisfail, mode, true);

								if (stat_group.N == 0)
									tres.group_stats.Remove(stat_group);
							}
						}

						if (rcodfound != null)
						{
							byte? perc = null;
							if (rcodfound.RCOD_ResultcodePercentage)
								perc = meas.MEAS_Percentage;

							GeneralStatisticsWithCategory rcod_stat = GetStatRcod(tres, meas.MEAS_ResultcodeIndex.Value, perc);
							if ((mode == WELRORA.Statistics.ENStatisticModes.Add) &&
								(rcod_stat == null))
								rcod_stat = AddStatRcod(tres, meas.MEAS_ResultcodeIndex.Value, perc);

							if (rcod_stat != null)
							{
								rcod_stat.AddorDelWeighted(val * tres.unit_factor,
									meas.MEAS_Disabled, resultisfail, mode, true);

								if (rcod_stat.N == 0)
									tres.rcod_stats.Remove(rcod_stat);
							}
						}

						// ByResultNr finds this entry only once result_nr has been set here.
						tres.result_nr = resultnr;
						if (tres.all_result_stats != null)
						{
							tres.all_result_stats.AddorDelWeighted(
								val * tres.unit_factor,
								meas.MEAS_Disabled, resultisfail, mode, true);
						}
						else
							throw new ResultStatisticsNotAvailableException(
								"Unexpected all result statistics not available error during " +
								method_name + " for the result: " + snr + "," + seq + "," + resultnr);
					}
					catch (ResultStatisticsNotAvailableException rsn)
					{
						Utils.HandleException(rsn);
					}
				}
			}
		}

		/// <summary>
		/// With a record, each group level's field value is compared with the names of the
		/// top-level groups. Every match gets or creates a category named by that group, and a
		/// later match replaces the earlier one. Without a record, the groups are searched for the
		/// measurement and the found path becomes the category. Returns null when the grid has no
		/// groups, or when an exception is handled.
		/// </summary>
		private GeneralStatisticsWithCategory SetStatGroupforData(
			TestResultTypeStatistic tres,
			SPCDatabase.MEAS_Measurements meas,
			DataRowView record )
		{
			GeneralStatisticsWithCategory stat = null;
			try
			{
				if (this._control.Items.Groups != null)
				{
					object gi = "";

					if (record != null)
					{

						foreach (Xceed.Wpf.DataGrid.GroupLevelDescription gld in _control.GroupLevelDescriptions)
						{
							object o = record[gld.FieldName];
							if (o.GetType() != typeof(System.DBNull))
							{
								foreach (CollectionViewGroup cvg in _control.Items.Groups)
								{
									gi = cvg.Name;
									if (o.Equals(gi))
									{
										stat = GetStatGroup(tres, gi);
										if (stat == null)
											stat = AddStatGroup(tres, gi);
									}
								}
							}
						}
					}
					else
					{
						int level = 0;
						foreach (CollectionViewGroup cvg in _control.Items.Groups)
						{
							// gi starts as "" and is passed as the prefix. After a group that does
							// not contain the measurement, gi is null, which concatenates as
							// empty.
							gi = RecurseGroupItems(cvg, meas, gi, level);
							if (gi != null)
								break;
						}

						stat = GetStatGroup(tres, gi);
						if (stat == null)
							stat = AddStatGroup(tres, gi);
					}
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
			return stat;
		}

		/// <summary>
		/// A leaf group returns its own name when one of its MEAS_Measurements has the same
		/// MEAS_Index. A leaf whose first item is another type, such as a DataRowView, returns
		/// null.
		/// </summary>
		private object RecurseGroupItems(CollectionViewGroup group, SPCDatabase.MEAS_Measurements meas, object group_object, int level)
		{
			object returnvalue = null;
			// A leaf group holds measurements, which are compared by MEAS_Index. A group holding
			// subgroups, or no items, is handled as an inner group and descends one level deeper.
			if (group.Items.Count > 0 && !(group.Items[0] is CollectionViewGroup))
			{
				Type itemtype = group.Items[0].GetType();

				if (itemtype == typeof(WELRORA.SPCDatabase.MEAS_Measurements))
				{
					foreach (object o in group.Items)
					{
						WELRORA.SPCDatabase.MEAS_Measurements meas_iter = o as WELRORA.SPCDatabase.MEAS_Measurements;
						if (meas_iter != null)
							if (meas.MEAS_Index == meas_iter.MEAS_Index)
							{
								returnvalue = group.Name;
							}
					}
				}
			}
			else
			{
				// The level is raised before reading the description, so subgroups of a top-level
				// group are described by GroupLevelDescriptions[1]. Returns null when there are no
				// deeper descriptions.
				level++;
				Xceed.Wpf.DataGrid.GroupLevelDescription gld = null;
				if (level > -1 && level < _control.GroupLevelDescriptions.Count)
				{
					gld = _control.GroupLevelDescriptions[level];
					if (gld != null)
					{
						foreach (CollectionViewGroup cvg in group.Items)
						{
							returnvalue = RecurseGroupItems(cvg, meas, group_object, level);
							if (returnvalue != null)
							{
								// Sample number and result code levels add nothing to the path.
								// For other levels the path is the prefix, "/", then the found
								// value: with a "" prefix and a leaf "Smith" the result is
								// "/Smith".
								if (
									gld.FieldName == "MEAS_SampleNr" ||
									gld.FieldName == "SAMP_SampNr" ||
									gld.FieldName == "MEAS_ResultcodeIndex")
								{
									returnvalue = group_object;
									break;

								}
								returnvalue = group_object + "/" + returnvalue;
								break;
							}
						}
					}
				}
			}
			return returnvalue;
		}

		/// <summary>
		/// Returns the first definition whose result type's integer value equals the result number,
		/// or null without a method.
		/// </summary>
		private TestResultDefinition GetResultDefinitionfromMethod(byte resultnr)
		{
			if (_method != null)
			{
				foreach (TestResultDefinition trd in _method.TestResultDefinitions)
				{
					if (((int)trd.TestResultType) == resultnr)
						return trd;
				}
			}
			return null;
		}

		/// <summary>
		/// For each result type, this computes the overall statistics with Cpk, then each sample,
		/// group and result code category with its own Cpk, then statistics over each category
		/// list. Nothing is calculated without a method. The exceptions caught at the end abandon
		/// the remaining result types and skip VerifySPCWarningsForStatistics.
		/// </summary>
		public void CalculateStatistics()
		{
			try
			{
				foreach (TestResultTypeStatistic tes in result_stats)
				{
					// This is the entry's position in result_stats, not its result number. It is
					// only checked against the number of definitions: with 3 definitions, a fourth
					// entry at position 3 throws.
					int res_nr = result_stats.IndexOf(tes);

					GeneralStatistics s = tes.all_result_stats;

					if (s == null)
					{
						throw new ResultStatisticsNotAvailableException("All result statistics not available during CalculateStatistics() for the result: " + tes.result_nr);
					}

					if (this._method != null)
					{

						if (_method.TestResultDefinitions == null || res_nr >= _method.TestResultDefinitions.Count)
						{
							throw new TestResultDefinitionNotAvailableException("Test result definition not available during CalculateStatistics() for: " + _method + ", result nr : " + res_nr);
						}

						// Limits are scaled to match the stored values: LSL 1.2 and USL 1.8 with a
						// factor of 1000 become 1200 and 1800.
						double lsl = tes.spc_parameters.LSL * tes.unit_factor;
						double usl = tes.spc_parameters.USL * tes.unit_factor;

						//calculate result over result statistics
						s.CalculateStatistics();
						try
						{
							s.CalculateCpk(lsl, usl);
						}
						catch (CannotCalculateCpkException cce)
						{
							Utils.HandleExpectedException(cce, true);
						}

						//calculate sample over sample statistics
						if (tes.samp_stats != null)
						{
							// Cleared first, so if building fails the property is null rather than
							// holding the previous result.
							tes.samp_osta = null;
							List<GeneralStatistics> sam_list = new List<GeneralStatistics>();
							foreach (GeneralStatisticsWithCategory sam_stat in tes.samp_stats)
							{
								if (sam_stat != null)
								{
									try
									{
										sam_stat.CalculateStatistics();
										if (this._grrmode)
										{
											// The limits are 85% and 115% of the sample's
											// comparison value, passed lower first: a comparison
											// value of 100 gives 85 and 115.
											double finalUSL = sam_stat.compvalue * 0.85;
											double finalLSL = sam_stat.compvalue * 1.15;
											sam_stat.CalculateCpk(finalUSL, finalLSL);
										}
										else
											sam_stat.CalculateCpk(lsl, usl);
										// A category whose Cpk cannot be computed keeps its own
										// statistics but is left out of the statistics over
										// statistics.
										sam_list.Add(sam_stat);
									}
									catch (CannotCalculateCpkException cce)
									{
										Utils.HandleExpectedException(cce, true);
									}
								}
							}

							// The statistics over statistics always use the method's LSL and USL,
							// even in GRR mode.
							tes.samp_osta = StatisticsOverStatistics.FromStatistics(sam_list);
							tes.samp_osta.CalculateCpk(lsl, usl);
							tes.samp_osta.CalculateStatistics();

							System.Diagnostics.Trace.WriteLineIf(tslogCondorSigmaApp.TraceWarning, string.Format(
							CultureInfo.InvariantCulture,
							"show  avg from stats over stats for sample nrs : {0} min : {1} max : {2} sdv: {3}",
							tes.samp_osta.Avg, tes.samp_osta.Min, tes.samp_osta.Max, tes.samp_osta.StandardDev));
						}

						//calculate group over group statistics
						if (tes.group_stats != null)
						{
							tes.group_osta = null;
							List<GeneralStatistics> grp_list = new List<GeneralStatistics>();
							foreach (GeneralStatisticsWithCategory grp_stat in tes.group_stats)
							{
								try
								{
									grp_stat.CalculateStatistics();
									if (this._grrmode)
									{
										double finalUSL = grp_stat.compvalue * 0.85;
										double finalLSL = grp_stat.compvalue * 1.15;
										grp_stat.CalculateCpk(finalUSL, finalLSL);
									}
									else
										grp_stat.CalculateCpk(lsl, usl);
									grp_list.Add(grp_stat);
								}
								catch (CannotCalculateCpkException cce)
								{
									Utils.HandleExpectedException(cce, true);
								}
							}
							tes.group_osta = StatisticsOverStatistics.FromStatistics(grp_list);
							tes.group_osta.CalculateCpk(lsl, usl);
							tes.group_osta.CalculateStatistics();

							System.Diagnostics.Trace.WriteLineIf(tslogCondorSigmaApp.TraceWarning, string.Format(
							CultureInfo.InvariantCulture,
							"show  avg from stats over stats for groups : {0}",
							tes.group_osta.Avg));
						}

						//calculate resultcode over resultcode statistics
						if (tes.rcod_stats != null)
						{
							tes.rcod_osta = null;
							List<GeneralStatistics> rcod_list = new List<GeneralStatistics>();
							foreach (GeneralStatisticsWithCategory rcod_stat in tes.rcod_stats)
							{
								try
								{
									rcod_stat.CalculateStatistics();
									// Result code categories in GRR mode use the overall
									// comparison value, which AddorDelResultType took from the
									// most recently added sample.
									if (this._grrmode)
										rcod_stat.CalculateCpk(0.85 * s.compvalue, 1.15 * s.compvalue);
									else
										rcod_stat.CalculateCpk(lsl, usl);
									rcod_list.Add(rcod_stat);
								}
								catch (WELRORA.Statistics.CannotCalculateCpkException cce)
								{
									Utils.HandleExpectedException(cce, true);
								}
							}
							tes.rcod_osta = StatisticsOverStatistics.FromStatistics(rcod_list);
							tes.rcod_osta.CalculateCpk(lsl, usl);
							tes.rcod_osta.CalculateStatistics();
						}
					}
				}

				// SPC warnings are checked only after every result type has been calculated
				// without an exception escaping the loop.
				VerifySPCWarningsForStatistics();
			}

			catch (ResultStatisticsNotAvailableException rsn)
			{
				Utils.HandleExpectedException(rsn, true);
			}
			catch (TestResultDefinitionNotAvailableException tdn)
			{
				Utils.HandleExpectedException(tdn, true);
			}
			catch (SPCParametersNotAvailableException spc)
			{
				Utils.HandleExpectedException(spc, true);
			}

		}

	}
}
