using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Linq.Expressions;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
	public partial class DataRepository :
		IDataRepository,
		SharedClasses.ISPCDataProviderInterface,
		SigmaInterfaces.ISupportsGetOverView,
		SigmaInterfaces.ILookupResultCodesService,
		IDisposable,
		System.ComponentModel.INotifyPropertyChanged
	{
	#region Data Model Retrieve

		public void TryGetDatesandTimesfromSampleNrMeasurementNr(int sample_nr, int meas_nr,out int? strdate, out int? strtime, out int? enddate, out int? endtime)
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			strdate = null;
			strtime = null;
			enddate = null;
			endtime = null;

			lock (syncObject)
			{
				try
				{
					var query = from meas in _dataContext.MEAS_Measurements
															where meas.MEAS_SampleNr == sample_nr && meas.MEAS_MeasurementNr == meas_nr
															select meas.MEAS_StartDate;
					strdate = query.FirstOrDefault();

					query = from meas in _dataContext.MEAS_Measurements
															where meas.MEAS_SampleNr == sample_nr && meas.MEAS_MeasurementNr == meas_nr
															select meas.MEAS_EndDate;
					enddate = query.FirstOrDefault();

					query = from meas in _dataContext.MEAS_Measurements
															where meas.MEAS_SampleNr == sample_nr && meas.MEAS_MeasurementNr == meas_nr
															select meas.MEAS_StartTime;
					strtime = query.FirstOrDefault();

					query = from meas in _dataContext.MEAS_Measurements
															where meas.MEAS_SampleNr == sample_nr && meas.MEAS_MeasurementNr == meas_nr
															select meas.MEAS_EndTime;
					endtime = query.FirstOrDefault();
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
			}
		}

		/// <summary>
		/// Returns measurement result
		/// </summary>
		/// <param name="sample_Nr">Sample nr. of measurement result</param>
		/// <param name="measurement_Nr">Measurement nr. of measurement result</param>
		/// <param name="result_Nr">Result Nr. of measurement result</param>
		/// <returns></returns>
		public SPCDatabase.MRES_MeasurementResults GetMeasurementResult(Int32 sample_nr, Int32 measurement_nr, Byte result_nr)
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			lock (syncObject)
			{

				var query = from mres in _dataContext.MRES_MeasurementResults
										where mres.MRES_SampleNr == sample_nr && mres.MRES_MeasurementNr == measurement_nr
										&& mres.MRES_ResultNr == result_nr
										select mres;
				return query.FirstOrDefault();
			}
		}

		/// <summary>
		/// Returns all measurement results for sample nr and measurement nr
		/// </summary>
		/// <param name="sample_nr"></param>
		/// <param name="measurement_nr"></param>
		/// <returns></returns>
		public List<SPCDatabase.MRES_MeasurementResults> GetMeasurementResults(Int32 sample_nr, Int32 measurement_nr)
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			// DO NOT return as colection
			// one does not want to modify this at this point
			lock (syncObject)
			{
				var query = from mres in _dataContext.MRES_MeasurementResults
										where mres.MRES_SampleNr == sample_nr && mres.MRES_MeasurementNr == measurement_nr
										orderby mres.MRES_ResultNr ascending
										select mres;
				return query.ToList();
			}
		}

		/// <summary>
		/// Returns a list of measurement results data for querymodel
		/// </summary>
		/// <param name="whereClause"></param>
		/// <returns></returns>
		public List<SPCDatabase.MRES_MeasurementResults> GetMeasurementResultsForWhereClause(string whereClause)
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			if (!String.IsNullOrEmpty(whereClause))
			{
				if (machineParameters.LimitNrofrecords) // Bond Testers only
				{
					string query = String.Format("SELECT * FROM MRES_MeasurementResults " +
																						 "INNER JOIN MEAS_Measurements ON MRES_SampleNr=MEAS_SampleNr AND MRES_MeasurementNr=MEAS_MeasurementNr " +
																						 "WHERE MEAS_Index IN (SELECT TOP {0} MEAS_Index FROM MEAS_Measurements WHERE MEAS_Measurements.MEAS_SampleNr{1} ORDER BY MEAS_SampleNr DESC,MEAS_MeasurementNr) " +
																						 "ORDER BY MRES_SampleNr, MRES_MeasurementNr",
																						 machineParameters.Nrofrecords, whereClause);
					lock (syncObject)
					{
						return _dataContext.ExecuteStoreQuery<SPCDatabase.MRES_MeasurementResults>(query).ToList();
					}
				}
				else
				{
					string query = String.Format("SELECT * FROM MRES_MeasurementResults WHERE MRES_MeasurementResults.MRES_SampleNr{0} ORDER BY MRES_SampleNr, MRES_MeasurementNr", whereClause);
					lock (syncObject)
					{
						return _dataContext.ExecuteStoreQuery<SPCDatabase.MRES_MeasurementResults>(query).ToList();
					}
				}
			}
			return null;
		}

		#endregion

		#region data base opertions

		private SPCDatabase.MRES_MeasurementResults TransferResult(SPCDatabase.MRES_MeasurementResults result, Int32 samplenr, Int32 measnr)
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			try
			{
				var mres = new SPCDatabase.MRES_MeasurementResults()
				{

					MRES_Correlation = result.MRES_Correlation,
					MRES_Export = result.MRES_Export,
					MRES_MeasurementNr = measnr,
					MRES_Result = result.MRES_Result,
					MRES_ResultNr = result.MRES_ResultNr,
					MRES_SampleNr = samplenr,
					MRES_SensorHistoryNr = result.MRES_SensorHistoryNr
				};
				lock (syncObject)
				{
					_dataContext.AddObject("MRES_MeasurementResults", mres);
				}
				return mres;
			}
			catch (System.Exception ex)
			{
				Utils.HandleException(ex);
			}
			return null;
		}

		/// <summary>
		/// Returns maximum method number
		/// </summary>
		/// <returns></returns>
		private int GetMaximumMethodNr()
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			lock (syncObject)
			{
				var query = from meth in _dataContext.METH_Methods
										select meth.METH_MethodNr;
				if (query == null || query.Count() == 0)
					return 0;
				return query.Max();
			}
		}

		/// <summary>
		/// copy method
		/// </summary>
		/// <param name="cop_method">method to persist</param>
		/// <param name="method_settings"> A reference to a method settings object from which the method data shall be copied</param>
		/// <returns>the created database object</returns>
		public SPCDatabase.METH_Methods CopyMethod(SPCDatabase.METH_Methods cop_method, IMethod method_settings,string copymethodheader)
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			lock (syncObject)
			{
				var j = new SPCDatabase.METH_Methods();
				j.METH_AutoResultcode = cop_method.METH_AutoResultcode;
				j.METH_ResultcodeGroupNr = cop_method.METH_ResultcodeGroupNr;
				j.METH_ResultcodeIndex = cop_method.METH_ResultcodeIndex;
				j.METH_SensorMaxForceRange = cop_method.METH_SensorMaxForceRange;
				if (copymethodheader == null)
					method_settings.Name = cop_method.METH_MethodName + " copy " + (GetMaximumMethodNr() + 1);
				else
					method_settings.Name = copymethodheader + cop_method.METH_MethodName;

				MethodCopyFromSetting(j, method_settings);

				_dataContext.AddObject("METH_Methods", j);
				return j;
			}
		}

		public SPCDatabase.METH_Methods GetMethodByNumber(Int32 methodNr)
		{
			lock (syncObject)
			{
				var result = TryGetMethodByNumber(methodNr);
				if (result != null)
					return result;

				throw new CollectedDatabaseFunctionsException(
					String.Format("Can't find method with number {0}", methodNr),
					ApplicationErrorsDb.CannotFindMethodByNumber);
			}
		}

		public SPCDatabase.METH_Methods MethodSave(IMethod method)
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			lock (syncObject)
			{
				var result = MethodSaveWithoutCommit(method);
				SavePendingChanges();
				return result;
			}
		}

		public IMethod GetMethodSetting(SPCDatabase.METH_Methods method)
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			if (method != null && method.METH_MethodObject != null)
			{
				using (System.IO.StringReader reader = new System.IO.StringReader(Utils.ByteArrayToString(method.METH_MethodObject)))
				using (XmlReader xReader = XmlReader.Create(reader))
				{
					try
					{
						var foundmeth = _xmlDeserializationSupport.ReadMethod(xReader);
						foundmeth.Nr = method.METH_MethodNr;
						foundmeth.Name = method.METH_MethodName;
						foundmeth.Destructive = method.METH_Destructive;

						return foundmeth;
					}
					catch (System.IO.FileNotFoundException exFileNotFoundExceptions)
					{
						Utils.HandleException(exFileNotFoundExceptions);
					}
					catch (ObjectFactoryException exFactoryExceptions)
					{
						Utils.HandleException(exFactoryExceptions);
					}
					return null;
				}
			}
			return null;
		}

		/// <summary>
		/// String to Method object
		/// </summary>
		/// <param name="methodstring"></param>
		/// <returns></returns>
		public IMethod GetMethodSettingFromString(string methodstring)
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			using (System.IO.StringReader reader = new System.IO.StringReader(methodstring))
			using (XmlReader xReader = XmlReader.Create(reader))
			{
				return _xmlDeserializationSupport.ReadMethod(xReader);
			}
		}

		/// <summary>
		/// Method object to string
		/// </summary>
		/// <param name="methodsetting"></param>
		/// <returns></returns>
		public string MethodSettingtoString(IMethod methodsetting)
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			return XmlUtils.XmlWriteWithTypeInfo("Method", methodsetting as System.Xml.Serialization.IXmlSerializable);
		}

		/// <summary>
		/// Find SPC method for methodNr
		/// </summary>
		/// <param name="methodNr"></param>
		/// <returns></returns>
		private SharedClasses.ISPCMethods TryGetSPCMethodForMethodNr(Int32 methodNr)
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			lock (syncObject)
			{
				var query = from view in _dataContext.View_METH_Methods
										where view.METH_MethodNr == methodNr
										select view;
				var result = query.FirstOrDefault();
				if (result != null)
					_dataContext.Detach(result); // Need it for update!!!

				return result;
			}
		}

		/// <summary>
		/// Create a new database for a new method
		///
		/// All db fields are pulled from the method setting
		///
		/// Method name default is: "Method " + this.GetMaximumMethodNr()
		/// </summary>
		/// <param name="method_settings"></param>
		/// <returns></returns>
		public SPCDatabase.METH_Methods InsertMethod(SPCDatabase.METH_Methods sel_method, IMethod method_settings)
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			lock (syncObject)
			{
				method_settings.Name = sel_method.METH_MethodName = String.Format("Method {0}", GetMaximumMethodNr() + 1);
				MethodCopyFromSetting(sel_method, method_settings);
				_dataContext.AddObject("METH_Methods", sel_method);
				return sel_method;
			}
		}

		/// <summary>
		/// Called inside GetMethodsForUser to set the IsFilteredXXX properties
		/// </summary>
		/// <param name="spcmethodlist"></param>
		/// <param name="filterOnTesterQuery"></param>
		private void SetFiltersForSPCMethodList(System.Collections.Generic.List<SharedClasses.ISPCMethods> spcmethodlist, IQueryable<int> filterOnTesterQuery)
		{

			if ((spcmethodlist != null) && (spcmethodlist.Count > 0))
			{
				bool doNotFilterOnUserGroup = !machineParameters.FilterOnUserGroup;
				byte userGroupNr = GetUserGroupForUser(machineParameters.CurrentUser);

				foreach (var spcmethod in spcmethodlist)
				{
					_dataContext.Detach(spcmethod); // Need it for update!!!

					if (filterOnTesterQuery == null)
						spcmethod.FilteredForTester = false;
					else
						spcmethod.FilteredForTester = filterOnTesterQuery.Contains(spcmethod.MethodNr);

					if (doNotFilterOnUserGroup)
						spcmethod.FilteredForUserGroup = false;
					else
					{
						var methodUserGroupQuery = from meug in _dataContext.MEUG_MethodsNotForUserGroup
																			 where meug.MEUG_MethodNr == spcmethod.MethodNr && meug.MEUG_UserGroupNr == userGroupNr
																			 select meug.MEUG_MethodNr;
						spcmethod.FilteredForUserGroup = methodUserGroupQuery.Contains(spcmethod.MethodNr);
					}
				}
			}
		}

		/// <summary>
		/// Returns all method database objects
		/// </summary>
		/// <returns></returns>
		public List<SPCDatabase.METH_Methods> GetAllMethods(bool automationMethods, string testerSerialNr)
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			lock (syncObject)
			{
				List<SPCDatabase.METH_Methods> result = new List<SPCDatabase.METH_Methods>();

				if (testerSerialNr != null)
				{
					// First find tester number
					var ttsetnrQuery = from tset in _dataContext.TSET_TesterSetting
														 where tset.TSET_TesterSerialNr.Equals(testerSerialNr)
														 select tset.TSET_TesterSettingNr;

					int tsetNr = ttsetnrQuery.FirstOrDefault();

					// Then find methods
					var METS_Query = from mets in _dataContext.METS_MethodsNotForTester
													 where mets.METS_TesterSettingNr == tsetNr
													 select mets.METS_MethodNr;

					result = (from meth in (from meth in _dataContext.METH_Methods orderby meth.METH_MethodName select meth)
									 where (meth.METH_AutomationMethods == automationMethods) && (!METS_Query.Contains(meth.METH_MethodNr))
									 select meth).ToList<SPCDatabase.METH_Methods>();
				}
				else
				{
					result = (from meth in (from meth in _dataContext.METH_Methods orderby meth.METH_MethodName select meth)
									 where (meth.METH_AutomationMethods == automationMethods)
									 select meth).ToList<SPCDatabase.METH_Methods>();
				}

				// Filter onUserGroup
				return FilterMethodsOnUser(result);
			}
		}

		/// <summary>
		/// Filters out methods from an original method set to meet the current users rights
		///
		/// Additional selection is done by testersetting dependency match account.ShowInAutomationMethodList equals Method.AutomationMethod
		/// </summary>
		/// <param name="methods">the method list to filter</param>
		/// <returns></returns>
		private List<SPCDatabase.METH_Methods> FilterMethodsOnUser(List<SPCDatabase.METH_Methods> methods)
		{

			if (methods == null)
				return null;

			if (machineParameters.FilterOnUserGroup == false)
				return methods;

			lock (syncObject)
			{
				byte userGroupNr = GetUserGroupForUser(machineParameters.CurrentUser);

				var MEUG_MethodUserGroupQuery = from meug in _dataContext.MEUG_MethodsNotForUserGroup
																				where meug.MEUG_UserGroupNr == userGroupNr
																				select meug.MEUG_MethodNr;

				List<SPCDatabase.METH_Methods> filteredMethods = (from m in methods where MEUG_MethodUserGroupQuery.Contains(m.METH_MethodNr) != true select m).ToList<SPCDatabase.METH_Methods>();
				return filteredMethods;
			}
		}

		/// <summary>
		/// Same as GetMethodByNumber except that no method is not an error
		/// </summary>
		/// <param name="methodNr"></param>
		/// <param name="detach">detach from context to prevent changing?</param>
		/// <returns>a db object or null if no found</returns>
		public SPCDatabase.METH_Methods TryGetMethodByNumber(Int32 methodNr, bool detach = true)
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			lock (syncObject)
			{
				var query = from method in _dataContext.METH_Methods
										where method.METH_MethodNr == methodNr
										select method;
				var result = query.FirstOrDefault();
				if (detach && result != null)
				{
					try
					{
						_dataContext.Detach(result);
					}
					catch (InvalidOperationException ioex)
					{
						// if this method is called in a before/after save 
						// event you will get this error, doesn't correct
						// the problem, but at least logs something and
						// allows the mothod to work.

						Utils.HandleExpectedException(ioex, false);
					}
				}
				return result;
			}
		}

		/// <summary>
		/// get all method settings of the current database without any filtering
		/// </summary>
		/// <returns></returns>
		public List<IMethod> GetAllMethodSettings()
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			lock (syncObject)
			{
				List<IMethod> result = new List<IMethod>();
				foreach (var method in _dataContext.METH_Methods)
				{
					try
					{
						if (!method.METH_AutomationMethods)
						{
							var meth = GetMethodSetting(method);
							if (meth != null)
								result.Add(meth);
						}
					}
					catch (System.Exception ex)
					{
						Utils.HandleException(ex);
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Deletes the method
		/// </summary>
		/// <param name="method"></param>
		public void DeleteMethod(SPCDatabase.METH_Methods method)
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			lock (syncObject)
			{
				_dataContext.DeleteObject(method);
				SavePendingChanges();
			}
		}

		/// <summary>
		/// Copies the method settings into the database object
		/// </summary>
		/// <param name="dbo">db object in question</param>
		/// <param name="method">method settings</param>
		public void MethodCopyFromSetting(SPCDatabase.METH_Methods dbo, IMethod method)
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			if (method.Name != null)
				dbo.METH_MethodName = method.Name;
			dbo.METH_MethodType = method.MethodType.Name;
			dbo.METH_Destructive = method.Destructive;

			string strXML = XmlUtils.XmlWriteWithTypeInfo("Method", method as System.Xml.Serialization.IXmlSerializable);
			dbo.METH_MethodObject = Utils.StringToByteArray(strXML);
		}

		/// <summary>
		/// Apply method settings to a method which are coming from external like mmod or DialogForm
		/// </summary>
		/// <param name="method"></param>
		/// <param name="method_setting"></param>
		public void MethodUpdate(SPCDatabase.METH_Methods method, IMethod method_setting)
		{
			if (tsDatabaseActivity?.TraceVerbose ?? false)
				LogSend(UtilsManaged45.Utils45.GetNameOfCallingFunction());

			MethodCopyFromSetting(method, method_setting);
			SavePendingChanges();
		}
		#endregion data base opertions
	}
}
