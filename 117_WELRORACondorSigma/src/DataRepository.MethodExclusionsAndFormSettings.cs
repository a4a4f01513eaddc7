/*
 * Decides which test methods may be used with which testers and user groups, picks a usable method
 * for a sensor assembly, and stores per-method, per-form display settings. Queries and inserts
 * against the shared _dataContext run inside lock(syncObject), and most public methods first log
 * their own name when verbose tracing is on. An exclusion is a row in METS_MethodsNotForTester or
 * MEUG_MethodsNotForUserGroup: if the row exists, the pairing is excluded, so enabling a pairing
 * deletes its row and disabling it inserts one. A form-settings row (MEFO) is created with
 * defaults the first time it is read, and its filter and SPC fields hold XML text stored as byte
 * arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using MvvmFoundation.Wpf;
using WELRORA.MeasurementResultStats;
using WELRORA.PersistentSettings;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.Statistics;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged.BackwardsCompatibleSerialization;
using WELRORA.XceedDatagridExtensions;
using System.IO;
using System.Xml;

using DataGrid = Xceed.Wpf.DataGrid;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
	public partial class DataRepository : IDataRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
	{
		#region Public methods
		/// <summary>
		/// Scans the methods in the order the context returns them and gives back the MethodNr of
		/// the first one that passes every filter. The filters are the automation flag, the force
		/// range, being a pull or shear method, sensor suitability and CheckSensorSerialMethodNr.
		/// Returns null when nothing passes or when an exception is thrown.
		/// </summary>
		public int? GetFirstValidMethodforAssembly(ISensorAssembly sensorassembly, bool automationMethods)
		{
			if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
				LogSend(Utils45.GetNameOfCallingFunction());

			// Method settings and sensor checks run under the same lock, so the context is not
			// queried from another thread during the scan.
			lock (syncObject)
			{
				try
				{
					foreach (METH_Methods meth in _dataContext.METH_Methods)
					{
						// do we need to check this method?
						if (meth.METH_AutomationMethods != automationMethods)
							continue;

						//check for sensor range
						double forceRange = sensorassembly.GetForceRange();
						// A method with no maximum force range accepts any sensor, but a set value
						// must match exactly. For a sensor range of 50, a method with 100 is
						// skipped, a method with 50 is kept, and a method with no value is kept.
						if (meth.METH_SensorMaxForceRange.HasValue && meth.METH_SensorMaxForceRange.Value != forceRange)
							continue;

						IMethod method = GetMethodSetting(meth);
						if (method == null)
							continue;

						// Only pull and shear methods continue, so the cast to
						// IMethodRequiringBondTester below is only reached for those kinds.
						if ((method is IMethodPull || method is IMethodShear) == false)
							continue;

						//test for sensortype if possible
						if (tsDatabaseActivity.TraceInfo)
							Trace.WriteLine(string.Format(" Method: {0}: {1}", method.ToString(), ((IMethodRequiringBondTester)method).IsSensorAssemblySuitable(sensorassembly) ? "suitable" : "not suitable"));

						// The first suitable method wins, so when several methods fit, their order
						// in METH_Methods decides which number is returned.
						if (((IMethodRequiringBondTester)method).IsSensorAssemblySuitable(sensorassembly) && CheckSensorSerialMethodNr(sensorassembly.Sensor.SerialNumber, meth.METH_MethodNr))
							return meth.METH_MethodNr;
					}
				}
				catch (Exception e)
				{
					// The exception is handled here and not rethrown, so the caller sees the same
					// null as for "no suitable method".
					Utils.HandleException(e);
				}
			}

			return null;
		}

		/// <summary>
		/// Reads the creation and modification date and time of one method with four separate
		/// queries, each taking the first matching row. If no method has this number, all four
		/// outputs stay null.
		/// </summary>
		public void TryGetDatesandTimesfromMethodNr(int method_nr, out int? credate, out int? cretime, out int? moddate, out int? modtime)
		{
			if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
				LogSend(Utils45.GetNameOfCallingFunction());

			lock (syncObject)
			{
				// The outputs are assigned before the try block, so they are definitely set even
				// if a query throws.
				credate = null;
				cretime = null;
				moddate = null;
				modtime = null;

				try
				{
					// FirstOrDefault over a nullable int gives null when no row matches, which is
					// the same result as a stored null.
					var credate_Retriever = from meth in _dataContext.METH_Methods where meth.METH_MethodNr == method_nr select meth.METH_CreationDate;
					credate = credate_Retriever.FirstOrDefault();

					var moddate_Retriever = from meth in _dataContext.METH_Methods where meth.METH_MethodNr == method_nr select meth.METH_ModificationDate;
					moddate = moddate_Retriever.FirstOrDefault();

					var cretime_Retriever = from meth in _dataContext.METH_Methods where meth.METH_MethodNr == method_nr select meth.METH_CreationTime;
					cretime = cretime_Retriever.FirstOrDefault();


					var modtime_Retriever = from meth in _dataContext.METH_Methods where meth.METH_MethodNr == method_nr select meth.METH_ModificationTime;
					modtime = modtime_Retriever.FirstOrDefault();
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
			}
		}

		/// <summary>
		/// Builds the union of tester setting numbers excluded for any of the given methods, with
		/// no duplicates. For example, if method 1 excludes testers 3 and 5 and method 2 excludes 5
		/// and 7, the result holds 3, 5 and 7. Items that are not METH_Methods are ignored.
		/// </summary>
		public List<BaseContainsTesterSettingNr> ExcludedTestersforMethods(IList methods)
		{
			List<BaseContainsTesterSettingNr> result = new List<BaseContainsTesterSettingNr>();

			if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
				LogSend(Utils45.GetNameOfCallingFunction());

			lock (syncObject)
			{
				foreach (var item in methods)
				{
					METH_Methods meth = item as METH_Methods;
					if (meth != null)
					{
						var mets_settingnrquery = from mets in _dataContext.METS_MethodsNotForTester where mets.METS_MethodNr == meth.METH_MethodNr select mets.METS_TesterSettingNr;
						if (mets_settingnrquery.Count() > 0)
						{
							foreach (int i in mets_settingnrquery)
							{
								// This linear Exists check is what removes duplicates across
								// methods, in the order the numbers are first seen.
								if (!result.Exists(t => t.TesterSettingNr == i))
									result.Add(new BaseContainsTesterSettingNr() { TesterSettingNr = i });
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// True when an exclusion row exists for this exact method and tester pair.
		/// </summary>
		public bool IsMethodTesterExcluded(int methodNr, int testerSettingNr)
		{
			if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
				LogSend(Utils45.GetNameOfCallingFunction());

			lock (syncObject)
			{
				return (from mets in _dataContext.METS_MethodsNotForTester where mets.METS_MethodNr == methodNr && mets.METS_TesterSettingNr == testerSettingNr select mets).Count() > 0;
			}
		}

		/// <summary>
		/// Sets one method and user group pair to allowed (enabled) or excluded, saving at once.
		/// Repeating a call is harmless, because a delete only happens when the row exists and an
		/// insert only when it is missing. Null arguments do nothing.
		/// </summary>
		private void SaveUserGroupMethodSelection(ISPCMethods spcmethod, ISPCUserGroups spcgroup, bool enabled)
		{
			if (spcmethod == null || spcgroup == null)
				return;

			lock (syncObject)
			{
				MEUG_MethodsNotForUserGroup methodUG = _dataContext.MEUG_MethodsNotForUserGroup.Where(meug => meug.MEUG_MethodNr == spcmethod.MethodNr && meug.MEUG_UserGroupNr == spcgroup.UserGroupNr).FirstOrDefault();

				if (enabled)
				// isvalidmethod
				{
					if (methodUG != null)
					{
						_dataContext.DeleteObject(methodUG);
						_dataContext.SaveChanges();
					}
				}
				else
				{
					if (methodUG == null)
					{
						_dataContext.AddObject("MEUG_MethodsNotForUserGroup", new MEUG_MethodsNotForUserGroup { MEUG_MethodNr = spcmethod.MethodNr, MEUG_UserGroupNr = spcgroup.UserGroupNr });
						_dataContext.SaveChanges();
					}
				}
			}
		}

		/// <summary>
		/// Same pattern as the user-group version, applied to method and tester pairs. Enabling
		/// removes the exclusion row, disabling adds it, and each change is saved immediately.
		/// </summary>
		private void SaveTesterMethodSelection(ISPCMethods spcmethod, ISPCTesterSettings spctester, bool enabled)
		{
			if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
				LogSend(Utils45.GetNameOfCallingFunction());

			if (spcmethod == null || spctester == null)
				return;

			lock (syncObject)
			{
				METS_MethodsNotForTester methodtester = _dataContext.METS_MethodsNotForTester.Where(mets => mets.METS_MethodNr == spcmethod.MethodNr && mets.METS_TesterSettingNr == spctester.TesterSettingNr).FirstOrDefault();

				if (enabled)
				// isvalidmethod
				{
					if (methodtester != null)
					{
						_dataContext.DeleteObject(methodtester);
						_dataContext.SaveChanges();
					}
				}
				else
				{
					if (methodtester == null)
					{
						_dataContext.AddObject("METS_MethodsNotForTester", new METS_MethodsNotForTester { METS_MethodNr = spcmethod.MethodNr, METS_TesterSettingNr = spctester.TesterSettingNr });
						_dataContext.SaveChanges();
					}
				}
			}
		}

		/// <summary>
		/// Makes each given method's tester exclusions equal the testers list. For example, if the
		/// existing exclusions are 3 and 5 and the list is [5, 7], then 3 is removed and 7 is
		/// added. A non-empty methods list with an empty testers list removes all exclusions for
		/// those methods. A null argument or an empty methods list changes nothing.
		/// </summary>
		public void SaveExcludedTestersForMethods(List<BaseContainsTesterSettingNr> testers, IList methods)
		{
			if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
				LogSend(Utils45.GetNameOfCallingFunction());

			if (testers != null && methods != null && methods.Count > 0)
			{
				lock (syncObject)
				{
					List<METS_MethodsNotForTester> removeItems = new List<METS_MethodsNotForTester>();
					List<METS_MethodsNotForTester> addItems = new List<METS_MethodsNotForTester>();

					foreach (var item in methods)
					{
						METH_Methods meth = item as METH_Methods;
						if (meth != null)
						{
							foreach (METS_MethodsNotForTester mets in _dataContext.METS_MethodsNotForTester.Where(mets => mets.METS_MethodNr == meth.METH_MethodNr))
							{
								if (!testers.Exists(t => t.TesterSettingNr == mets.TesterSettingNr))
									removeItems.Add(mets);
							}

							foreach (BaseContainsTesterSettingNr tester in testers)
							{
								// IsMethodTesterExcluded takes syncObject again. This works
								// because a C# lock can be re-entered by the thread that already
								// holds it.
								if (!IsMethodTesterExcluded(meth.METH_MethodNr, tester.TesterSettingNr))
									addItems.Add(new METS_MethodsNotForTester { METS_MethodNr = meth.METH_MethodNr, METS_TesterSettingNr = tester.TesterSettingNr });
							}
						}
					}

					// Deletes and adds are applied only after the scan, so the context is not
					// changed while its query results are being enumerated.
					foreach (METS_MethodsNotForTester item in removeItems)
						_dataContext.DeleteObject(item);

					// The changes are only staged on the context. This method does not call
					// SaveChanges, so they are written when the context is next saved.
					foreach (METS_MethodsNotForTester item in addItems)
						_dataContext.AddObject("METS_MethodsNotForTester", item);
				}
			}
		}

		/// <summary>
		/// Returns the group entities from GetAllUserGroups that are excluded for each given
		/// method. Results are appended per method without removing duplicates, so a group excluded
		/// for two of the methods appears twice.
		/// </summary>
		public List<WELRORA.SPCDatabase.UGRP_UserGroups> ExcludedUserGroupsForMethods(IList methods)
		{
			if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
				LogSend(Utils45.GetNameOfCallingFunction());

			List<WELRORA.SPCDatabase.UGRP_UserGroups> result = new List<WELRORA.SPCDatabase.UGRP_UserGroups>();

			lock (syncObject)
			{
				foreach (var item in methods)
				{
					METH_Methods meth = item as METH_Methods;
					if (meth != null)
					{
						var MEUG_MethodUserGroupQuery = from meug in _dataContext.MEUG_MethodsNotForUserGroup where meug.MEUG_MethodNr == meth.METH_MethodNr select meug.MEUG_UserGroupNr;
						if (MEUG_MethodUserGroupQuery.Count() > 0)
							result.AddRange(GetAllUserGroups().Where(ug => MEUG_MethodUserGroupQuery.Contains(ug.UGRP_UserGroupNr)));
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Mirrors SaveExcludedTestersForMethods for user groups. Exclusions not in userGroups are
		/// deleted, missing ones are staged as adds, and no SaveChanges is called here.
		/// </summary>
		public void SaveExcludedUserGroupsForMethods(List<WELRORA.SPCDatabase.UGRP_UserGroups> userGroups, IList methods)
		{
			if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
				LogSend(Utils45.GetNameOfCallingFunction());

			if (userGroups != null && methods != null && methods.Count > 0)
			{
				lock (syncObject)
				{
					List<MEUG_MethodsNotForUserGroup> removeItems = new List<MEUG_MethodsNotForUserGroup>();
					List<MEUG_MethodsNotForUserGroup> addItems = new List<MEUG_MethodsNotForUserGroup>();

					foreach (var item in methods)
					{
						METH_Methods meth = item as METH_Methods;
						if (meth != null)
						{
							foreach (MEUG_MethodsNotForUserGroup meug in _dataContext.MEUG_MethodsNotForUserGroup.Where(meug => meug.MEUG_MethodNr == meth.METH_MethodNr))
							{
								if (!userGroups.Exists(ug => ug.UGRP_UserGroupNr == meug.MEUG_UserGroupNr))
									removeItems.Add(meug);
							}

							foreach (WELRORA.SPCDatabase.UGRP_UserGroups usergroup in userGroups)
							{
								if (!IsMethodUserGroupExcluded(meth.METH_MethodNr, usergroup.UGRP_UserGroupNr))
									addItems.Add(new MEUG_MethodsNotForUserGroup { MEUG_MethodNr = meth.METH_MethodNr, MEUG_UserGroupNr = usergroup.UGRP_UserGroupNr });
							}
						}
					}

					foreach (MEUG_MethodsNotForUserGroup item in removeItems)
						_dataContext.DeleteObject(item);

					foreach (MEUG_MethodsNotForUserGroup item in addItems)
						_dataContext.AddObject("MEUG_MethodsNotForUserGroup", item);
				}
			}
		}

		public bool IsMethodUserGroupExcluded(int methodNr, int userGroupNr)
		{
			if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
				LogSend(Utils45.GetNameOfCallingFunction());

			bool result = false;

			lock (syncObject)
			{
				result = (from meug in _dataContext.MEUG_MethodsNotForUserGroup where meug.MEUG_MethodNr == methodNr && meug.MEUG_UserGroupNr == userGroupNr select meug).Count() > 0;
			}

			return result;
		}

		/// <summary>
		/// True when the method is excluded for at least one user group, whichever group it is.
		/// </summary>
		public bool IsMethodAnyUserGroupExcluded(int methodNr)
		{
			if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
				LogSend(Utils45.GetNameOfCallingFunction());

			bool result = false;

			lock (syncObject)
			{
				result = (from meug in _dataContext.MEUG_MethodsNotForUserGroup where meug.MEUG_MethodNr == methodNr select meug).Count() > 0;
			}

			return result;
		}

		/// <summary>
		/// Defaults are false and 1 repeat. When no row exists for the method and form, a row with
		/// those defaults is inserted and saved, so even a read can write to the database.
		/// </summary>
		public void GetSPCMethodFormSettings(int methodnr, int formnr, out bool allsamples, out int nrrepeats)
		{
			allsamples = false;
			nrrepeats = 1;
			MEFO_MethodFormSettings mefo = GetMethodFormSettings(methodnr, formnr);

			if (mefo == null)
				mefo = InsertMethodFormSetting(methodnr, formnr, allsamples, nrrepeats);
			else
			{
				allsamples = mefo.MEFO_ShowAllSamples;
				nrrepeats = mefo.MEFO_NrOfRepeats;
			}

		}

		/// <summary>
		/// Creates the row if it is missing, then overwrites both values and saves. For a new row,
		/// the values written equal the ones it was inserted with.
		/// </summary>
		public void SetSPCMethodFormSettings(int methodnr, int formnr, bool allsamples, int nrrepeats)
		{
			MEFO_MethodFormSettings mefo = GetMethodFormSettings(methodnr, formnr);

			if (mefo == null)
				mefo = InsertMethodFormSetting(methodnr, formnr, allsamples, nrrepeats);

			if (mefo != null)
			{
				mefo.MEFO_ShowAllSamples = allsamples;
				mefo.MEFO_NrOfRepeats = nrrepeats;
				SavePendingChanges();
			}

		}

		/// <summary>
		/// Returns null when the method and form pair has no settings row.
		/// </summary>
		public MEFO_MethodFormSettings GetMethodFormSettings(int methodnr, int formnr)
		{
			if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
				LogSend(Utils45.GetNameOfCallingFunction());

			lock (syncObject)
			{
				return _dataContext.MEFO_MethodFormSettings.Where(mefo => mefo.MEFO_MethodNr == methodnr && mefo.MEFO_FormNr == formnr).FirstOrDefault();
			}
		}


		/// <summary>
		/// The as cast yields null both when there is no row and when the entity does not implement
		/// ISPCMethodFormSettings.
		/// </summary>
		public ISPCMethodFormSettings GetSPCMethodFormSettings(int methodnr, int formnr)
		{
			return this.GetMethodFormSettings(methodnr, formnr) as ISPCMethodFormSettings;
		}

		/// <summary>
		/// Adds the row and saves it immediately. Calling it for a pair that already has a row adds
		/// another row with the same method and form numbers.
		/// </summary>
		public MEFO_MethodFormSettings InsertMethodFormSetting(int methodnr, int formnr, bool showallsamples, int nrofrepeats)
		{
			if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
				LogSend(Utils45.GetNameOfCallingFunction());

			lock (syncObject)
			{
				MEFO_MethodFormSettings mefo = new MEFO_MethodFormSettings();
				mefo.MEFO_MethodNr = methodnr;
				mefo.MEFO_FormNr = formnr;
				mefo.MEFO_ShowAllSamples = showallsamples;
				mefo.MEFO_NrOfRepeats = nrofrepeats;
				_dataContext.AddObject("MEFO_MethodFormSettings", mefo);
				SavePendingChanges();
				return mefo;
			}
		}


		public ISPCMethodFormSettings InsertSPCMethodFormSetting(int methodnr, int formnr, bool showallsamples, int nrofrepeats)
		{
			return this.InsertMethodFormSetting(methodnr, formnr, showallsamples, nrofrepeats);
		}

		/// <summary>
		/// mefo must not be null. The stored bytes are turned back into text and parsed as XML by
		/// DataGridFilterSettings.ReadXml. A null field returns null instead of empty settings.
		/// </summary>
		public DataGridFilterSettings LoadMethodFormDataGridFilterSettings(MEFO_MethodFormSettings mefo)
		{
			if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
				LogSend(Utils45.GetNameOfCallingFunction());

			if (mefo.MEFO_TestScreenSettings != null)
			{
				using (StringReader sr = new StringReader(Utils.ByteArrayToString(mefo.MEFO_TestScreenSettings)))
				using (XmlReader xmlReader = XmlReader.Create(sr))
				{
					DataGridFilterSettings filterSettings = new DataGridFilterSettings();
					filterSettings.ReadXml(xmlReader);
					return filterSettings;
				}
			}
			return null;
		}


		public DataGridFilterSettings LoadSPCMethodFormDataGridFilterSettings(ISPCMethodFormSettings mefo)
		{
			return this.LoadMethodFormDataGridFilterSettings(mefo as MEFO_MethodFormSettings);
		}

		/// <summary>
		/// Only replaces the byte field with the XML, written under the element name
		/// "DataGridFilterSettings" with type info. Nothing is saved here, so the caller must
		/// persist the entity.
		/// </summary>
		public MEFO_MethodFormSettings SaveMethodFormDataGridFilterSettings(MEFO_MethodFormSettings mefo, DataGridFilterSettings filtersettings)
		{
			mefo.MEFO_TestScreenSettings = Utils.StringToByteArray(XmlUtils.XmlWriteWithTypeInfo("DataGridFilterSettings", filtersettings));
			return mefo;
		}

		public ISPCMethodFormSettings SaveSPCMethodFormDataGridFilterSettings(ISPCMethodFormSettings mefo, DataGridFilterSettings filtersettings)
		{
			return this.SaveMethodFormDataGridFilterSettings(mefo as MEFO_MethodFormSettings, filtersettings);
		}

		/// <summary>
		/// Same shape as the filter loader, for the SPC field. It returns null when nothing is
		/// stored, and mefo itself must not be null.
		/// </summary>
		public SPCParametersForStatistics LoadSPCParametersForStatistics(MEFO_MethodFormSettings mefo)
		{
			if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
				LogSend(Utils45.GetNameOfCallingFunction());

			if (mefo.MEFO_SPCSettings != null)
			{
				using (StringReader sr = new StringReader(Utils.ByteArrayToString(mefo.MEFO_SPCSettings)))
				using (XmlReader xmlReader = XmlReader.Create(sr))
				{
					SPCParametersForStatistics spcParams = new SPCParametersForStatistics();
					spcParams.ReadXml(xmlReader);
					return spcParams;
				}
			}
			return null;
		}
		#endregion


		#region private Support Methods
		/// <summary>
		/// Returns the highest method group number, or 0 when there are no groups. For groups 2, 5
		/// and 9 the result is 9.
		/// </summary>
		private int GetMaximumMethodGroupNr()
		{
			if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
				LogSend(Utils45.GetNameOfCallingFunction());

			lock (syncObject)
			{
				var data_Retriever = from mgrp in _dataContext.MGRP_MethodGroups select mgrp.MGRP_GroupNr;
				// Max throws on an empty sequence, so the count check has to come first to return
				// 0 in that case.
				if (data_Retriever == null || data_Retriever.Count() == 0)
					return 0;

				return data_Retriever.Max(x => x);
			}
		}
		#endregion

	}

}
