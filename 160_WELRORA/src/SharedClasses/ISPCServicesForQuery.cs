namespace WELRORA.SharedClasses
{
    using WELRORA.CondorSigma;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// The methods collected on this interface are those methods that process a query. Such a
    /// Query can be stored on an interface of type <see cref="ISPCQuery"/>, and has records linked to it.
    /// By selecting a number of those records, all the services in this interface may perform their task on the selected
    /// queryrecords.
    /// <para>
    /// Typically, links are available to what queryrecord is currently active in the system. That queryrecord object
    /// can then be queried for its results, or the whole queryresult.
    /// </para>
    /// </summary>
    public interface ISPCServicesForQuery
    {
        /// <summary>
        /// EDITQUERY functionality: Edit report query.
        /// </summary>
        /// <param name="method"></param>
        /// <param name="allQueryData"></param>
        /// <param name="GroupNamesAndTitles"></param>
        /// <param name="unitsettings"></param>
        /// <param name="reportname"></param>
        void EditReportQuery(
            IMethod method,
            List<object> allQueryData,
            List<Tuple<string, string>> GroupNamesAndTitles,
            UnitSettings unitsettings,
            string reportname);

        /// <summary> EXPORTCSV functionality: Exports the measurements to csv. </summary>
        /// <param name="selectedmeasurements">item1 is samplenr, item2 is measnr</param>
        void ExportMeasurementsToCsv(List<Tuple<int, int>> selectedmeasurements);

        /// <summary> EXPORTXML functionality: Exports the measurements to xml. </summary>
        /// <param name="selectedmeasurements">item1 is samplenr, item2 is measnr</param>
        void ExportMeasurementsToXML(List<Tuple<int, int>> selectedmeasurements);

        /// <summary> EXPORTQUERYRESULTS functionality: Exports the selected query results.
        /// </summary>
        /// <param name="method"></param>
        /// <param name="allQueryData"></param>
        /// <param name="GroupNamesAndTitles"></param>
        /// <param name="unitsettings"></param>
        /// <param name="reportname"></param>
        void ExportReportQuery(
            IMethod method,
            List<object> allQueryData,
            List<Tuple<string, string>> GroupNamesAndTitles,
            UnitSettings unitsettings,
            string reportname);

        /// <summary> Gets method settings for method nr. </summary>
        /// <param name="methodnr"></param>
        /// <param name="historynr"></param>
        /// <returns></returns>
        IMethod GetMethodSettingsForMethodNr(int? methodnr, int? historynr);

        /// <summary> Gets method settings for sensor. </summary>
        /// <param name="sensorserialnr"></param>
        /// <returns></returns>
        IMethod GetMethodSettingsForSensor(string sensorserialnr);

        /// <summary> IMPORTMEASUREMENTS functionality: Import measurements from measurement files. Returns true on success, false otherwise. </summary>
        /// <param name="filenameswithpath">In the .css format, including the BG.css, REF.css and profile.css and any methods.</param>
        /// <param name="resultspath">A directory where the results should be written</param>
        bool ImportMeasurementsFromMeasurementFiles(string[] filenameswithpath, string resultspath);

        /// <summary> PRINTQUERY functionality: Print a report query. </summary>
        /// <param name="method"></param>
        /// <param name="allQueryData"></param>
        /// <param name="GroupNamesAndTitles"></param>
        /// <param name="unitsettings"></param>
        /// <param name="reportname"></param>
        void PrintReportQuery(
            IMethod method,
            List<object> allQueryData,
            List<Tuple<string, string>> GroupNamesAndTitles,
            UnitSettings unitsettings,
            string reportname);

        /// <summary>
        /// Start an export task for selectedmeasurements.
        /// <para>We should wait for this task to be finished before calling this method again.</para>
        /// </summary>
        /// <param name="selectedmeasurements">The indexes of the selected measurements.</param>
        void TriggerExportForSelectedMeasurements(List<Tuple<int, int>> selectedmeasurements);

        /// <summary>
        /// Start an export task for full specimen when one or more measurements within that specimen are selected
        /// <para>We should wait for this task to be finished before calling this method again.</para>
        /// </summary>
        void TriggerExportForSelectedSamples(List<int> selectedsamples, CancellationToken cancelationtoken);

        /// <summary>
        /// SHOWEVENTGRAPH functionality: Show force time graph for selected measurements.
        /// </summary>
        /// <param name="selectedmeasurements"></param>
        void ShowForceTimeGraphForSelectedMeasurements(List<Tuple<int, int>> selectedmeasurements);

        /// <summary>
        /// SHOWFORCEGRAPH functionality: Show force distance graph for selected measurements.
        /// </summary>
        /// <param name="selectedmeasurements"></param>
        void ShowForceDistanceGraphForSelectedMeasurements(List<Tuple<int, int>> selectedmeasurements);

        /// <summary>
        /// SHOWGRADINGOVERVIEW functionality: Show all values that are used in the gradings and their results.
        /// </summary>
        /// <param name="selectedmeasurements"></param>
        /// <param name="method"></param>
        void ShowGradingOverview(List<Tuple<int, int>> selectedmeasurements, IMethod method);

        /// <summary>
        /// SHOWMEASUREMENTPICTURES functionality: Show pictures of the measurements.
        /// </summary>
        /// <param name="selectedmeasurements"></param>
        void ShowMeasurementPictures(List<Tuple<int, int>> selectedmeasurements);

        /// <summary>
        /// Shows the method settings control.
        /// </summary>
        /// <param name="method"></param>
        /// <param name="historynr"></param>
        /// <returns></returns>
        bool? ShowMethodSettingsControl(IMethod method, int? historynr);

        /// <summary>
        /// SHOWTRENDGRAPHS functionality: Show trend graph of selected records.
        /// </summary>
        /// <param name="method"></param>
        /// <param name="allQueryData"></param>
        /// <param name="GroupNamesAndTitles"></param>
        /// <param name="unitsettings"></param>
        void ShowTrendGraphs(
            IMethod method,
            List<object> allQueryData,
            List<Tuple<string, string>> GroupNamesAndTitles,
            UnitSettings unitsettings);

        /// <summary>
        /// Some services need to retrieve the usersettings after it has been changed for query purposes. Since the usesettings
        /// method of the ISPCServices has no save functionality the RestoreUserUnits makes the userunitsettings in the core revert back
        /// to the user which was logged on. So, RestoreUserUnits is always executed after the Services has finished executing a queryprocessing task.
        /// </summary>
        void RestoreUserUnits();

        /// <summary>
        /// Since we needed to change the user's units (from the query's units) to do the query task, and there is no
        /// save functionality yet on the ISPCServices.UserSettings method (which was mainly created for this query process)
        /// We have to change the units and revert back.
        /// </summary>
        void SyncQueryUnitsWithUserUnits(UnitSettings unitsettings);
    }
}
