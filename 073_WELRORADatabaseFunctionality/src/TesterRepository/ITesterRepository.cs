/*
 * Declares the main part of the tester repository's contract, with members only and no code. Its
 * partial parts add the field item, form field, sample maintenance and sensor position members,
 * and CollectedDatabaseFunctions implements it, partly through explicit forwarding members.
 * Several members work in pairs on the same data: getting and saving automation speeds, Backup and
 * Restore, saving and reading measurement details, and adding and deleting method sensors. The
 * alias dboo names WELRORA.SPCDatabase, so dboo.UGRP_UserGroups and UGRP_UserGroups are one type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Calibration;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using dboo = WELRORA.SPCDatabase;

namespace WELRORA.DatabaseFunctionality.TesterRepository
{
    /// <summary>
    /// The tester's repository (<see cref="CollectedDatabaseFunctions"/>, created by
    /// CollectedDatabaseFunctions.GetInstance): the SPC data provider plus the database functions
    /// the program, the automation data service and the automation model call (creation, version,
    /// backup, users, methods, forms and fields, result codes, sensors, testers, automations,
    /// measurements).
    /// </summary>
    public partial interface ITesterRepository : ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService
    {
        /// <summary>
        /// Takes the same serial and method number pair as CheckSensorSerialMethodNr and
        /// DelMethodSensor.
        /// </summary>
        void AddMethodSensor(string sensorSerial, int methodNr);
        /// <summary>
        /// Takes the same assembly and calibration pair as
        /// SetCalibrationMeasurementsFromSensorSetting, and the GetCalibrationMeasurements members
        /// return that calibration type.
        /// </summary>
        SSET_SensorSetting AddSensorSetting(ISensorAssembly sensor_assembly, CalibrationMeasurements calibration_measurements);
        void Backup(string dstDir);
        bool CheckIfAutomationEntriesExistForAutomation(int automationNr);
        bool CheckIfAutomationNameExistsMoreThenOnce(MACR_Automations automation);
        bool CheckIfAvailable();
        bool CheckSensorSerialMethodNr(string sensorSerial, int methodNr);
        bool CheckVersion();
        bool CheckifMethodinGroupExists(int methodnr, int groupnr);
        void CloseSample(SAMP_Samples sample);
        /// <summary>
        /// Two overloads. This one copies a method entity with the given settings and header text
        /// and returns the entity. The next works on the SPC interface and takes a flag for
        /// automation methods.
        /// </summary>
        METH_Methods CopyMethod(METH_Methods cop_method, IMethod method_settings, string copymethodheader);
        SharedClasses.ISPCMethods CopyMethod(SharedClasses.ISPCMethods spcmethod, bool automation);
        /// <summary>
        /// SPCDatabase.RCGR_ResultcodeGroups here and WELRORA.SPCDatabase.RCGR_ResultcodeGroups at
        /// DeleteResultcodeGroup name the same type as the unqualified RCGR_ResultcodeGroups.
        /// </summary>
        SPCDatabase.RCGR_ResultcodeGroups CopyResultcodeGroup(SPCDatabase.RCGR_ResultcodeGroups rcgr);
        void CopyResultcodesFromTo(int org_groupnr, int copy_groupnr);
        /// <summary>
        /// Two overloads. This one works from a connection string and a script directory and
        /// returns a string. The next takes a data source and returns a bool. Both take a
        /// cancellation token.
        /// </summary>
        string CreateDatabase(string connectionString, string directoryWithDatabaseScripts, string databaseDirectory, string databaseName, CancellationToken cancellationToken);
        bool CreateDatabase(string databaseDirectory, string dataSource, CancellationToken cancellationToken);
        /// <summary>
        /// Settable, so the entity context the repository works on can be replaced from outside.
        /// </summary>
        SPCDatabaseEntities DataContext { get; set; }
        int DatabaseVersion { get; }
        void DelMethodSensor(string sensorSerial, int methodNr);
        void DeleteAllAutomations();
        void DeleteAutomation(MACR_Automations automationToDelete);
        void DeleteDatabase();
        void DeleteMeasurement(MEAS_Measurements measurement, bool currentsample);
        void DeleteObject(object entity);
        void DeleteResultcode(RCOD_Resultcodes rcod);
        void DeleteResultcodeGroup(WELRORA.SPCDatabase.RCGR_ResultcodeGroups rcgr);
        void DeleteSampleDefinition(MACR_SampleDefinitions sampleDefinition);
        /// <summary>
        /// Excluded testers are read and saved as lists of BaseContainsTesterSettingNr for an
        /// untyped list of automations.
        /// </summary>
        List<BaseContainsTesterSettingNr> ExcludedTestersforAutomations(IList automations);
        /// <summary>
        /// exportEmbeddedXmlInCData defaults to false, so callers that leave it out get that value.
        /// </summary>
        string ExportAutomation(string pathName, MACR_Automations automationScript, SharedClasses.IPrepareByteArrayForImportExport importExportPreparer, string comment, bool exportEmbeddedXmlInCData = false);
        Dictionary<string, object> ExportDataStructureDefinition();
        void FillDataStructureDefinition(Dictionary<string, object> datastructure, int sampleNr, int measNr, bool isLast = false);
        List<MACR_Automations> GetAllAutomations(string testerSerialNr);
        List<MACR_Automations> GetAllAutomationsWithAutomationName(string automationName);
        List<MACR_Automations> GetAllAutomationsWithBarcode(string code, string testerSerialNr);
        List<FIELD_Fields> GetAllFields();
        List<FORM_Forms> GetAllForms(string testerSerialNr);
        List<IMethod> GetAllMethodSettings();
        List<METH_Methods> GetAllMethods(bool automationMethods, string testerSerialNr);
        System.Collections.Generic.List<IMethod> GetAllMethodsOfAutomation(MACR_Automations automationScript);
        List<USER_Users> GetAllNonOperatorUsers();
        List<SPCDatabase.RCGR_ResultcodeGroups> GetAllResultcodeGroups();
        List<RCOD_Resultcodes> GetAllResultcodes();
        IList<ISPCFields> GetAllSPCFields();
        List<SPCDatabase.SAMP_Samples> GetAllSamples();
        List<TSET_TesterSetting> GetAllTesters();
        List<dboo.UGRP_UserGroups> GetAllUserGroups();
        List<CondorSigma.User> GetAllUserSettings();
        List<USER_Users> GetAllUsers();
        MACR_Automations GetAutomationFromName(string name);
        /// <summary>
        /// Returns both speeds through out parameters, and SaveAutomationSpeeds takes the same pair
        /// for an automation.
        /// </summary>
        void GetAutomationSpeeds(MACR_Automations automation, out Velocity maxSpeed, out Velocity lowSpeed);
        BarcodeStringParser GetBarcodeStringParser(byte[] binaryBarcodeParser);
        List<SHIS_SensorSettingHistory> GetCalibrationHistory(ISensorAssembly sensorAssembly);
        CalibrationMeasurements GetCalibrationMeasurementsFromSensorHistory(ISPCSensorHistory sensorHistory);
        CalibrationMeasurements GetCalibrationMeasurementsFromSensorSetting(SSET_SensorSetting sensor_setting);
        double GetCorrelationFactor(MEAS_Measurements meas);
        string GetDatabaseManagerVersion();
        void GetDatabaseVersionNumber();
        FIELD_Fields GetField(int fieldnr);
        FITM_FieldItems GetFieldItem(int fieldnr, int itemnr);
        FITM_FieldItems GetFirstFieldItem(int fieldnr);
        RCOD_Resultcodes GetFirstResultcodeFromGroup(int groupnr);
        /// <summary>
        /// The return type is a nullable method number, so callers must handle the case with no
        /// value.
        /// </summary>
        int? GetFirstValidMethodforAssembly(ISensorAssembly sensorassembly, bool automationMethods);
        /// <summary>
        /// Takes a group number and a byte key number and returns an int index, while
        /// GetResultcodeByIndex takes a long index.
        /// </summary>
        int GetIndexforGroupNrandKeyNr(int groupnr, byte keynr);
        int GetLastMeasurementNr(int sampleNr);
        int GetLastSampleNrInDatabase();
        int GetLatestTesterHistoryNumber();
        List<string> GetMatrixLocationStringForAutomation(int automationNr);
        int GetMaxLength(Type entityType, string columnName);
        MEAS_Measurements GetMeasurement(int samplenr, int measnr);
        List<MRES_MeasurementResults> GetMeasurementResults(int sample_nr, int measurement_nr);
        List<MEAS_Measurements> GetMeasurementsForSampleNr( int samplenr, int? maxrecords);
        METH_Methods GetMethodByNumber(int methodNr);
        /// <summary>
        /// Takes both numbers, the same method and form pair that InsertMethodFormSetting receives.
        /// </summary>
        MEFO_MethodFormSettings GetMethodFormSettings(int methodNr, int formNr);
        /// <summary>
        /// Method settings can be had from a method entity, an SPC method history, a method history
        /// entity, a method number or a string, and MethodSettingtoString turns a setting into a
        /// string.
        /// </summary>
        IMethod GetMethodSetting(METH_Methods method);
        IMethod GetMethodSetting(SharedClasses.ISPCMethodHistory history);
        IMethod GetMethodSetting(MHIS_MethodHistory method);
        IMethod GetMethodSettingFromMethodNr(int methodNr);
        IMethod GetMethodSettingFromString(string methodstring);
        FORM_Forms GetNoneForm();
        FITM_FieldItems GetOrInsertFieldItem(int fieldnr, string fieldvalue);
        FORM_Forms GetOrInsertForm(string formname);
        UIElement GetOverView(IUserRightsEvaluator evaluator);
        string GetQueryCommandConnectionString();
        System.Data.DataRowView[] GetRecordsForSampleNr(int samplenr);
        System.Data.DataRowView[] GetRecordsForSampleNrMeasurementNr(int samplenr, int measnr);
        System.Data.DataRowView[] GetRecordsForSensor(string serialnr);
        System.Data.DataRowView[] GetRecordsForWhereClause(string whereClause, int? limitNrRecords);
        string GetRelevantPieceOfBarcode(string barcode);
        RCOD_Resultcodes GetResultcodeByIndex(long index);
        RCGR_ResultcodeGroups GetResultcodeGroup(int? groupnr);
        SharedClasses.ISPCMethods GetSPCMethodByNumber(int methodNr);
        List<MACR_SampleDefinitions> GetSampleDefinitionsForAutomation(int automationNr);
        ISensorAssembly GetSensorAssemblyFromHistory(int historynr);
        ISensorAssembly GetSensorAssemblyFromSensorSetting(SSET_SensorSetting sensor_setting);
        SSET_SensorSetting GetSensorSetting(ISensorAssembly sensor_assembly);
        SSET_SensorSetting GetSensorSettingFromSerialNumber(string serialnumber);
        ITester GetTesterFromHistory(int historynr);
        UserInterfaceAuthorisations GetUserGroupAuthorisations(dboo.UGRP_UserGroups ugrp);
        WELRORA.CondorSigma.User GetUserSetting(USER_Users user);
        bool HasBeenPopulated();
        /// <summary>
        /// newAutomationName defaults to null and checkIfNameExists to false, so the short call
        /// leaves both off.
        /// </summary>
        MACR_Automations ImportAutomation(string pathName, SharedClasses.IPrepareByteArrayForImportExport importExportPreparer, bool convertLeadframeLoadEntryToSetUseLeadframeEntries, string newAutomationName = null, bool checkIfNameExists = false);
        MACR_Automations InsertAutomation();
        FITM_FieldItems InsertFieldItem(int fieldnr);
        FFLD_FormFields InsertFormField(int formnr, int fieldnr, bool filter);
        MEFO_MethodFormSettings InsertMethodFormSetting(int methodnr, int formnr, bool showallsamples, int nrofrepeats);
        SharedClasses.ISPCMethods InsertMethodObject(object methodSettings);
        RCOD_Resultcodes InsertResultcode(int groupnr);
        RCGR_ResultcodeGroups InsertResultcodeGroup(string descriptionname = "");
        MACR_SampleDefinitions InsertSampleDefinition(int automationNr);
        /// <summary>
        /// Exclusion is checked per automation or method against a tester setting number, the kind
        /// TryGetTesterSettingNrFromSerialNr returns.
        /// </summary>
        bool IsAutomationTesterExcluded(int automationNr, int testerSettingNr);
        bool IsLocalDb { get; set; }
        bool IsMethodTesterExcluded(int methodNr, int testerSettingNr);
        UnitSettings LoadUnitSettings(QUER_Queries query);
        /// <summary>
        /// Details can be read three ways: from the SPC measurement, from a directory and an
        /// entity, or from a file path, for which containspath defaults to true.
        /// </summary>
        IMeasurement MeasurementReadDetails(ISPCMeasurement spcmeasurement);
        IMeasurement MeasurementReadDetails(string directory, MEAS_Measurements dbo);
        IMeasurement MeasurementReadDetailsFromFilePath(string fileName, bool containspath = true);
        /// <summary>
        /// Saves by directory, sample number and measurement number, alongside the directory
        /// overload of MeasurementReadDetails.
        /// </summary>
        void MeasurementSaveDetails(IMeasurement measurement, string directory, Int32 sampleNr, Int32 measurementNr);
        string MethodSettingtoString(IMethod methodsetting);
        void PopulateDatabase(ITester tester, IEnumerable<IMethod> methods, string locationResultCodeImages);
        /// <summary>
        /// Restores from a source directory and also takes the directory of automatic backups.
        /// </summary>
        void Restore(string srcDir, string automaticBackupDirectory);
        void SaveAutomationSpeeds(MACR_Automations automation, Velocity maxSpeed, Velocity lowSpeed);
        void SaveExcludedTestersForAutomations(List<BaseContainsTesterSettingNr> testers, IList automations);
        /// <summary>
        /// ConvertAutomationFromDatabase.ConvertAutomation calls this right after setting
        /// MACR_Automation on an automation entity.
        /// </summary>
        void SavePendingChanges();
        /// <summary>
        /// Returns a QUER_Queries, the type LoadUnitSettings takes to read unit settings.
        /// </summary>
        QUER_Queries SaveUnitSettings(QUER_Queries query, UnitSettings unitsettings);
        SSET_SensorSetting SetCalibrationMeasurementsFromSensorSetting(SSET_SensorSetting sensor_setting, ISensorAssembly sensor_assembly, CalibrationMeasurements calibration_measurements);
        void SetCalibrationValueForSensorHistory(SHIS_SensorSettingHistory sensorHistory, bool value);
        dboo.UGRP_UserGroups SetUserGroupAuthorisations(UGRP_UserGroups ugrp, UserInterfaceAuthorisations authorisations);
        void SyncUserUnits(CondorSigma.User usersettings);
        void TesterSave(ITester tester);
        MEAS_Measurements TransferMeasurement(MEAS_Measurements meas, int samplenr);
        MACR_Automations TryGetAutomation(int automationNr);
        /// <summary>
        /// The start and end dates and times of a sample come back as four nullable numbers through
        /// out parameters.
        /// </summary>
        void TryGetDatesandTimesfromSampleNr(int sample_nr, out int? strdate, out int? strtime, out int? enddate, out int? endtime);
        FORM_Forms TryGetFormNr(int formnr);
        METH_Methods TryGetMethodByNumber(int methodNr, bool detach = true);
        ISPCMethodHistory TryGetMethodHistoryFromHistorynr(int historynr);
        SAMP_Samples TryGetSampleFromNr(int samplenr);
        ISPCSensorHistory TryGetSensorHistoryFromNumber(int historynr);
        TSET_TesterSetting TryGetTesterSettingFromSerialNr(string serialNumber);
        /// <summary>
        /// NewestSamples calls this and filters samples by the returned number only when it has a
        /// value.
        /// </summary>
        int? TryGetTesterSettingNrFromSerialNr(string serialNumber);
        USER_Users TryGetUserFromUserName(string username);
        dboo.UGRP_UserGroups TryGetUserGroupFromGroupNr(byte groupnr);
        void UpdateDatabase(bool backupPriorToUpdate);
        void UserCopyFromSetting(USER_Users user, CondorSigma.User user_setting);
    }
}
