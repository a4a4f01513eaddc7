using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.SPCDatabase;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity.Core.Objects;
using System.Data.Common;
using WELRORA.SemiE10SystemStateManager;

namespace WELRORA.CondorSigma
{
    public partial class DataRepository
    {
        /// <summary>
        /// returns the max fieldnr
        /// </summary>
        /// <returns>the max fieldnr in the database</returns>
        private int GetMaxFieldNr()
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            lock (syncObject)
            {
                var tableQuery = _dataContext.FIELD_Fields.Select(field => field.FIELD_FieldNr);
                if (tableQuery == null || tableQuery.Count() == 0)
                {
                    return 0;
                }
                return tableQuery.Max();
            }
        }

        /// <summary>
        /// Gets a field.
        /// </summary>
        /// <param name="fieldnr">The field number.</param>
        /// <returns>The requested field.</returns>
        public FIELD_Fields GetField(int fieldnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            lock (syncObject)
            {
                return _dataContext.FIELD_Fields.Where(field => field.FIELD_FieldNr == fieldnr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets the field with the name <paramref name="fieldname"/>, or when it doesn't exist, creates it.
        /// </summary>
        /// <param name="fieldname">fieldname to search on</param>
        /// <returns>the requested field</returns>
        private FIELD_Fields GetOrInsertField(string fieldname)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            lock (syncObject)
            {
                FIELD_Fields field = null;

                var fieldQuery = _dataContext.FIELD_Fields.Where(f => f.FIELD_Name == fieldname);
                if (fieldQuery != null)
                {
                    // count the response from the database
                    int itemcount = fieldQuery.Count();

                    // if the item isn't found, create it
                    if (itemcount == 0)
                    {
                        // New fields are created with FIELD_Control = 1 and saved at once, so the
                        // returned field carries its database-assigned number.
                        field = new FIELD_Fields() { FIELD_Name = fieldname, FIELD_Control = 1 };
                        _dataContext.AddObject("FIELD_Fields", field);
                        SavePendingChanges();
                    }
                    // if found, retrieve it
                    else if (itemcount == 1)
                    {
                        field = fieldQuery.FirstOrDefault();
                    }
                    // if found multiple times, this will invoke an error 
                    else
                    {
                        // ShowInMessageBox is set so the duplicate-name problem is shown to the
                        // user.
                        throw new CollectedDatabaseFunctionsException(
                             string.Format("{0} fields use the field name '{1}'. This is not permitted when fields need to be selected and created automatically", itemcount, fieldname),
                             ApplicationErrorsDb.FieldExistsMultipleTimes)
                        { ShowInMessageBox = true };
                    }
                }

                return field;
            }
        }

        /// <summary>
        /// Gets the field with the name <paramref name="fieldname"/>, or when it doesn't exist, creates it
        /// </summary>
        /// <param name="fieldname">the description of the field</param>
        /// <returns>the dataobject</returns>
        public ISPCFields GetOrInsertSPCField(string fieldname)
        {
            return GetOrInsertField(fieldname);
        }

        /// <summary>
        /// Gets all field definitions from the database.
        /// </summary>
        /// <returns>The field definition list.</returns>
        public List<FIELD_Fields> GetAllFields()
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            lock (syncObject)
            {
                return _dataContext.FIELD_Fields.ToList();
            }
        }

        /// <summary>
        /// Gets the first field item for a certain field from the database.
        /// </summary>
        /// <param name="fieldnr">The field number to get the item for.</param>
        /// <returns>The field item or null if none are present.</returns>
        public FITM_FieldItems GetFirstFieldItem(int fieldnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            lock (syncObject)
            {
                return _dataContext.FITM_FieldItems.Where(fitm => fitm.FITM_FieldNr == fieldnr).OrderBy(fitm => fitm.FITM_ItemNr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets a single field item for a certain field from the database.
        /// </summary>
        /// <param name="fieldnr">The field number to get the item for.</param>
        /// <param name="itemnr">The item to get.</param>
        /// <returns>The field item or null if none are present.</returns>
        public FITM_FieldItems GetFieldItem(int fieldnr, int itemnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            lock (syncObject)
            {
                return _dataContext.FITM_FieldItems.Where(fitm => fitm.FITM_FieldNr == fieldnr && fitm.FITM_ItemNr == itemnr).FirstOrDefault();
            }
        }


        /// <summary>
        /// Inserts a new field item for a specified field in the database.
        /// </summary>
        /// <param name="fieldnr">The field number to insert the field item in.</param>
        /// <returns>A insert result with the new field item.</returns>
        public FITM_FieldItems InsertFieldItem(int fieldnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            lock (syncObject)
            {
                var itemnrquery = _dataContext.FITM_FieldItems.Where(fitm => fitm.FITM_FieldNr == fieldnr).Select(fitm => fitm.FITM_ItemNr);

                FITM_FieldItems NewItem = new FITM_FieldItems();
                NewItem.FITM_FieldNr = fieldnr;
                NewItem.FITM_ItemNr = 0;
                if (itemnrquery.Count() == 0)
                {
                    NewItem.FITM_ItemNr = 1;
                }
                else
                {
                    NewItem.FITM_ItemNr = itemnrquery.Max() + 1;
                }
                NewItem.FITM_IndexNr = NewItem.FITM_ItemNr;
                NewItem.FITM_Value = "";

                _dataContext.AddObject("FITM_FieldItems", NewItem);
                // Saved immediately, so an abandoned caller still leaves an empty-valued item
                // behind.
                SavePendingChanges();

                return NewItem;
            }
        }

        /// <summary>
        /// Gets a field item for a field with the value <paramref name="fieldvalue"/>, or when it doesn't exist, creates it.
        /// </summary>
        /// <param name="fieldnr">The field number to insert the field item in.</param>
        /// <param name="fieldvalue">the value to search on</param>
        /// <returns>the requested field item</returns>
        public FITM_FieldItems GetOrInsertFieldItem(int fieldnr, string fieldvalue)
        {
            // Matching is on the exact stored value. More than one match for the field throws
            // rather than picking one.
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            lock (syncObject)
            {
                FITM_FieldItems fitmResult = null;

                var fitmQuery = _dataContext.FITM_FieldItems.Where(fitm => fitm.FITM_FieldNr == fieldnr && fitm.FITM_Value == fieldvalue);
                if (fitmQuery != null)
                {
                    // count the response from the database
                    int itemcount = fitmQuery.Count();

                    // if the item isn't found, create it
                    if (itemcount == 0)
                    {
                        // InsertFieldItem saves the item with an empty value, and its lock is
                        // re-entered by the same thread. The value is then set and saved a second
                        // time, so the row briefly exists with an empty value.
                        fitmResult = InsertFieldItem(fieldnr);
                        fitmResult.FITM_Value = fieldvalue;
                        SavePendingChanges();
                    }
                    // if found, retrieve it
                    else if (itemcount == 1)
                    {
                        fitmResult = fitmQuery.FirstOrDefault();
                    }
                    // if found multiple times, this will invoke an error 
                    else
                    {
                        throw new CollectedDatabaseFunctionsException(
                            string.Format("Value for field nr {0} with value {1} is found more then once in the database", fieldnr, fieldvalue),
                            ApplicationErrorsDb.MultipleInstancesInDatabase);
                    }
                }

                return fitmResult;
            }
        }

        /// <summary>
        /// Gets a field item for a field with the value <paramref name="fieldvalue"/>, or when it doesn't exist, creates it.
        /// </summary>
        /// <param name="fieldnr">The field number to insert the field item in.</param>
        /// <param name="fieldvalue">the value to search on</param>
        /// <returns>the requested field item</returns>
        public ISPCFieldItems GetOrInsertSPCFieldItem(int fieldnr, string fieldvalue)
        {
            return GetOrInsertFieldItem(fieldnr, fieldvalue);
        }
    }
}
