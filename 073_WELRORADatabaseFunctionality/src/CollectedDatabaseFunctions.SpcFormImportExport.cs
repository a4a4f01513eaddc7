/*
 * Exports an SPC form as XML holding the form, its form lines, the fields those lines use and the
 * fields' items, and imports such XML either as a brand-new form or merged into an existing form
 * with the same name. Export flattens the records into one List<object>, and the only links kept
 * between them are the field numbers. Import matches file fields to database fields by name and
 * builds containers that map each file number to its database number. Form lines from the file are
 * then written under the new numbers. Each insert is saved at once so that store-generated keys
 * can be read back for the next step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Windows;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Data.Entity.Core.Objects;

using MartinCostello.SqlLocalDb;

using WELRORA.Autograding;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;
using WELRORA.Shapes;
using WELRORA.UtilsManaged;

namespace WELRORA.DatabaseFunctionality
{
    #region PRDDatabaseFunctionalityCommon.Collected.cs
#pragma warning restore
    public partial class CollectedDatabaseFunctions : WELRORA.DatabaseFunctionality.TesterRepository.ITesterRepository, ISPCDataProviderInterface, WELRORA.SigmaInterfaces.ISupportsGetOverView, WELRORA.SigmaInterfaces.ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        #region Import / Export

        /// <summary>
        /// This is the export for the SPCForms, it first represents the hierarchy of objects in a tree structure,
        /// which is serializable using an XmlSerializer.
        /// </summary>
        public string ExportSPCForm(ISPCForms spcForm)
        {
            // A null form yields null rather than an empty XML document.
            if (spcForm == null)
                return null;

            // The form's lines drive the export, and each line names one field number.
            var exportedFormFields = GetFormFieldsForForm(spcForm.FormNr);

            List<ISPCFieldItems> exportedFieldItems = new List<ISPCFieldItems>();
            List<ISPCFields> exportedFields = new List<ISPCFields>();

            foreach (var item in exportedFormFields)
            {
                var form = item;

                var exportedFieldItem = GetSPCFieldItemsForSPCField(form.FieldNr, null, false);
                // A field on several lines has its items written once.
                if (exportedFieldItem != null && !exportedFields.Any(f => f.FieldNr == form.FieldNr))
                    exportedFieldItems.AddRange(exportedFieldItem);

                // GetAllSPCFields is filtered once for each form line, and a field is added only
                // when its number is not yet listed. This keeps one definition per field number
                // and makes the item check above skip a number's second line.
                var fieldsForFormField = GetAllSPCFields().Where(f => f.FieldNr == form.FieldNr);
                foreach (var fieldForFormField in fieldsForFormField)
                {
                    if (!exportedFields.Any(f => f.FieldNr == fieldForFormField.FieldNr))
                        exportedFields.Add(fieldForFormField);
                }
            }

            // The list is flat, with the form first and then lines, items and fields; import finds
            // each kind with OfType, so it does not depend on this order.
            List<object> exportSet = new List<object> { spcForm };
            exportSet.AddRange(exportedFormFields);
            exportSet.AddRange(exportedFieldItems);
            exportSet.AddRange(exportedFields);

            // The four entity types must be passed so XmlSerializer can write and read the
            // elements of a List<object>. Both import methods build the same serializer, so a new
            // exported type has to be added in all three places.
            XmlSerializer serializer = new XmlSerializer(typeof(List<object>), new Type[] { typeof(FORM_Forms), typeof(FFLD_FormFields), typeof(FITM_FieldItems), typeof(FIELD_Fields) });
            using (StringWriter writer = new StringWriter())
            {
                // StringWriter reports UTF-16, so the XML declaration says utf-16, and the
                // importers turn the string back into bytes with Encoding.Unicode to match.
                serializer.Serialize(writer, exportSet);
                return writer.ToString();
            }
            
        }

        /// <summary>
        /// This method represents the import of an SPCForm, it will insert a new form into the database that holds all
        /// the properties that were written into the hierarchical xml export, together with its form fields.
        /// </summary>
        public ISPCForms ImportSPCForm(List<object> importObjects, ISPCFormTracker spcFormTracker = null)
        {
            // Only the first form in the list is used; a list without one imports nothing and
            // returns null.
            FORM_Forms importedForm = importObjects.OfType<FORM_Forms>().FirstOrDefault();

            if (importedForm != null)
            {
                // The key is not copied, so the saved form gets its number from the store rather
                // than the one in the file.
                var insertedSPCForm = new FORM_Forms { FORM_Name = importedForm.FORM_Name, FORM_Description = importedForm.FORM_Description, FORM_Barcode = importedForm.FORM_Barcode, FORM_LimitSamples = importedForm.FORM_LimitSamples, FORM_NrSamples = importedForm.FORM_NrSamples, FORM_AutoPrint = importedForm.FORM_AutoPrint };

                lock (syncObject)
                {
                    _dataContext.AddObject("FORM_Forms", insertedSPCForm);
                    // Saving before the fields are processed fills FORM_FormNr, which every
                    // inserted form line below needs.
                    SavePendingChanges();
                }

                // Each container pairs a file field number (OldKey) with the database number to
                // use (NewKey).
                var fields = ProcessFieldsWithFieldsItems(importObjects, spcFormTracker);

                foreach (var importedFieldContainer in fields)
                {
                    // File lines still carry the old numbers, so they are matched by OldKey and
                    // written with NewKey; for example, file field 7 matched to database field 42
                    // gives the new form lines with FFLD_FieldNr 42.
                    var formFieldsforFieldnr = importObjects.OfType<FFLD_FormFields>().Where(f => f.FFLD_FieldNr == importedFieldContainer.OldKey);
                    foreach (var formFieldfieldnr in formFieldsforFieldnr)
                    {
                        var insertedFormField = new FFLD_FormFields { FFLD_FieldNr = importedFieldContainer.NewKey, FFLD_FormNr = insertedSPCForm.FORM_FormNr, FFLD_LineNr = formFieldfieldnr.FFLD_LineNr, FFLD_BarcodeParser = formFieldfieldnr.FFLD_BarcodeParser, FFLD_Filter = formFieldfieldnr.FFLD_Filter };

                        lock (syncObject)
                        {
                            _dataContext.AddObject("FFLD_FormFields", insertedFormField);
                            SavePendingChanges();
                        }
                    }
                }

                return insertedSPCForm;
            }

            return null;
        }

        /// <summary>
        /// Categorises the imported fields in pre-existing and new fields.
        /// </summary>
        private List<TransactedFieldContainer<FIELD_Fields, int>> ProcessFieldsWithFieldsItems(List<object> importObjects, ISPCFormTracker spcFormTracker = null)
        {
            // left outer join the fields that were imported with the database fields
            var processedFields = importObjects.OfType<FIELD_Fields>().GroupJoin(_dataContext.FIELD_Fields, fld => fld.FIELD_Name, dbflds => dbflds.FIELD_Name, (fld,jnddbflds) => new { fld, jnddbflds })
                                               .SelectMany(e => e.jnddbflds.DefaultIfEmpty(), (e, dbfld) => new { e.fld, dbfld }).ToList();

            //Separate the database fields from the fields that need to be inserted

            // produce a list of fields that match fields in the database - these should always be left intact
            var associatedFields = processedFields.Where(fld => fld.dbfld != null).Select(fld => new TransactedFieldContainer<FIELD_Fields, int>(fld.fld, fld.fld.FIELD_FieldNr) { NewKey = fld.dbfld.FIELD_FieldNr }).ToList();

            // produce a list of fields that do not match fields in the database these should be inserted into the database.
            var newFields = processedFields.Where(fld => fld.dbfld == null).Select(fld => new TransactedFieldContainer<FIELD_Fields, int>(fld.fld, fld.fld.FIELD_FieldNr)).ToList();

            // Only fields whose name has no database match are inserted, and matched database
            // fields and their items are left as they are even if control or mask differ.
            if (newFields.Any())
            {
                newFields = InsertFieldsWithFieldItems(newFields.Select(tbi => tbi.Container).ToList(), importObjects, spcFormTracker);
            }
            // Because the join is by name, a file field whose name occurs in several database rows
            // yields one container per row.
            return associatedFields.Concat(newFields).ToList();
        }
        /// <summary>
        /// Inserts each unmatched field with its items and returns containers mapping the file
        /// number to the number now in use.
        /// </summary>
        private List<TransactedFieldContainer<FIELD_Fields, int>> InsertFieldsWithFieldItems(List<FIELD_Fields> fields, List<object> importObjects, ISPCFormTracker spcFormTracker = null)
        {
            var newFields = fields.ToList();
            List<TransactedFieldContainer<FIELD_Fields, int>> insertedFields = new List<TransactedFieldContainer<FIELD_Fields, int>>();
            foreach (var fileField in newFields)
            {
               
                var insertedField = new FIELD_Fields { FIELD_Name = fileField.FIELD_Name, FIELD_Control = fileField.FIELD_Control, FIELD_InputMask = fileField.FIELD_InputMask, FIELD_ValuesTesterSpecific = fileField.FIELD_ValuesTesterSpecific };
                // OldKey is taken before the tracker branch can overwrite fileField.FIELD_FieldNr,
                // so ImportSPCForm still matches form lines by the number in the file.
                var newContainer = new TransactedFieldContainer<FIELD_Fields, int>(fileField, fileField.FIELD_FieldNr);
                insertedFields.Add(newContainer);
                int? replacementNr;

                // Check if there are already Fields that were created during this import, to avoid unwanted duplicates.
                if (spcFormTracker != null && spcFormTracker.FieldTracker.TryGetValue(fileField.FIELD_FieldNr, out replacementNr))
                {
                    // A field already created for this tracker is reused: no row or items are
                    // inserted, and the deserialized field is renumbered to the existing one.
                    fileField.FIELD_FieldNr = replacementNr.Value;
                    newContainer.NewKey = replacementNr.Value;
                }                  
                else
                {
                    lock (syncObject)
                    {
                        _dataContext.AddObject("FIELD_Fields", insertedField);
                        // The new FIELD_FieldNr is read on the next line, so the save must come
                        // first.
                        SavePendingChanges();
                    }

                    newContainer.NewKey = insertedField.FIELD_FieldNr;
                    // Recording file number to new number lets later imports sharing this tracker
                    // take the branch above instead of inserting again.
                    if(spcFormTracker != null)
                        spcFormTracker.FieldTracker.Add(fileField.FIELD_FieldNr, insertedField.FIELD_FieldNr);

                    // Items are still found by the file's field number, which this branch has not
                    // changed.
                    var itemFieldsforFieldnr = importObjects.OfType<FITM_FieldItems>().Where(f => f.FITM_FieldNr == fileField.FIELD_FieldNr);

                    foreach (var fileFieldItem in itemFieldsforFieldnr)
                    {
                        // Each item is moved to the new field number; item number, value and index
                        // are copied.
                        var insertedFieldItem = new FITM_FieldItems { FITM_FieldNr = insertedField.FIELD_FieldNr, FITM_ItemNr = fileFieldItem.FITM_ItemNr, FITM_Value = fileFieldItem.FITM_Value, FITM_IndexNr = fileFieldItem.FITM_IndexNr };
                        lock (syncObject)
                        {
                            _dataContext.AddObject("FITM_FieldItems", insertedFieldItem);
                            SavePendingChanges();
                        }
                    }
                }
            }

            return insertedFields;
        }

        /// <summary>
        /// This is an import of a form, it will deserialize the list of objects from the xml export and
        /// insert the form with its fields and field items into the database.
        /// </summary>
        public ISPCForms ImportSPCForm(string serializedForm)
        {
            // No tracker is passed, so fields are not shared with other imports.
            XmlSerializer serializer = new XmlSerializer(typeof(List<object>), new Type[] { typeof(FORM_Forms), typeof(FFLD_FormFields), typeof(FITM_FieldItems), typeof(FIELD_Fields) });
            using (MemoryStream deserialized = new MemoryStream(Encoding.Unicode.GetBytes(serializedForm)))
            {
                List<object> exportedForm = serializer.Deserialize(deserialized) as List<object>;
                return ImportSPCForm(exportedForm);
            }
        }

        /// <summary>
        /// Imports into the form with the file form's name when one exists, updating it instead of
        /// creating a second form.
        /// </summary>
        public ISPCForms ImportAndMergeSPCForm(string serializedForm, bool mergeConfirmed)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<object>), new Type[] { typeof(FORM_Forms), typeof(FFLD_FormFields), typeof(FITM_FieldItems), typeof(FIELD_Fields) });
            using (MemoryStream deserialized = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(serializedForm)))
            {
                var exportedForm = serializer.Deserialize(deserialized) as List<object>;
                var fileForm = exportedForm.OfType<FORM_Forms>().FirstOrDefault();

                if (fileForm != null)
                {
                    var databaseForm = _dataContext.FORM_Forms.Where(form => form.FORM_Name == fileForm.Name).FirstOrDefault();
                    if (databaseForm == null)
                        return ImportSPCForm(serializedForm);

                    if (databaseForm != null && !mergeConfirmed)
                        throw new WELRORAApplicationException($"A form with the name \"{fileForm.Name}\" exists. Merge this form with the existing?");

                    var mergedForm = databaseForm;

                    // The name is kept, and the other form properties are overwritten from the
                    // file.
                    databaseForm.FORM_Description = fileForm.FORM_Description;
                    databaseForm.FORM_Barcode = fileForm.FORM_Barcode;
                    databaseForm.FORM_LimitSamples = fileForm.FORM_LimitSamples;
                    databaseForm.FORM_NrSamples = fileForm.FORM_NrSamples;
                    databaseForm.FORM_AutoPrint = fileForm.FORM_AutoPrint;
                    SavePendingChanges();
                  

                    foreach (var fileField in exportedForm.OfType<FIELD_Fields>())
                    {
                        // Fields are matched by name; a missing one is added and gets its number
                        // from the save below.
                        var importedField = GetAllFields().FirstOrDefault(fld => fld.FIELD_Name == fileField.FIELD_Name);
                        if (importedField == null)
                        {
                            importedField = new FIELD_Fields { FIELD_Name = fileField.FIELD_Name };
                            _dataContext.AddObject("FIELD_Fields", importedField);
                        }

                        // An existing field with the same name is overwritten, which changes it
                        // for every form that uses it.
                        importedField.FIELD_Control = fileField.FIELD_Control;
                        importedField.FIELD_InputMask = fileField.FIELD_InputMask;
                        importedField.FIELD_ValuesTesterSpecific = fileField.FIELD_ValuesTesterSpecific;
                        SavePendingChanges();

                        // These are the database items of the matched field, keyed by the database
                        // number.
                        var itemsForImportedFields = GetAllFieldItems(null).Where(itm => itm.FITM_FieldNr == importedField.FIELD_FieldNr);

                        // File items are selected by the file's field number and compared by
                        // FITM_ItemNr, so items already present keep their value and index.
                        foreach (var fileFieldItem in exportedForm.OfType<FITM_FieldItems>().Where(f => f.FITM_FieldNr == fileField.FIELD_FieldNr))
                        {
                            if (!itemsForImportedFields.Any(itm => itm.FITM_ItemNr == fileFieldItem.FITM_ItemNr))
                            {
                                // The new item gets its item number from InsertFieldItem, not from
                                // the file; only value and index are copied.
                                var insertedFieldItem = InsertFieldItem(importedField.FIELD_FieldNr);
                                insertedFieldItem.FITM_Value = fileFieldItem.FITM_Value;
                                insertedFieldItem.FITM_IndexNr = fileFieldItem.FITM_IndexNr;
                                SavePendingChanges();
                            }
                                
                        }

                        foreach (var fileFormField in exportedForm.OfType<FFLD_FormFields>().Where(f => f.FFLD_FieldNr == fileField.FIELD_FieldNr))
                        {
                            // A line is added only if the merged form has none for this field yet,
                            // so existing lines keep their line number, parser and filter.
                            if (!GetFormFieldsforForm(mergedForm.FormNr).Any(fFld => fFld.FFLD_FieldNr == importedField.FIELD_FieldNr))
                            {
                                var insertedFormField = new FFLD_FormFields { FFLD_FieldNr = importedField.FIELD_FieldNr, FFLD_FormNr = mergedForm.FormNr, FFLD_LineNr = fileFormField.FFLD_LineNr, FFLD_BarcodeParser = fileFormField.FFLD_BarcodeParser, FFLD_Filter = fileFormField.FFLD_Filter };
                                _dataContext.AddObject("FFLD_FormFields", insertedFormField);
                                SavePendingChanges();
                            }
                        }
                    }

                    // The existing form entity is returned, updated in place.
                    return mergedForm;
                }
            }

            // Null is returned when the file holds no form.
            return null;
        }
    #endregion
    }
    #endregion
}
