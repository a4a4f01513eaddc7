/*
 * Runs the database side of a query editor: each database method asks the static SpcQueryRules
 * helper for a SQL template (RawSql plus Parameters), hands it to the injected repository, then
 * commits the shared unit of work, or rolls it back if anything throws. Failures are caught and
 * turned into a default result (0, false, an empty list or null), so callers learn of errors only
 * through the return value. The public methods ending in Action return closures that refill a
 * BaseQueryItemSelection's item list from its DataQuery while keeping or defaulting its selected
 * value. ExportSPCQuery and ImportSPCQuery write and read a query definition as an XML file and do
 * not touch the database.
 */
using WELRORA.QueryModel.Helper;
using WELRORA.QueryModel.Models;
using WELRORA.QueryModel.Repository;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Input;
using System.IO;
using System.Xml;
using WELRORA.QueryModel.UnitOfWork;

namespace WELRORA.QueryModel.Service
{
    /// <summary>
    /// T is used only to type the repository; no member of this class reads or returns T directly.
    /// </summary>
    public sealed class SpcQueryService<T> : ISpcQueryService<T> where T : class
    {

        #region Constructor / Destructor

        /// <summary>
        /// Runs the SQL that SpcQueryRules builds; it is the only path to the database used here.
        /// </summary>
        private readonly ISpcQueryRepository<T> _spcQueryRepository;
        /// <summary>
        /// One unit of work is shared by every database method; each method wraps it in a using
        /// block, so its Dispose runs at the end of every such call.
        /// </summary>
        private readonly ISpcQueryUnitOfWork _spcQueryUnitOfWork;

        /// <summary>
        /// Both dependencies are stored as given; nothing here checks them for null, so a null
        /// argument surfaces later as an exception inside a method's try block, or at the using
        /// block.
        /// </summary>
        public SpcQueryService(ISpcQueryRepository<T> spcQueryRepository, ISpcQueryUnitOfWork spcQueryUnitOfWork)
        {
            _spcQueryRepository = spcQueryRepository;
            _spcQueryUnitOfWork = spcQueryUnitOfWork;
        }

        #endregion

        #region methods

        /// <summary>
        /// Counts the rows that match the prefilter items; a caller sees 0 both when nothing
        /// matches and when building or running the query throws.
        /// </summary>
        public int GetSpcQueryResultCount(ModelPrefilterItems modelPrefilterItems)
        {
            int countresult = 0;
            // Dispose is called on the shared unit of work when this block ends, after either
            // Commit or Rollback.
            using (_spcQueryUnitOfWork)
            {
                // Shows the WPF wait cursor for the whole count query; the finally block below
                // clears it even when the query throws.
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    // The count SQL and its parameters are built from the prefilter items only,
                    // unlike GetSpcQueryResult, which also takes a result filter.
                    var templQuery = SpcQueryRules.GetSpcQueryResultCountWithFiltersSqlBuilderTemplate(modelPrefilterItems);

                    // countresult keeps its initial 0 unless this call returns, so a failure here
                    // leaves the return value at 0.
                    countresult = _spcQueryRepository.GetSpcQueryResultsCount(templQuery.RawSql, templQuery.Parameters);
                    // Commit comes after the read so the work is closed out only once the count
                    // has arrived.
                    _spcQueryUnitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    // The exception itself is discarded; only the rollback records that the call
                    // failed.
                    _spcQueryUnitOfWork.Rollback();
                }
                finally
                {
                    // Setting OverrideCursor to null returns control of the cursor to the normal
                    // WPF cursor rules.
                    Mouse.OverrideCursor = null;
                }
            }
            // Returned after the using block, so the unit of work has already been disposed.
            return countresult;
        }

        /// <summary>
        /// Writes an edited query and its settings in one statement built by SpcQueryRules; returns
        /// true only if both the statement and the commit finish without throwing.
        /// </summary>
        public bool UpdateSPCQueryItem(ModelQueryEntity queryentity, ModelQueryEntitySettings queryentitysettings)
        {
            bool result = false;
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    // The overload chosen here takes the entity and its settings as separate
                    // objects.
                    var templUpdateQuery = SpcQueryRules.UpdateSPCQueryItem(queryentity, queryentitysettings);
                    _spcQueryRepository.UpdateSPCQueryItem(templUpdateQuery.RawSql, templUpdateQuery.Parameters);

                    _spcQueryUnitOfWork.Commit();

                    // result turns true only after Commit returns, so a failed commit still yields
                    // false.
                    result = true;
                }
                catch (Exception ex)
                {
                    // Any failure, from building the SQL to the commit, lands here and leaves
                    // result at false.
                    _spcQueryUnitOfWork.Rollback();                    
                }
                
            }
            return result;
        }

        /// <summary>
        /// Same flow as the overload above, but the data comes from a ModelQueryEntityFull, the
        /// type ExportSPCQuery writes and ImportSPCQuery returns, together with an explicit query
        /// number.
        /// </summary>
        public bool UpdateSPCQueryItem(int newQueryNr, ModelQueryEntityFull modelQueryEntityFull)
        {
            bool result = false;
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    // newQueryNr is passed separately from modelQueryEntityFull, whose own QueryNr
                    // property is not read here.
                    var templUpdateQuery = SpcQueryRules.UpdateSPCQueryItem(newQueryNr, modelQueryEntityFull);
                    _spcQueryRepository.UpdateSPCQueryItem(templUpdateQuery.RawSql, templUpdateQuery.Parameters);

                    _spcQueryUnitOfWork.Commit();

                    result = true;
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }

            }
            return result;
        }

        /// <summary>
        /// Sets the export flag of one measurement, identified by sample number and measurement
        /// number, and returns whether the write committed.
        /// </summary>
        public bool UpdateMeasurementExport(int samplenr, int measnr, bool export)
        {
            bool result = false;
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    // samplenr and measnr together pick the measurement; export is the value
                    // written.
                    var templUpdateQuery = SpcQueryRules.UpdateMeasurementExport(samplenr, measnr, export);
                    // The repository's UpdateSPCQueryItem runs this statement too; it is used here
                    // as a general way to execute an update with parameters.
                    _spcQueryRepository.UpdateSPCQueryItem(templUpdateQuery.RawSql, templUpdateQuery.Parameters);

                    _spcQueryUnitOfWork.Commit();

                    result = true;
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }

            }
            return result;
        }

        /// <summary>
        /// Deletes one stored query by number; returns false if building the SQL, running it or
        /// committing throws.
        /// </summary>
        public bool DeleteSPCQuery(int querynr)
        {
            bool result = false;
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    // Only querynr goes into the template here.
                    var templDeleteQuery = SpcQueryRules.DeleteSPCQueryItem(querynr);
                    // Only RawSql is passed on; the repository's delete call takes no parameter
                    // collection.
                    _spcQueryRepository.DeleteSPCQuery(templDeleteQuery.RawSql);

                    _spcQueryUnitOfWork.Commit();

                    result = true;
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }

            }
            return result;
        }

        /// <summary>
        /// Deletes one measurement picked by sample number and measurement number, in the same try,
        /// commit and rollback pattern as the other writes.
        /// </summary>
        public bool DeleteSPCMeasurement(int sampleNr, int measurementNr)
        {
            bool result = false;
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    var templDeleteQuery = SpcQueryRules.DeleteSPCMeasurement(sampleNr, measurementNr);
                    // As with DeleteSPCQuery, only the raw SQL text reaches the repository.
                    _spcQueryRepository.DeleteSPCMeasurement(templDeleteQuery.RawSql);

                    _spcQueryUnitOfWork.Commit();

                    result = true;
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }

            }
            return result;
        }


        /// <summary>
        /// Deletes a measurement picked by a single long index instead of the sample and
        /// measurement pair, using the same repository call as DeleteSPCMeasurement.
        /// </summary>
        public bool DeleteSPCMeasurementFromMeasurementIndex(long measurementIndex)
        {
            bool result = false;
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    // The SQL differs from DeleteSPCMeasurement only in how it is built; the
                    // execution path is shared.
                    var templDeleteQuery = SpcQueryRules.DeleteSPCMeasurementFromMeasurementIndex(measurementIndex);
                    _spcQueryRepository.DeleteSPCMeasurement(templDeleteQuery.RawSql);

                    _spcQueryUnitOfWork.Commit();

                    result = true;
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }

            }
            return result;
        }

        /// <summary>
        /// Writes a query definition to an XML file and returns true on success, false on any
        /// exception, including a bad path or a serialization error; no database work happens here.
        /// </summary>
        public bool ExportSPCQuery(ModelQueryEntity modelQueryEntity, byte[] selectedSpcQuerySettings, byte[] selectedSpcQueryUnitSettings, string queryFileNameWithBaseDir)
        {
            try
            {
                // Copies identity, timestamps, user unit settings and report name from the entity,
                // but takes the query and unit settings from the two byte array arguments, not
                // from the entity.
                ModelQueryEntityFull modelQueryEntityFull = new ModelQueryEntityFull()
                {
                    QueryNr = modelQueryEntity.QueryNr,
                    Name = modelQueryEntity.Name,                   

                    CreationDate = modelQueryEntity.CreationDate,
                    CreationTime = modelQueryEntity.CreationTime,
                    ModificationDate = modelQueryEntity.ModificationDate,
                    ModificationTime = modelQueryEntity.ModificationTime,

                    Query = selectedSpcQuerySettings,
                    UserUnitSettings = modelQueryEntity.UserUnitSettings,
                    UnitSettings = selectedSpcQueryUnitSettings,

                    ReportName = modelQueryEntity.ReportName
                };

                var xmldoc = new XmlDocument();
                // XmlSerializer writes the byte array properties as base64 text inside the XML.
                XmlSerializer xsSubmit = new XmlSerializer(modelQueryEntityFull.GetType());

                // File.Create overwrites an existing file at this path, so exporting twice to one
                // name keeps only the last export.
                using (var writer = File.Create(queryFileNameWithBaseDir))
                {
                    xsSubmit.Serialize(writer, modelQueryEntityFull);
                    writer.Close();
                }
                // Reached only after serialization completed and the file stream was closed.
                return true;
            }
            catch (Exception ex)
            {
                // Every failure gives false with no further detail, so callers cannot tell a path
                // error from a serialization error.
                return false;
            }

        }

        /// <summary>
        /// Reads a query definition back from an XML file written by ExportSPCQuery; unlike the
        /// other methods it has no try block, so a missing file or bad XML throws to the caller.
        /// </summary>
        public ModelQueryEntityFull ImportSPCQuery(string queryFileNameWithBaseDir)
        {
            ModelQueryEntityFull modelQueryEntityFull = new ModelQueryEntityFull();
            // The new instance only supplies the type for the serializer; it is replaced by the
            // deserialized object below.
            XmlSerializer serializer = new XmlSerializer(modelQueryEntityFull.GetType());

            // StreamReader opens the file for reading; a missing file throws here.
            using (StreamReader reader = new StreamReader(queryFileNameWithBaseDir))
            {
                // The cast assumes the XML root matches ModelQueryEntityFull; any other content
                // makes Deserialize throw.
                modelQueryEntityFull = (ModelQueryEntityFull)serializer.Deserialize(reader); 
                reader.Close();
            }
            return modelQueryEntityFull;
        }


        /// <summary>
        /// Loads every stored query; on failure the list created at the start is returned, so an
        /// error looks like an empty list to the caller.
        /// </summary>
        public List<ModelQueryEntity> GetAllSpcQueries()
        {
            List<ModelQueryEntity> modelQueryItems = new List<ModelQueryEntity>();
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    var templGetQueryResults = SpcQueryRules.GetAllSPCQueriesSqlBuilderTemplate();

                    // ToList copies the rows while the unit of work is still open, before Commit
                    // and Dispose run.
                    modelQueryItems = _spcQueryRepository.GetSpcQueries(templGetQueryResults.RawSql, templGetQueryResults.Parameters).ToList();
                    _spcQueryUnitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }
            }
            // Either the loaded rows or the empty list from the start of the method.
            return modelQueryItems;
        }


        /// <summary>
        /// Runs an insert built from the report name and returns the rows the repository hands
        /// back; on failure the list is empty.
        /// </summary>
        public List<ModelQueryEntity> InsertSPCQuery(string reportname)
        {
            List<ModelQueryEntity> modelQueryItems = new List<ModelQueryEntity>();
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    var templInsertQuery = SpcQueryRules.InsertSPCQueryItem(reportname);

                    // The insert gets only raw SQL; the report name is built into the SQL by
                    // SpcQueryRules.
                    modelQueryItems = _spcQueryRepository.InsertSPCQuery(templInsertQuery.RawSql).ToList();
                    _spcQueryUnitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }
            }
            return modelQueryItems;
        }

        /// <summary>
        /// Returns the first settings row for the given query number, or null when no row comes
        /// back or the read throws.
        /// </summary>
        public ModelQueryEntitySettings TryGetUnitSettingsAndQuerySettingsForQueryNr(int querynr)
        {
            List <ModelQueryEntitySettings> modelQuerySettings = new List<ModelQueryEntitySettings>();
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    var templgetQuerySettings = SpcQueryRules.TryGetUnitSettingsAndQuerySettingsForQueryNr(querynr);

                    // The repository may return several rows; only the first is kept below.
                    modelQuerySettings = _spcQueryRepository.TryGetUnitSettingsAndQuerySettingsForQueryNr(templgetQuerySettings.RawSql).ToList();
                    _spcQueryUnitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }
            }
            // Example: three rows returned gives the first; zero rows, or an exception that left
            // the empty list in place, gives null.
            if (modelQuerySettings?.Count > 0)
            {
                return modelQuerySettings[0];
            }
            return null;
        }



        /// <summary>
        /// Loads the current user units; on failure the empty list from the start is returned.
        /// </summary>
        public List<ModelUserUnitEntity> GetAllCurrentUserUnits()
        {
            List<ModelUserUnitEntity> modelUnits = new List<ModelUserUnitEntity>();
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    var templgetSensors = SpcQueryRules.GetAllCurrentUserUnits();

                    modelUnits = _spcQueryRepository.GetSpcUserUnits(templgetSensors.RawSql, templgetSensors.Parameters).ToList();
                    _spcQueryUnitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }
            }
            return modelUnits;
        }

        /// <summary>
        /// Restores a selection value after ItemsSource was replaced: the saved value is written
        /// back only when the item has no value now and the saved value is not null.
        /// </summary>
        private void ValidateBaseQueryItemSelection(BaseQueryItemSelection queryitem, object selection)
        {
            // Nothing is done for a null item or a null saved value, so a selection that was empty
            // before stays empty here and is later defaulted by the caller.
            if (queryitem == null || selection == null)
            {
                return;
            }
            // An existing non-null value is kept, so a value the control kept by itself is not
            // overwritten with the saved one.
            if (queryitem.SelectedValue == null)
            {
                queryitem.SelectedValue = selection;
            }
        }

        #region Queryeditor helpermethods


        #region METHOD EDITOR

        /// <summary>
        /// Returns a closure; the method query runs each time the closure is invoked with a
        /// selection item, not when it is created.
        /// </summary>
        public Action<BaseQueryItemSelection> GetAllMethodsAction()
        {
            return (x) =>
            {
                // Saved before ItemsSource is replaced, because replacing it can clear
                // SelectedValue.
                var backupselectedvalue = x.SelectedValue;
                // The item's DataQuery goes to SpcQueryRules together with the method query; a
                // failure inside gives an empty list, not an exception.
                var metods = GetAllMethods(x.DataQuery);
                // cast object
                x.ItemsSource = metods.ToList<object>();

                // necessary because the selected value otherwise would be set to null as well
                ValidateBaseQueryItemSelection(x, backupselectedvalue);
                // set selected value (e.g. the selected item when we open the editor first time)
                if (x.SelectedValue == null)
                {
                    // Example: with no earlier selection and methods numbered 5 and 7 loaded,
                    // SelectedValue becomes 5; with no methods loaded it stays null.
                    x.SelectedValue = metods?.FirstOrDefault()?.MethodNr;
                }
            };
        }

        /// <summary>
        /// Loads the methods for a data query inside the shared unit of work; returns an empty list
        /// on failure.
        /// </summary>
        private List<ModelMethodEntity> GetAllMethods(string dataquery)
        {
            List<ModelMethodEntity> modelItems = new List<ModelMethodEntity>();
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    var queryTemplate = SpcQueryRules.GetAllMethods(dataquery);
                    modelItems = _spcQueryRepository.GetAllMethods(queryTemplate.RawSql, queryTemplate.Parameters).ToList();
                    _spcQueryUnitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }
            }
            return modelItems;
        }

        #endregion

        #region FIELD EDITOR

        /// <summary>
        /// Unlike the other editor loaders this one is public, takes no data query and returns the
        /// list itself instead of a closure.
        /// </summary>
        public List<ModelFieldEntity> GetAllFields()
        {
            List<ModelFieldEntity> modelItems = new List<ModelFieldEntity>();
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    var queryTemplate = SpcQueryRules.GetAllFields();
                    modelItems = _spcQueryRepository.GetAllFields(queryTemplate.RawSql, queryTemplate.Parameters).ToList();
                    _spcQueryUnitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }
            }
            return modelItems;
        }


        /// <summary>
        /// fieldnr is captured by the closure, so every run of the returned action loads items for
        /// that same field, using the selection item's current DataQuery.
        /// </summary>
        public Action<BaseQueryItemSelection> GetAllFieldItemsFromFieldNrAction(int fieldnr)
        {
            return (x) =>
            {
                var backupselectedvalue = x.SelectedValue;
                // Queried again on every run of the closure; nothing is cached between runs.
                var items = GetAllFieldItemsFromFieldNr(fieldnr, x.DataQuery);

                x.ItemsSource = items.ToList<object>();
                // necessary because the selected value otherwise would be set to null as well
                ValidateBaseQueryItemSelection(x, backupselectedvalue);
                // set selected value (e.g. the selected item when we open the editor initially)
                if (x.SelectedValue == null)
                {
                    // Defaults to the FieldValue of the first item loaded when no value was
                    // restored.
                    x.SelectedValue = items?.FirstOrDefault()?.FieldValue;
                }
            };
        }

        /// <summary>
        /// Loads the items of one field for a data query; an empty list means either no items or a
        /// failed query.
        /// </summary>
        private List<ModelFieldItemEntity> GetAllFieldItemsFromFieldNr(int fieldnr, string dataquery)
        {
            List<ModelFieldItemEntity> modelItems = new List<ModelFieldItemEntity>();
            using (_spcQueryUnitOfWork)
            {
                try
                {

                    var queryTemplate = SpcQueryRules.GetAllFieldItemsForFieldNr(fieldnr, dataquery);
                    modelItems = _spcQueryRepository.GetAllFieldItemsForFieldNr(queryTemplate.RawSql, queryTemplate.Parameters).ToList();
                    _spcQueryUnitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }
            }
            return modelItems;
        }

        #endregion


        #region FORM EDITOR
        /// <summary>
        /// Form loader ordered by name; its companion ordered by description shares the repository
        /// call and the FormNr default, so the only difference is which SpcQueryRules template
        /// builds the SQL.
        /// </summary>
        public Action<BaseQueryItemSelection> GetAllFormsOrderedByNameAction()
        {
            return (x) =>
            {
                var backupselectedvalue = x.SelectedValue;
                var items = GetAllFormsOrderedByName(x.DataQuery);
                x.ItemsSource = items.ToList<object>();
                // necessary because the selected value otherwise would be set to null as well
                ValidateBaseQueryItemSelection(x, backupselectedvalue);
                // set selected value (e.g. the selected item when we open the editor first time)
                if (x.SelectedValue == null)
                {
                    // With no restored value, the first form in name order supplies the default
                    // FormNr.
                    x.SelectedValue = items?.FirstOrDefault()?.FormNr;
                }
            };
        }

        /// <summary>
        /// Returns forms in the order the SQL from GetAllFormsOrderedByName produces; no sorting is
        /// done here.
        /// </summary>
        private List<ModelFormEntity> GetAllFormsOrderedByName(string dataquery)
        {
            List<ModelFormEntity> allforms = new List<ModelFormEntity>();
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    var queryTemplate = SpcQueryRules.GetAllFormsOrderedByName(dataquery);

                    allforms = _spcQueryRepository.GetAllForms(queryTemplate.RawSql, queryTemplate.Parameters).ToList();
                    _spcQueryUnitOfWork.Commit();

                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }
            }
            return allforms;
        }

        /// <summary>
        /// Same as the name-ordered form action, except the list and so the default first item
        /// follow description order.
        /// </summary>
        public Action<BaseQueryItemSelection> GetAllFormsOrderedByDescriptionAction()
        {
            return (x) =>
            {
                var backupselectedvalue = x.SelectedValue;
                var items = GetAllFormsOrderedByDescription(x.DataQuery);
                x.ItemsSource = items.ToList<object>();
                // necessary because the selected value otherwise would be set to null as well
                ValidateBaseQueryItemSelection(x, backupselectedvalue);
                // set selected value (e.g. the selected item when we open the editor first time)
                if (x.SelectedValue == null)
                {
                    // The first form in description order may differ from the first by name, so
                    // the default FormNr can differ between the two actions.
                    x.SelectedValue = items?.FirstOrDefault()?.FormNr;
                }
            };
        }

        /// <summary>
        /// Shares the repository's GetAllForms call with the name-ordered loader; only the SQL
        /// template differs.
        /// </summary>
        private List<ModelFormEntity> GetAllFormsOrderedByDescription(string dataquery)
        {
            List<ModelFormEntity> allforms = new List<ModelFormEntity>();
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    var queryTemplate = SpcQueryRules.GetAllFormsOrderedByDescription(dataquery);

                    allforms = _spcQueryRepository.GetAllForms(queryTemplate.RawSql, queryTemplate.Parameters).ToList();
                    _spcQueryUnitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }
            }
            return allforms;
        }
        #endregion
        #region RESULTCODE GROUP

        /// <summary>
        /// Fills a selection item with result code groups and defaults to the first group's
        /// ResultcodeGroupNr when nothing was restored.
        /// </summary>
        public Action<BaseQueryItemSelection> GetAllResultcodeGroupsAction()
        {
            return (x) =>
            {
                var backupselectedvalue = x.SelectedValue;
                var items = GetAllResultcodeGroups(x.DataQuery);
                x.ItemsSource = items.ToList<object>();
                // necessary because the selected value otherwise would be set to null as well
                ValidateBaseQueryItemSelection(x, backupselectedvalue);
                // set selected value (e.g. the selected item when we open the editor first time)
                if (x.SelectedValue == null)
                {
                    x.SelectedValue = items?.FirstOrDefault()?.ResultcodeGroupNr;
                }
            };
        }

        /// <summary>
        /// Loads result code groups for a data query; an empty list on failure.
        /// </summary>
        private List<ModelResultcodeGroupEntity> GetAllResultcodeGroups(string dataquery)
        {
            List<ModelResultcodeGroupEntity> modelItems = new List<ModelResultcodeGroupEntity>();
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    var queryTemplate = SpcQueryRules.GetAllResultcodeGroups(dataquery);
                    modelItems = _spcQueryRepository.GetAllResultcodeGroups(queryTemplate.RawSql, queryTemplate.Parameters).ToList();
                    _spcQueryUnitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }
            }
            return modelItems;
        }
        #endregion
        #region RESULTCODE EDITOR

        /// <summary>
        /// Same refill pattern as the other editor actions, keyed on ResultcodeIndex.
        /// </summary>
        public Action<BaseQueryItemSelection> GetAllResultcodesAction()
        {
            return (x) =>
            {
                var backupselectedvalue = x.SelectedValue;
                var items = GetAllResultcodes(x.DataQuery);
                x.ItemsSource = items.ToList<object>();
                // Restores the value saved before ItemsSource was replaced; falls through to the
                // first-item default only if that leaves it null.
                ValidateBaseQueryItemSelection(x, backupselectedvalue);
                if (x.SelectedValue == null)
                {
                    x.SelectedValue = items?.FirstOrDefault()?.ResultcodeIndex;
                }
            };
        }

        /// <summary>
        /// Loads result codes for a data query; an empty list on failure.
        /// </summary>
        private List<ModelResultcodeEntity> GetAllResultcodes(string dataquery)
        {
            List<ModelResultcodeEntity> modelItems = new List<ModelResultcodeEntity>();
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    var queryTemplate = SpcQueryRules.GetAllResultcodes(dataquery);
                    modelItems = _spcQueryRepository.GetAllResultcodes(queryTemplate.RawSql, queryTemplate.Parameters).ToList();
                    _spcQueryUnitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }
            }
            return modelItems;
        }
        #endregion
        #region USER EDITOR

        /// <summary>
        /// Refills a selection item with users, defaulting to the first UserNr when no value was
        /// restored.
        /// </summary>
        public Action<BaseQueryItemSelection> GetAllUsersAction()
        {
            return (x) =>
            {
                var backupselectedvalue = x.SelectedValue;
                var items = GetAllUsers(x.DataQuery);
                x.ItemsSource = items.ToList<object>();
                ValidateBaseQueryItemSelection(x, backupselectedvalue);
                if (x.SelectedValue == null)
                {
                    x.SelectedValue = items?.FirstOrDefault()?.UserNr;
                }
            };
        }

        /// <summary>
        /// Loads users for a data query; an empty list on failure.
        /// </summary>
        private List<ModelUserEntity> GetAllUsers(string dataquery)
        {
            List<ModelUserEntity> modelItems = new List<ModelUserEntity>();
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    var queryTemplate = SpcQueryRules.GetAllUsers(dataquery);
                    modelItems = _spcQueryRepository.GetAllUsers(queryTemplate.RawSql, queryTemplate.Parameters).ToList();
                    _spcQueryUnitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }
            }
            return modelItems;
        }
        #endregion
        #region SENSOR EDITOR
        /// <summary>
        /// Refills a selection item with sensors, defaulting to the first SensorSerialNr when no
        /// value was restored.
        /// </summary>
        public Action<BaseQueryItemSelection> GetAllSensorsAction()
        {
            return (x) =>
            {
                var backupselectedvalue = x.SelectedValue;
                var items = GetAllSensors(x.DataQuery);
                x.ItemsSource = items.ToList<object>();
                ValidateBaseQueryItemSelection(x, backupselectedvalue);

                if (x.SelectedValue == null)
                {
                    // The sensor default is a serial number rather than a numeric key like the
                    // other editors use.
                    x.SelectedValue = items?.FirstOrDefault()?.SensorSerialNr;
                }
            };
        }

        /// <summary>
        /// Loads sensors for a data query; an empty list on failure.
        /// </summary>
        private List<ModelSensorEntity> GetAllSensors(string dataquery)
        {
            List<ModelSensorEntity> modelItems = new List<ModelSensorEntity>();
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    var queryTemplate = SpcQueryRules.GetAllSensors(dataquery);
                    modelItems = _spcQueryRepository.GetAllSensors(queryTemplate.RawSql, queryTemplate.Parameters).ToList();
                    _spcQueryUnitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }
            }
            return modelItems;
        }
        #endregion
        #region TESTER EDITOR
        /// <summary>
        /// Refills a selection item with testers in serial number order; the default key is
        /// TesterSettingNr, not the serial number used for ordering.
        /// </summary>
        public Action<BaseQueryItemSelection> GetAllTestersOrderedBySerialNrAction()
        {
            return (x) =>
            {
                var backupselectedvalue = x.SelectedValue;
                var items = GetAllTestersOrderedBySerialNr(x.DataQuery);
                x.ItemsSource = items.ToList<object>();
                ValidateBaseQueryItemSelection(x, backupselectedvalue);
                if (x.SelectedValue == null)
                {
                    x.SelectedValue = items?.FirstOrDefault()?.TesterSettingNr;
                }
            };
        }

        /// <summary>
        /// Loads testers for a data query, ordered by the SQL from SpcQueryRules; an empty list on
        /// failure.
        /// </summary>
        private List<ModelTesterEntity> GetAllTestersOrderedBySerialNr(string dataquery)
        {
            List<ModelTesterEntity> modelItems = new List<ModelTesterEntity>();
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    var queryTemplate = SpcQueryRules.GetAllTestersOrderedBySerialNr(dataquery);
                    modelItems = _spcQueryRepository.GetAllTesters(queryTemplate.RawSql, queryTemplate.Parameters).ToList();
                    _spcQueryUnitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }
            }
            return modelItems;
        }
        #endregion
        #region AUTOMATION EDITOR
        /// <summary>
        /// Automation loader ordered by name; the barcode-ordered companion shares the repository
        /// call and the AutomationNr default.
        /// </summary>
        public Action<BaseQueryItemSelection> GetAllAutomationsOrderedByAutomationNameAction()
        {
            return (x) =>
            {
                var backupselectedvalue = x.SelectedValue;
                var items = GetAllAutomationsOrderedByAutomationName(x.DataQuery);
                x.ItemsSource = items.ToList<object>();
                ValidateBaseQueryItemSelection(x, backupselectedvalue);
                if (x.SelectedValue == null)
                {
                    x.SelectedValue = items?.FirstOrDefault()?.AutomationNr;
                }
            };
        }

        private List<ModelAutomationEntity> GetAllAutomationsOrderedByAutomationName(string dataquery)
        {
            List<ModelAutomationEntity> modelItems = new List<ModelAutomationEntity>();
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    var queryTemplate = SpcQueryRules.GetAllAutomationsOrderedByAutomationName(dataquery);
                    modelItems = _spcQueryRepository.GetAllAutomations(queryTemplate.RawSql, queryTemplate.Parameters).ToList();
                    _spcQueryUnitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }
            }
            return modelItems;
        }

        /// <summary>
        /// Same as the name-ordered automation action, but the default first item follows barcode
        /// order.
        /// </summary>
        public Action<BaseQueryItemSelection> GetAllAutomationsOrderedByBarcodeAction()
        {
            return (x) =>
            {
                var backupselectedvalue = x.SelectedValue;
                var items = GetAllAutomationsOrderedByBarcode(x.DataQuery);
                x.ItemsSource = items.ToList<object>();
                ValidateBaseQueryItemSelection(x, backupselectedvalue);
                if (x.SelectedValue == null)
                {
                    x.SelectedValue = items?.FirstOrDefault()?.AutomationNr;
                }
            };
        }

        /// <summary>
        /// Shares the repository's GetAllAutomations call with the name-ordered loader; only the
        /// SQL template differs.
        /// </summary>
        private List<ModelAutomationEntity> GetAllAutomationsOrderedByBarcode(string dataquery)
        {
            List<ModelAutomationEntity> modelItems = new List<ModelAutomationEntity>();
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    var queryTemplate = SpcQueryRules.GetAllAutomationsOrderedByBarcode(dataquery);
                    modelItems = _spcQueryRepository.GetAllAutomations(queryTemplate.RawSql, queryTemplate.Parameters).ToList();
                    _spcQueryUnitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }
            }
            return modelItems;
        }
        #endregion
        #region MEASUREMENTSEARCHVALUE
        /// <summary>
        /// fieldname is captured by the closure and sent with the item's DataQuery on every run, so
        /// one action serves one measurement field.
        /// </summary>
        public Action<BaseQueryItemSelection> GetDistinctMeasurementSearchvaluesAction(string fieldname)
        {
            return (x) =>
            {
                var backupselectedvalue = x.SelectedValue;
                // Holds distinct values of the captured field; an empty list comes back if the
                // query fails.
                var branches = GetDistinctMeasurementSearchvalues(fieldname, x.DataQuery);
                x.ItemsSource = branches.ToList<object>();

                ValidateBaseQueryItemSelection(x, backupselectedvalue);
                // set default value
                if (x.SelectedValue == null)
                {
                    // With no restored value, the first distinct value becomes the default; with
                    // no values it stays null.
                    x.SelectedValue = branches?.FirstOrDefault()?.MeasurementFieldValue;
                }
            };
        }

        /// <summary>
        /// Loads the distinct values of one measurement field for a data query; empty on failure.
        /// </summary>
        private List<ModelMeasurementValue> GetDistinctMeasurementSearchvalues(string fieldname, string dataquery)
        {
            List<ModelMeasurementValue> measurementvalues = new List<ModelMeasurementValue>();
            using (_spcQueryUnitOfWork)
            {
                try
                {
                    var queryTemplate = SpcQueryRules.GetDistinctMeasurementSearchvalues(fieldname, dataquery);
                    measurementvalues = _spcQueryRepository.GetDistinctMeasurementSearchvalues(queryTemplate.RawSql, queryTemplate.Parameters).ToList();
                    _spcQueryUnitOfWork.Commit();

                }
                catch (Exception ex)
                {
                    _spcQueryUnitOfWork.Rollback();
                }
            }
            return measurementvalues;
        }
        #endregion

        #endregion

        /// <summary>
        /// Runs the main query with both the prefilter items and the result filter, under a wait
        /// cursor; returns null, not an empty sequence, when the query throws.
        /// </summary>
        public IEnumerable<Object> GetSpcQueryResult(ModelPrefilterItems modelPrefilterItems, ModelResultEntityFilter modelResultEntityFilter)
        {
            // Starts as null so a failed query is visible to the caller as null.
            IEnumerable<Object> queryResult = null;
            using (_spcQueryUnitOfWork)
            {
                // Set inside the using block and cleared in finally, so the wait cursor never
                // outlasts the query, even on failure.
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    var start = DateTime.Now;

                    var templQuery = SpcQueryRules.GetSpcQueryResultWithFiltersSqlBuilderTemplate(modelPrefilterItems, modelResultEntityFilter);
                    // The sequence is returned as the repository gives it, not copied into a list
                    // here, unlike the editor loaders.
                    queryResult = _spcQueryRepository.GetSpcQueryResults(templQuery.RawSql, templQuery.Parameters);
                    _spcQueryUnitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    // Leaves queryResult null; callers must check for null before enumerating.
                    _spcQueryUnitOfWork.Rollback();
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }
            // Returned after the unit of work has been disposed.
            return queryResult;
        }






        #endregion
    }
}
