namespace WELRORA.SharedClasses
{
    using ViewModels;
    using WELRORA.CondorSigma;
    using WELRORA.Interfaces;
    using WELRORA.SigmaInterfaces;
    using WELRORA.UtilsManaged;
    using SharedClasses.Calibration;
    using System.Collections.Generic;
    using System.Data;
    using System.Dynamic;
    using System.Threading.Tasks;

    /// <summary>
    /// Contract for the SPC data store. Numbers such as samplenr, measnr, methodnr, formnr and
    /// historynr are database keys, and a sample/measurement pair identifies one measurement.
    /// </summary>
    public interface ISPCDataProviderInterface
    {
        //SPC Database Methods
        CalibrationMeasurements GetCalibrationMeasurementsFromSensorHistory(ISPCSensorHistory sensorHistory);

        /// <summary>
        /// Reads the calibration from the current sensor setting, whereas the call above reads it
        /// from a stored sensor history entry.
        /// </summary>
        CalibrationMeasurements GetSPCCalibrationMeasurementsFromSensorSetting(ISPCSensorSetting sensorSetting);

        ISensorAssembly GetSensorAssemblyFromHistory(int historynr);

        ISPCSensorSetting GetSPCSensorSetting(ISensorAssembly sensorAssembly);

        /// <summary>
        /// The TryGet prefix marks lookups that may return null when the number is not found, and
        /// callers must check for it.
        /// </summary>
        ISPCSensorHistory TryGetSensorHistoryFromNumber(int historynr);

        ISPCMethodHistory TryGetMethodHistoryFromHistorynr(int historynr);

        ITester GetTesterFromHistory(int historynr);

        int? TryGetTesterSettingNrFromSerialNr(string serialNumber);

        IList<string> GetMethodTypesForSensorAssembly(ISensorAssembly sensorAssembly);

        ISPCForms TryGetSPCFormNr(int formnr);

        /// <summary>
        /// Passing addnone set to true asks for an extra "none" entry so that selection lists can
        /// offer no form.
        /// </summary>
        IList<ISPCForms> GetAllSPCForms(string testerSerialNr, bool filterform, bool addnone = false);

        IList<ISPCFields> GetAllSPCFields();

        IList<ISPCSample> GetAllSPCSamples();

        IList<ISPCSampleDefinition> GetSPCSampleDefinitionsForAutomation(int automationNr);

        IList<ISPCFormFields> GetFormFieldsForForm(int formnr);

        /// <summary>
        /// The filter flags narrow the list to methods enabled for the given tester and the current
        /// user group. disableFilterMethodOnUserGroup switches the group filter off.
        /// </summary>
        IList<ISPCMethods> GetAllSPCMethods(bool automationMethods, string testerSerialNr, bool filtermethodOnTester, bool disableFilterMethodOnUserGroup);

        IList<ISPCMethods> GetAllSPCMethodsForSensor(ISensorAssembly sensorAssembly, bool automationMethods, string testerSerialNr);

        IList<ISPCMethods> ImportMethods(string[] importfilenames);

        IList<ISPCMethodHistory> GetSPCMethodHistories(int methodnr);

        IList<ISPCTesterSettings> GetAllSPCTesters(ISPCContainsFilteredForTester spcfilter);

        IList<ISPCFieldItems> GetSPCFieldItemsForSPCField(int fieldnr, string testerSerialNr, bool filterfielditems);

        IList<ISPCUserGroups> GetAllSPCUserGroups(ISPCContainsFilteredForUserGroup spcgroupfilter);

        IList<ISPCResultcode> GetAllSPCResultCodes();

        /// <summary>
        /// The index is the long Index key of a result code, not its CodeNr, which is only unique
        /// within a group.
        /// </summary>
        ISPCResultcode GetSPCResultCodeByIndex(long index);

        /// <summary>
        /// Get the first (in order of code nr) results code from result code group <paramref name="groupnr"/>. If there is no result code in this group;
        /// this will return <see langword="null"/>.
        /// </summary>
        /// <param name="groupnr"></param>
        /// <returns></returns>
        ISPCResultcode GetFirstSPCResultCodeFromGroup(int groupnr);

        /// <summary>
        /// Returns all resultcode groups including the None group (nr=0)
        /// </summary>
        /// <returns></returns>
        IList<ISPCResultcodeGroup> GetAllSPCResultcodeGroupsWithNone();

        /// <summary>
        /// Saves a batch with the same grading percentage, GRR flag, correlation and export
        /// settings for every item. Returns one stored record per measurement.
        /// </summary>
        IList<ISPCMeasurement> SPCMeasurementsSave(
            List<IMeasurement> measurements,
            byte? percentage,
            bool grr,
            double corr,
            bool export,
            int? automationnr,
            int? positionnr,
            string matrixLocationsIdentifier = null);

        IList<ISPCResultcode> GetSPCResultcodesForGroupNr(int groupNr);

        ISPCMeasurement GetSPCMeasurement(int samplenr, int measnr);

        /// <summary>
        /// Moves an existing measurement to another sample and returns the record under its new
        /// sample number.
        /// </summary>
        ISPCMeasurement TransferSPCMeasurement(ISPCMeasurement meas, int samplenr);

        List<ISPCMeasurement> GetAllSPCMeasurementsForSample(int sampleNr);

        /// <summary>
        /// Returns the list of measurements (x,y) for an automation and run nr, with optional filter <paramref name="filter"/>.
        /// </summary>
        /// <param name="automationNr"></param>
        /// <param name="runNr"></param>
        /// <param name="filter"></param>
        /// <param name="filterWithExactMatch"></param>
        /// <param name="filterDesignation">True if <paramref name="filter"/> is applied to the designation which is module_designation. False for comment.</param>
        /// <returns></returns>
        List<(int samplenr, int measnr)> GetMeasurementsForAutomation(
            int automationNr,
            int runNr,
            string filter,
            bool filterWithExactMatch,
            bool filterDesignation);

        /// <summary>
        /// Both results come back through out parameters. maxsamples set to null means there is no
        /// sample limit.
        /// </summary>
        void GetSPCMeasurementsForMethodForm(int methodnr, int formnr, string testerfilter, int? maxsamples, IList<string> matrixPostfix, out IList<ISPCMeasurement> measurements, out IList<ISPCSample> samples);

        void GetSPCMeasurementsForGrr(string testerSerialNumber, string sensorSerialNumber, int? maxsamples, out IList<ISPCMeasurement> measurements, out IList<ISPCSample> samples);

        ISPCForms InsertSPCForm();

        /// <summary>
        /// Returns the new copy, and the form passed in is left as the source.
        /// </summary>
        ISPCForms CopySPCForm(ISPCForms spcform);

        string ExportSPCForm(ISPCForms spcForm);

        /// <summary>
        /// A plain import. ImportAndMergeSPCForm below is the variant that handles field names
        /// already used for other field numbers.
        /// </summary>
        ISPCForms ImportSPCForm(string serializedForm);
		/// <param name="serializedForm"></param>
		/// <param name="mergeConfirmed">
		/// In case the <paramref name="serializedForm"/> contains field names which are already used for other field numbers in the database,
		/// an exception (of type <see cref="SPCImportOrMergeFieldNamesArePresentException"/>) is thrown.
		/// If then the system is called again with <paramref name="mergeConfirmed"/> equal to <see langword="true"/>, the field names are merged.
		/// </param>
		/// <returns></returns>
		ISPCForms ImportAndMergeSPCForm(string serializedForm, bool mergeConfirmed);

		/// <summary>
		/// Checks each serialized form without importing it. Every entry carries either the parsed
		/// DTO or the exception for that form, so one bad form does not hide the others.
		/// </summary>
		Task<Result<ImportSPCDTO, WELRORAApplicationException>[]> CheckImportSPCFormsAsync(string[] serializedForms);

		/// <summary>
		/// The tracker, when given, records how imported field numbers map to the numbers in the
		/// database.
		/// </summary>
		ISPCForms ImportSPCForm(List<dynamic> importObjects, ISPCFormTracker spcFormTracker = default);

		ISPCForms ImportAndMergeSPCForm(List<dynamic> importObjects, ISPCFormTracker spcFormTracker = default);

		ISPCFields InsertSPCField();

		ISPCFormFields InsertSPCFormField(int formnr, int fieldnr, bool filter);

		ISPCFieldItems InsertSPCFieldItem(int fieldnr);

        ISPCMethods InsertMethod(IMethod method_settings);

        /// <summary>
        /// Insert method from a settings object. Convert this to a method of the type corresponding to the object.
        /// </summary>
        /// <param name="method_settings"></param>
        /// <returns></returns>
        ISPCMethods InsertMethodObject(dynamic method_settings);

        /// <summary>
        /// automation decides whether the copy is flagged as an automation method.
        /// </summary>
        ISPCMethods CopyMethod(ISPCMethods spcmethod, bool automation);

        ISPCMethods GetSPCMethodByNumber(int methodNr);

        /// <summary>
        /// "Open" means the sample has no end date yet. The variant without Open returns the latest
        /// sample whether it is open or closed.
        /// </summary>
        ISPCSample GetLatestOpenSPCSampleforMethodandForm(int methodnr, int formnr, string testerSerialNr);

        ISPCSample GetLatestSPCSampleforMethod(int methodnr);

        ISPCSample GetLatestSPCSampleforMethodandForm(int methodnr, int formnr, string testerSerialNr);

        ISPCSample GetLatestOpenSPCSampleforGRR(string sensorSerialnumber, string testerSerialNr);

        ISPCSample GetLatestSPCSampleforGRR(string sensorSerialnumber, string testerSerialNr);

        ISPCSample GetLatestSPCSampleforFormNr(int formnr, string testerSerialNr);

        ISPCUsers TryGetSPCUserFromUserName(string username);

        ISPCResultcode InsertSPCResultcode(int groupnr);

        /// <summary>
        /// The group gets an empty description when no name is passed.
        /// </summary>
        ISPCResultcodeGroup InsertSPCResultcodeGroup(string descriptionname = "");

        /// <summary>
        /// Takes a nullable number. Group 0 is the None group, as stated for
        /// GetAllSPCResultcodeGroupsWithNone.
        /// </summary>
        ISPCResultcodeGroup GetResultcodeGroupFromNr(int? groupnr);

        IMeasurement MeasurementReadDetails(ISPCMeasurement spcmeasurement);

        /// <summary>
        /// Set containspath to false when fileName carries no directory part.
        /// </summary>
        IMeasurement MeasurementReadDetailsFromFilePath(string fileName, bool containspath = true);

        IMethod GetMethodSettingFromMethodNr(int methodNr);

        IMethod GetMethodSettingFromString(string methodstring);

        IMethod GetMethodSetting(ISPCMethodHistory history);

        IMethod GetCalibrationMethodFromSensorSerialNr(string serialnumber);

        IList<ISPCMeasurementResult> GetSPCMeasurementResults(int sample_nr, int measurement_nr);

        ISPCSample TryGetSPCSampleFromNr(int samplenr);

        IList<ISPCFieldItemsForSample> GetAllFieldItemsForSampleNr(int sampleNr);

        int GetLatestTesterHistoryNumber();

        int GetLastSampleNrInDatabase();

        int GetLatestRunNrForAutomation(int automationNr);

        bool AutomationHasMultipleMethods(int automationnr);

        void AddMethodSensor(string sensorSerial, int methodNr);

        void DelMethodSensor(string sensorSerial, int methodNr);

        /// <summary>
        /// Copies every result code of org_groupnr into copy_groupnr.
        /// </summary>
        void CopyResultcodesFromTo(int org_groupnr, int copy_groupnr);

        void DeleteObject(object entity);

        void DeleteSPCMethod(ISPCMethods spcmethod);

        /// <summary>
        /// currentsample tells whether the measurement belongs to the sample that is open right
        /// now.
        /// </summary>
        void DeleteSPCMeasurement(ISPCMeasurement measurement, bool currentsample);

        void UpdateSPCMeasurementGradings(IList<ISPCMeasurement> spcmeasurements);

        void SaveTesterSelection(ISPCContainsFilteredForTester spcfilter, ISPCTesterSettings spctester, bool enabled);

        void SaveUserGroupSelection(ISPCContainsFilteredForUserGroup spcfilter, ISPCUserGroups spcgroup, bool enabled);

        /// <summary>
        /// Save commits the pending changes. SavePendingChanges at the end of this interface does
        /// the same for changes that are still outstanding.
        /// </summary>
        void Save();

        void SaveSPCMethod(ISPCMethods spcmethod, IMethod methodsetting);

        int CountMethodNameOccurence(string methodname);

        bool CheckSensorSerialMethodNr(string sensorSerial, int methodNr);

        /// <summary>
        /// Outputs are null when the sensor assembly has no method or form assigned. The names are
        /// returned next to the numbers for display.
        /// </summary>
        void GetMethodNrAndFormNrForSensorAssembly(
            ISensorAssembly sensorassembly,
            out int? methodnr,
            out int? formnr,
            out string methodname,
            out string formname);

        /// <summary>
        /// Stores the assignment and returns the resolved names. Pass null to clear a method or
        /// form.
        /// </summary>
        void SetMethodNrAndFormNrForSensorAssembly(
            ISensorAssembly sensorassembly,
            int? methodnr,
            int? formnr,
            out string methodname,
            out string formname);

        /// <summary>
        /// These are per method/form pair settings, see ISPCMethodFormSettings.
        /// </summary>
        void GetSPCMethodFormSettings(int methodNr, int formNr, out bool allSamples, out int nrRepeats);

        void SetSPCMethodFormSettings(int methodNr, int formNr, bool allSamples, int nrRepeats);

        ISPCSample CreateSPCSampleWithoutForm(IMethod method, string testerSerialNr);

        /// <summary>
        /// formValues maps a field number to an item number, as in ISPCSampleFields.
        /// </summary>
        ISPCSample CreateSPCSampleWithForm(IMethod method, string testerSerialNr, ISPCForms form, Dictionary<int, int> formValues);

        /// <summary>
        /// Turns metadata given by field name into a map from field number to item number for
        /// CreateSPCSampleWithForm.
        /// </summary>
        Dictionary<int, int> StoreMetadataToFormValues(IDictionary<string, string> metadata);

        ISPCSample CreateSPCSampleGrr(IMethodCalibration methodCalibration, ISensorAssembly sensorAssembly, ITester tester);

        void EditSPCSampleWithForm(ISPCSample sample, ISPCForms form, Dictionary<int, int> formValues);

        /// <summary>
        /// maxrecords set to null returns all measurements of the sample.
        /// </summary>
        IList<ISPCMeasurement> GetSPCMeasurementsForSampleNr(int samplenr, int? maxrecords);

        void GetSPCMeasurementsForAutomationRun(int automationNr, int runNr, out IList<ISPCMeasurement> measurements);

        /// <summary>
        /// Returns a dictionary with <paramref name="spcMeasurements"/> as keys, and a measurement object as values.
        /// If this measurement was stored in the SPC database (it has a separate SENSOR_HISTORY item) this will be returned. If not,
        /// the old method will be used to read the measurement (measurement column) and the result will be returned.
        /// <para>Disabled measurements do not get read. Their value in the dictionary is <see langword="null"/>.</para>
        /// </summary>
        /// <param name="spcMeasurements"></param>
        /// <returns></returns>
        IDictionary<ISPCMeasurement, IMeasurement> SPCMeasurements2Measurements(IEnumerable<ISPCMeasurement> spcMeasurements);

        void OpenSPCSample(ISPCSample sample);

        void CloseSPCSample(ISPCSample sample);

        void UpdateSPCMeasurementResults(IList<ISPCMeasurement> spcmeasurements);

        double GetSPCCorrelationFactor(ISPCMeasurement spcMeasurement);

        /// <summary>
        /// The next measurement in a sample must take a number above this value.
        /// </summary>
        int GetLastMeasurementNr(int sampleNr);

        int CountMeasurementsforSampleNr(int samplenr);

        /// <summary>
        /// The single-measurement form of SPCMeasurementsSave, with the same parameters.
        /// </summary>
        ISPCMeasurement SPCMeasurementSave(IMeasurement measurement, byte? percentage, bool grr, double corr, bool export, int? automationnr, int? positionnr, string matrixLocationsIdentifier = null);

        void MeasurementSaveDetails(IMeasurement measurement, string directory, int sampleNr, int measurementNr);

        Dictionary<string, dynamic> ExportDataStructureDefinition();

        /// <summary>
        /// Call this once per measurement. isLast marks the final call so the structure can be
        /// completed.
        /// </summary>
        void FillDataStructureDefinition(Dictionary<string, dynamic> datastructure, int sampleNr, int measNr, bool isLast = false);

        DataRowView[] GetRecordsForSampleNr(int samplenr);

        DataRowView[] GetRecordsForSensor(string serialnr);

        DataRowView[] GetRecordsForSampleNrMeasurementNr(int samplenr, int measnr);

        /// <summary>
        /// whereClause is put into the query text as it is, so the caller builds a valid filter.
        /// limitNrRecords set to null means no limit.
        /// </summary>
        DataRowView[] GetRecordsForWhereClause(string whereClause, int? limitNrRecords);

        /// <summary>
        /// Gets the module and designation fromn the datatbase designation field.
        /// <para>NOTE: Do not use this for the object model!</para>
        /// </summary>
        /// <param name="designationInDatabase"></param>
        /// <returns></returns>
        (string module, string designation) GetModuleAndDesignation(string designationInDatabase);

        void SavePendingChanges();
    }
}
