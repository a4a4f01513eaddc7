using System;
using System.Collections.Generic;
using System.Threading;
using AutomationModel.Entries;
using WELRORA.PluggableDeviceFactory.DeviceD;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interface for the data repository that takes care of database interactions, options, methods, ...
    /// </summary>
    public interface IDataRepository : ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService
    {
        #region GENERAL: Settings/Start-up/Clean-up

        /// <summary>
        /// Finds out what the latest history number (last digit of the RTF file name without extension) of the tester is.
        /// Used during start-up: otherwise, the first count assigns the previous history number to the tester result.
        /// </summary>
        /// <returns>the latest history number of the tester settings. Can be 0 if the Tester Setting History table is empty in the database.</returns>
        int GetLatestTesterHistoryNumber();

        #endregion

        #region Database functions

        /// <summary>
        /// Check whether the database is available. This is the case when the database exists.
        /// </summary>
        /// <returns>true means available, false not available.</returns>
        bool CheckIfAvailable();

        /// <summary>
        /// Check whether the database is properly versioned.
        /// </summary>
        /// <returns>true means yes, false means no.</returns>
        bool CheckVersion();

        /// <summary>
        /// Create a new, empty database using the specified connection string.
        /// 
        /// The connection string is obtained from
        /// <see cref="GetDataSourceName"/>.
        /// 
        /// </summary>
        /// <param name="connectionString">the connectionString to the database</param>
        /// <param name="directoryWithDatabaseScripts">The directory where the database scripts reside</param>
        /// <param name="databaseDirectory">The directory in which the database will be located</param>
        /// <param name="databaseName">The name of the database</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        string CreateDatabase(string connectionString, string directoryWithDatabaseScripts, string databaseDirectory, string databaseName, CancellationToken cancellationToken);

        /// <summary>
        /// Delete the database.
        /// </summary>
        void DeleteDatabase();

        /// <summary>
        /// Identifier with date, assembly version and database version, used as file name for back-ups.
        /// </summary>
        /// <returns></returns>
        string DatabaseVersionIdentifierString { get; }

        /// <summary>
        /// Backup the database to the specified directory. The directory is created if it does not exist already.
        /// </summary>
        /// <param name="dstDir">empty string means 'use default'; full path specification is possible as well.</param>
        void Backup(string dstDir);

        /// <summary>
        /// Restore the database from the specified directory
        /// </summary>
        /// <param name="srcDir">the full directory specification from where to take the database to restore</param>
        /// <param name="automaticBackupDirectory"></param>
        void Restore(string srcDir, string automaticBackupDirectory);

        #endregion

        #region Access to data

        /// <summary>
        /// Get the latest test conditions , i.e. the latest tester settings.
        /// </summary>
        /// <param name="machineParameters">machine related settings</param>
        /// <returns>the test conditions.</returns>
        TestConditions GetLatestTestConditions(MachineParameters machineParameters);

        /// <summary>
        /// Get the automation with the specified name.
        /// </summary>
        /// <param name="automationName">the name of the automation</param>
        /// <returns>the automation instance, or 'null' when not found.</returns>
        MACR_Automations GetAutomation(string automationName);

        /// <summary>
        /// Check whether an automation mith the specified name exists already.
        /// </summary>
        /// <param name="automationName"></param>
        /// <returns></returns>
        bool AutomationExists(string automationName);

        /// <summary>
        /// Get all method names of all methods available in the database in alphabetical order.
        /// </summary>
        /// <returns></returns>
        List<string> GetAllMethodNamesOrderedAlfabetically();

        /// <summary>
        /// Get the highest method number.
        /// </summary>
        /// <returns></returns>
        int GetHighestMethodNumber();

        /// <summary>
        /// Get the highest result code group number.
        /// </summary>
        /// <returns></returns>
        int GetHighestResultCodeGroupNumber();

        /// <summary>
        /// Get the highest result code number.
        /// </summary>
        /// <returns></returns>
        int GetHighestResultCodeNumber();

        /// <summary>
        /// Get all recipe names of all recipes available in the database in alphabetical order.
        /// </summary>
        /// <returns>an array instance containing all recipe names in alphabetical order</returns>
        List<string> GetAllAutomationNamesOrderedAlphabetically();

        /// <summary>
        /// </summary>
        /// <param name="automationScript"></param>
        /// <returns></returns>
        List<IMethod> GetAllMethodsOfAutomation(MACR_Automations automationScript);

        /// <summary>
        /// </summary>
        /// <param name="automationScript"></param>
        /// <returns></returns>
        List<IMethod> GetAllMethodsOfAutomation(Automation automationScript);

        /// <summary>
        /// Add or replace method with methodFilePath
        /// </summary>
        /// <param name="methodFilePath"></param>
        /// <param name="machinePortNumber"></param>
        /// <param name="replaceIfMethodNameAndMachinePortNumberAlreadyExist"></param>
        /// <returns></returns>
        int AddMethod(string methodFilePath, ExecutingPrivilegeLevel machinePortNumber, bool replaceIfMethodNameAndMachinePortNumberAlreadyExist);

        /// <summary>
        /// Get all results between two the specified dates.
        /// Optionally, wafer results and/or calibration results only.
        /// </summary>
        /// <param name="fromDate">the first date of interest</param>
        /// <param name="toDate">the last date of interest</param>
        /// <param name="andFilter">specify true to obtain wafer results and/or calibration results only, false to obtain them all</param>
        /// <returns>an enumerable list of all results</returns>
        IEnumerable<Count_Counts> GetAllWaferCountBetween(DateTime fromDate, DateTime toDate, bool andFilter);

        /// <summary>
        /// Get the latest test result of all tests.
        /// </summary>
        /// <param name="andFilter"></param>
        /// <returns></returns>
        Count_Counts GetLatestTestResult(bool andFilter);

        #endregion
    }
}
