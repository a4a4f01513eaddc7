using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Data.Metadata.Edm;
using System.Text;
using System.Data.EntityClient;
using System.Data;
using System.Data.SqlClient;
using System.Data.Objects;
using System.Reflection;
using WELRORA.SPCDatabase;
using System.Globalization;
using System.Windows;
using WELRORA.UtilsManaged;
using System.IO;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
	/// <summary>
	/// Linq To Entities implementation of the 'datamodel'.
	/// This is the datamodel of the whole tester, so only test data and 
	/// design data for the test data, but not data that is only used by devices,
	/// tester or station configuration, or system data.
	/// </summary>
	partial class LINQtoEntities : ITesterRepository, IDisposable, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Get all forms that are NOT excluded for given tester.
		/// If the given tester is null, all forms are returned.
		/// </summary>
		public List<FORM_Forms> GetAllForms(string testerSerialNr)
		{
			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			// The object context is not thread-safe, so every database access in this class goes
			// through syncObject.
			lock (syncObject)
			{
				if (testerSerialNr == null)
				{
					return database.FORM_Forms.OrderBy(form => form.FORM_Name).ToList();
				}
				else
				{
					// If no tester setting has this serial number, FirstOrDefault yields 0, so
					// only exclusion rows stored under tester setting 0 filter the list.
					IQueryable<int> tsetQuery = database.TSET_TesterSetting.Where(
						  tset => tset.TSET_TesterSerialNr == testerSerialNr).Select(tset => tset.TSET_TesterSettingNr);

					int tsetNr = tsetQuery.FirstOrDefault();

					// Forms listed in FOTS_FormsNotForTester for this tester setting are hidden;
					// every other form is returned.
					IQueryable<int> FOTS_Query = database.FOTS_FormsNotForTester.Where(
						fots => fots.FOTS_TesterSettingNr == tsetNr).Select(fots => fots.FOTS_FormNr);
					// The exclusion query is not run on its own; Contains becomes a subquery, so
					// the filtering and sorting by name happen in one database round trip.
					return database.FORM_Forms.Where(form => !FOTS_Query.Contains(form.FORM_FormNr)).OrderBy(form => form.FORM_Name).ToList();
				}
			}
		}

		/// <summary>
		/// Get form dbo associated to method.
		/// </summary>
		public FORM_Forms GetDboFormByDboMethod(string testerSerialNumber, METH_Methods dboMethod)
		{
			// The forms already exclude those hidden from this tester, so a method whose only form
			// is hidden for it ends in the exception below.
			var forms = GetAllForms(testerSerialNumber);

			foreach ( var form in forms)
			{
				// The first form in name order that uses the method wins when several forms share
				// it.
				if (form.FORM_MethodNr == dboMethod.METH_MethodNr)
				{
					return form;
				}
			}

			// There is no null return; a missing form always surfaces as this exception.
			throw new CollectedDatabaseFunctionsException(string.Format("Cannot find a form associated to method named '{0}' on tester with serial number '{1}'", dboMethod.METH_MethodName, testerSerialNumber), ApplicationErrorsDb.CannotFindFormByName);
		}

		/// <summary>
		/// Delete form
		/// </summary>
		/// <param name="Form Data Base Object to delete"></param>
		public void DeleteForm(FORM_Forms form)
		{
			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			lock (syncObject)
			{
				database.DeleteObject(form);
				SavePendingChanges();
			}
		}

		/// <summary>Fetch a List of testers that are excluded for a given Form</summary>
		/// <param name="form">The form dbo to fetch the testers from</param>
		public List<BaseContainsTesterSettingNr> ExcludedTestersforForms(FORM_Forms form)
		{
			List<BaseContainsTesterSettingNr> excludedTesters = new List<BaseContainsTesterSettingNr>();

			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			lock (syncObject)
			{
				IQueryable<int> found = from fots in database.FOTS_FormsNotForTester
										where fots.FOTS_FormNr == form.FORM_FormNr
										select fots.FOTS_TesterSettingNr;
				if (found.Count() > 0)
				{
					foreach (var fots in found)
					{
						// One tester setting is listed only once, even if it appears in several
						// rows.
						if (!excludedTesters.Exists(e => e.TesterSettingNr == fots))
						{
							excludedTesters.Add(new BaseContainsTesterSettingNr { TesterSettingNr = fots });
						}
					}
				}
			}
			return excludedTesters;
		}

		/// <summary>Check if a form is already excluded for a certain tester</summary>
		/// <param name= "formNr">FormNr to be checked if excluded</param>
		/// <param name= "testerSettingNr">TesterSettingNr to be checked if form is excluded</param>
		public bool IsFormTesterExcluded(int formNr, int testerSettingNr)
		{
			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			bool isExcluded = false;
			lock (syncObject)
			{
				isExcluded = database.FOTS_FormsNotForTester.Where(fots => fots.FOTS_FormNr == formNr && fots.FOTS_TesterSettingNr == testerSettingNr).Count() > 0 ? true : false;
			}
			return isExcluded;
		}

		/// <summary>Save a List of TesterSettings as excluded for a given form</summary>
		/// <param name= "testers">Testers to be associated with the given Form</param>
		/// <param name= "form">The form dbo to associate the testers with</param>
		public void SaveExcludedTestersForForm(List<BaseContainsTesterSettingNr> testers, FORM_Forms form)
		{
			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			// With a null list or form nothing is changed; an empty list removes all exclusions
			// for the form.
			if ((testers != null) && (form != null))
			{
				lock (syncObject)
				{
					List<FOTS_FormsNotForTester> TestersToDelete = new List<FOTS_FormsNotForTester>();
					List<FOTS_FormsNotForTester> TestersToSave = new List<FOTS_FormsNotForTester>();

					//compose 'Delete' list
					foreach (FOTS_FormsNotForTester fots in database.FOTS_FormsNotForTester.Where(fots => fots.FOTS_FormNr == form.FORM_FormNr))
					{
						if (!testers.Exists(t => t.TesterSettingNr == fots.TesterSettingNr))
						{
							TestersToDelete.Add(fots);
						}
					}

					//compose 'Save' list
					foreach (BaseContainsTesterSettingNr tester in testers)
					{
						// IsFormTesterExcluded takes syncObject again; this is fine because a C#
						// lock can be re-entered by the thread that already holds it.
						if (!this.IsFormTesterExcluded(form.FORM_FormNr, tester.TesterSettingNr))
						{
							TestersToSave.Add(new FOTS_FormsNotForTester { FOTS_FormNr = form.FORM_FormNr, FOTS_TesterSettingNr = tester.TesterSettingNr });
						}
					}

					//perform delete
					foreach (var toBeDeleted in TestersToDelete)
					{
						database.DeleteObject(toBeDeleted);
					}

					//perform add
					foreach (var toBeSaved in TestersToSave)
					{
						database.AddObject("FOTS_FormsNotForTester", toBeSaved);
					}
					SavePendingChanges();
				}
			}
		}

		/// <summary>
		/// Check if field exists with given FormNr and FieldNr combination
		/// </summary>
		/// <param name="formnr"></param>
		/// <param name="fieldnr"></param>
		/// <returns>bool</returns>
		public bool CheckIfFormFieldExists(int formnr, int fieldnr)
		{
			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			lock (syncObject)
			{
				if (database.FFLD_FormFields.Where(
					 ffld => (ffld.FFLD_FormNr == formnr) && (ffld.FFLD_FieldNr == fieldnr)).FirstOrDefault() != null)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Check if filter is checked for given FormNr
		/// </summary>
		/// <param name="formnr"></param>
		/// <returns>bool</returns>
		public bool CheckIfFiltered(int formnr)
		{
			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			lock (syncObject)
			{
				if (database.FFLD_FormFields.Where(ffld => ffld.FFLD_FormNr == formnr && ffld.FFLD_Filter).Count() > 0)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Get filters based on FormFields Table for given FormNr returns a list of ViewFieldItem Table Objects that is filtered
		/// This method depends on GetAllFieldItemsforSampleNr method.
		/// </summary>
		/// <param name="formnr"></param>
		/// <param name="samplenr"></param>
		/// <returns></returns>
		public List<View_FIELD_FITM_SITM> GetFormFilter(int formnr, int samplenr)
		{
			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			lock (syncObject)
			{
				List<View_FIELD_FITM_SITM> sqlData = null;
				IQueryable<FFLD_FormFields> filter = database.FFLD_FormFields.Where(ffld => ffld.FFLD_FormNr == formnr);
				// Returns null when the form has no fields at all, and an empty list when it has
				// fields but none is filtered or found for the sample.
				if ((filter != null) && filter.Count() > 0)
				{
					List<View_FIELD_FITM_SITM> fields = GetAllFieldItemsforSampleNr(samplenr);
					sqlData = new List<View_FIELD_FITM_SITM>();
					if ((fields != null) && fields.Count() > 0)
					{
						foreach (FFLD_FormFields ffld in filter)
						{
							// Only form fields with the filter set and a matching item for the
							// sample are returned, in the order the form fields are read.
							View_FIELD_FITM_SITM sqldboitem = fields.FirstOrDefault(s => s.FIELD_FieldNr == ffld.FFLD_FieldNr);

							if (sqldboitem != null && ffld.FFLD_Filter)
							{
								sqlData.Add(sqldboitem);
							}
						}
					}
				}
				return sqlData;
			}
		}

		public int GetLatestLinenrForFormFieldNr(int formnr)
		{
			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			lock (syncObject)
			{
				var allFields = from ffld in database.FFLD_FormFields
								where ffld.FFLD_FormNr == formnr
								select ffld.FFLD_LineNr;
				// Max on an empty set would throw, so an empty form returns 0 instead.
				if (allFields.Count() > 0)
				{
					int number = allFields.Max();
					Trace.WriteLine("Show maximum line number" + number);
					return number;
				}
				return 0;
			}
		}

		/// <summary>Insert a new FormField that doesn't exist yet</summary>
		/// <param name= "formNr">The form associated with the new formfield to insert</param>
		/// <param name= "fieldNr">The field associated with the new formfield to insert</param>
		/// <param name= "filter">The initial value of the filter property for the newly created formfield</param>
		public FFLD_FormFields InsertFormField(int formnr, int fieldnr, bool filter)
		{
			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			// An existing form field is left unchanged and the caller gets null, not the existing
			// row.
			if (!CheckIfFormFieldExists(formnr, fieldnr))
			{
				lock (syncObject)
				{
					var newformfield = new FFLD_FormFields();
					newformfield.FFLD_FormNr = formnr;
					newformfield.FFLD_FieldNr = fieldnr;
					// The new field goes after the current last line, e.g. lines 1, 2 and 5 give
					// 6; on a form with no fields it gets line 1.
					newformfield.FFLD_LineNr = GetLatestLinenrForFormFieldNr(formnr) + 1; //insert last in the form 
					newformfield.FFLD_Filter = filter;
					// Each insert is saved at once, so the next insert's line number sees this
					// row.
					database.AddObject("FFLD_FormFields", newformfield);
					SavePendingChanges();
					return newformfield;
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>Get FormField or Create it if it doesn't exist with default filter = false</summary>
		/// <param name= "formNr">The formNr for the formfield to get or create</param>
		/// <param name= "fieldNr">The fieldnr for the formfield to get or create</param>
		public FFLD_FormFields GetOrInsertFormField(int formnr, int fieldnr)
		{
			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			lock (syncObject)
			{
				FFLD_FormFields FormfieldToReturn = null; ;
				IQueryable<FFLD_FormFields> queryResults = database.FFLD_FormFields.Where(formfield => formfield.FFLD_FormNr == formnr && formfield.FFLD_FieldNr == fieldnr);
				// No row creates one with the filter off, one row is returned as is, and more than
				// one row returns null.
				switch (queryResults.Count())
				{
					case 0:
						{
							FormfieldToReturn = InsertFormField(formnr, fieldnr, false);
							break;
						}
					case 1:
						{
							FormfieldToReturn = queryResults.FirstOrDefault();
							break;
						}
					default:
						{
							break;
						}
				}
				return FormfieldToReturn;
			}
		}

		/// <summary>
		/// Get FormFields for specified FormNr
		/// </summary>
		/// <param name="Integer of Form number"></param>
		/// <returns>List of formfields</returns>
		public List<FFLD_FormFields> GetFormFieldsforForm(int formnr)
		{
			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			lock (syncObject)
			{
				return database.FFLD_FormFields.Where(formfield => formfield.FFLD_FormNr == formnr).OrderBy(formfield => formfield.FFLD_LineNr).ToList();
			}
		}

		/// <summary>
		/// Get formfield with given FormNr, FieldNr used for performance
		/// </summary>
		/// <param name="formnr"></param>
		/// <param name="fieldnr"></param>
		/// <returns></returns>
		public FFLD_FormFields TryGetFormField(int formnr, int fieldnr)
		{
			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			lock (syncObject)
			{
				return database.FFLD_FormFields.Where(ffld => ffld.FFLD_FormNr == formnr && ffld.FFLD_FieldNr == fieldnr).FirstOrDefault();
			}
		}

		/// <summary>
		/// Get Fields in Form with lineNr ordered by lineNr
		/// </summary>
		/// <param name="formnr"></param>
		/// <returns></returns>
		public List<FIELD_Fields> GetFieldsinForm(int formnr, bool detachfields)
		{
			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			lock (syncObject)
			{
				var fields = from @field in database.FIELD_Fields
							 join ffld in database.FFLD_FormFields
								  on @field.FIELD_FieldNr equals ffld.FFLD_FieldNr
							 where ffld.FFLD_FormNr == formnr
							 orderby ffld.FFLD_LineNr
							 select @field;

				//when a boolean parameter is set then all fields need to be detached to avoid
				//object with duplicate keys.
				List<FIELD_Fields> fieldList = fields.ToList();
				if (detachfields)
				{
					foreach (FIELD_Fields field in fieldList.Distinct())
					{
						database.Detach(field);
					}
				}
				return fieldList;
			}
		}

		/// <summary>
		/// Copy formfields of one form to another
		/// </summary>
		/// <param name="formnr"></param>
		/// <returns></returns>
		public void CopyFormFieldsFromTo(int org_formnr, int copy_formnr)
		{
			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			lock (syncObject)
			{
				var formfields = database.FFLD_FormFields.Where(ffld => ffld.FFLD_FormNr == org_formnr).OrderBy(ffld => ffld.FFLD_LineNr).ToList();

				foreach (FFLD_FormFields formfield in formfields)
				{
					// Fields are inserted in the source form's line order, so they keep their
					// relative order and go after any lines the target form already has. Fields
					// already on the target form are skipped.
					InsertFormField(copy_formnr, formfield.FFLD_FieldNr, formfield.FFLD_Filter);
				}
				SavePendingChanges();
			}
		}

		/// <summary>
		/// Delete formfield
		/// </summary>
		/// <param name="formnr"></param>
		/// <param name="fieldnr"></param>
		public void DeleteFormField(int formnr, int fieldnr)
		{
			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			lock (syncObject)
			{
				var formfield = database.FFLD_FormFields.Where(ffld => ffld.FFLD_FormNr == formnr && ffld.FFLD_FieldNr == fieldnr).FirstOrDefault();
				if (formfield != null)
				{
					database.DeleteObject(formfield);
					SavePendingChanges();
				}
			}
		}

		/// <summary>
		/// Get BarcodeStringParser from byte array
		/// </summary>
		/// <param name="binaryBarcodeParser"></param>
		/// <returns></returns>
		public BarcodeStringParser GetBarcodeStringParser(byte[] binaryBarcodeParser)
		{
			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			// No stored parser data gives a null parser, not an empty one.
			if (binaryBarcodeParser != null)
			{
				string xml = Utils.ByteArrayToString(binaryBarcodeParser);
				using (var stringReader = new StringReader(xml))
				{
					using (var xmlReader = System.Xml.XmlReader.Create(stringReader))
					{
						var parser = new BarcodeStringParser();
						parser.ReadXml(xmlReader);
						return parser;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Set BarcodeStringParser to byte array for DataBaseObject
		/// </summary>
		/// <param name="barcodeParser"></param>
		/// <returns></returns>
		public byte[] SetBarcodeStringParser(BarcodeStringParser barcodeParser)
		{
			if (tsDatabaseActivity.TraceVerbose)
			{
				LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
			}
			var sb = new StringBuilder();
			using (var textWriter = System.Xml.XmlWriter.Create(sb, Utils.MyXmlWriterSettings))
			{
				//forced to do this DIY because of the custom write
				textWriter.WriteStartElement("BarcodeStringParser");
				barcodeParser.WriteXml(textWriter);
				textWriter.WriteEndElement();
			}
			string xml = sb.ToString();
			// An empty XML result is stored as null, not as an empty array.
			if (!string.IsNullOrEmpty(xml))
			{
				return Utils.StringToByteArray(xml);
			}
			return null;
		}

		/// <summary>Returns the file name pattern that matches all measurement files of a sample</summary>
		public static string DeletePatternSample(int sampleNr)
		{
			// E.g. sample 42 gives "MEAS_00000000000042_??????.*": the sample number is
			// zero-padded to 14 digits and the six wildcards stand for the measurement number.
			return "MEAS_" + string.Format(CultureInfo.InvariantCulture, "{0:D14}_??????.*", sampleNr);
		}

		/// <summary>Suggests old filename for validation sample on tester</summary>
		private static string OldSuggestFileNameMeasurement(int sampleNr, int measurementNr)
		{
			// The old scheme had an extra underscore, e.g. sample 42, measurement 3 gives
			// "MEAS__00000000000042_000003.xml".
			return "MEAS_" + string.Format(CultureInfo.InvariantCulture, "_{0:D14}_{1:D6}.xml", sampleNr, measurementNr);
		}

		/// <summary>Suggests old pathname for validation sample on tester</summary>
		private static string OldSuggestPathNameMeasurement(string directory, int sampleNr, int measurementNr)
		{
			string filename = OldSuggestFileNameMeasurement(sampleNr, measurementNr);
			return Path.Combine(directory, filename);
		}

		/// <summary>
		/// Read one specific sample, measurement from database and from disk and build whole measurement
		/// </summary>
		public IMeasurement MeasurementReadDetails(string directory, MEAS_Measurements dbo)
		{
			var pathName = BaseMeasurement.SuggestPathNameMeasurement(directory, dbo.MEAS_SampleNr, dbo.MEAS_MeasurementNr);
			// Files stored under the old name are renamed once, the first time they are read, and
			// afterwards they are found under the current name.
			if (!File.Exists(pathName))
			{
				// 2020-06-12, Rev 10813: Previously, the filename pattern was mis-defined with an underscore at the beginning (extra character).
                // In the below, we catch that case. E.g. measurements acquired before Condor 5.9.6584.31458.
				var oldPathName = OldSuggestPathNameMeasurement(directory, dbo.MEAS_SampleNr, dbo.MEAS_MeasurementNr);

				if (File.Exists(oldPathName))
				{
					// The move happens only when the current name does not exist, so it never
					// overwrites a file already saved under the current name.
					File.Move(oldPathName, pathName);
				}
			}
            
			// If neither name exists, the read is still attempted with the current path, and what
			// happens then is up to the file reader.
			return MeasurementReadDetailsFromFilePath(pathName);
		}
	}
}
