/*
 * Reads and writes form, form-field and field-item records through the shared entity context. It
 * also maintains two per-tester exclusion tables, FITS for field items and FOTS for forms, where
 * the presence of a row means that item or form is hidden for that tester setting. Each direct use
 * of _dataContext runs inside lock(syncObject), and some methods call others that take the same
 * lock on the same thread, which works because the Monitor lock is re-entrant. The get-or-insert
 * methods first count matching rows: zero creates and saves a record, one returns it, and more
 * than one either throws or yields null. The ISPC-typed methods are thin wrappers that return the
 * entity results through the model interfaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WELRORA.CommonGeneratedTypesSigma;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged45;
using Resources = WELRORA.SPCModel.Resources.SPCDB;


namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Class to read and store different objects in the database using Entity Framework
    /// </summary>
    public partial class DataRepository : IDataRepository
    {
        #region Field, Fielditem and Tester relation functions

        /// <summary>
        /// Sets FilteredForTester on each field item. With filter false every flag is cleared; with
        /// filter true an item is flagged when its field/item pair has an exclusion row for
        /// testersettingnr. A null or empty list is left untouched.
        /// </summary>
        public void SetTesterFilterForSPCFieldItemsList(List<ISPCFieldItems> spcfielditems, int testersettingnr, bool filter)
        {
            if (spcfielditems != null && spcfielditems.Count > 0)
            {
                foreach (var spcfielditem in spcfielditems)
                {
                    if (!filter)
                    {
                        spcfielditem.FilteredForTester = false;
                    }
                    else
                    {
                        lock (syncObject)
                        {
                            // The exclusion rows for the tester setting are fetched and
                            // materialized again for every item, and the pair is then matched in
                            // memory. Example: rows (4,1) and (4,2) with an item of FieldNr 4 and
                            // ItemNr 2 give true, while FieldNr 4 with ItemNr 3 gives false.
                            var fitsquery = from fits in _dataContext.FITS_FieldItemsNotForTester
                                            where fits.FITS_TesterSettingNr == testersettingnr
                                            select new { f = fits.FITS_FieldNr, i = fits.FITS_ItemNr };
                            var fitslist = fitsquery.ToList();
                            spcfielditem.FilteredForTester = fitslist.Exists(item => item.f == spcfielditem.FieldNr && item.i == spcfielditem.ItemNr);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when at least one FITS row exists for this exact field, item and tester
        /// setting, meaning the item is hidden for that tester. SaveExcludedTestersForFieldItems
        /// calls this while it already holds syncObject, and the nested lock does not block because
        /// it is taken on the same thread.
        /// </summary>
        public bool IsFieldItemsTesterExcluded(int fieldNr, int itemNr, int testerSettingNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                var cquery = from fits in _dataContext.FITS_FieldItemsNotForTester
                             where fits.FITS_FieldNr == fieldNr && fits.FITS_ItemNr == itemNr && fits.FITS_TesterSettingNr == testerSettingNr
                             select fits;
                return (cquery.Count() > 0);
            }
        }

        /// <summary>
        /// enabled true means the item should be available to the tester, so an existing exclusion
        /// row is deleted; enabled false adds the row when it is absent. When the row is already in
        /// the wanted state nothing is written, and a null item or tester returns without any
        /// change.
        /// </summary>
        private void SaveTesterFieldItemSelection(ISPCFieldItems spcfielditem, ISPCTesterSettings spctester, bool enabled)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            if (spcfielditem == null || spctester == null)
            {
                return;
            }
            lock (syncObject)
            {
                var query = from fits in _dataContext.FITS_FieldItemsNotForTester where fits.FITS_FieldNr == spcfielditem.FieldNr && fits.FITS_ItemNr == spcfielditem.ItemNr && fits.FITS_TesterSettingNr == spctester.TesterSettingNr select fits;
                FITS_FieldItemsNotForTester item = query.FirstOrDefault();
                if (enabled)
                {
                    if (item != null)
                    {
                        _dataContext.DeleteObject(item);
                        // SaveChanges writes every pending change in the shared context, not only
                        // this deletion.
                        _dataContext.SaveChanges();
                    }
                }
                else
                {
                    if (item == null)
                    {
                        var newitem = new FITS_FieldItemsNotForTester { FITS_FieldNr = spcfielditem.FieldNr, FITS_ItemNr = spcfielditem.ItemNr, FITS_TesterSettingNr = spctester.TesterSettingNr };
                        _dataContext.AddObject(nameof(FITS_FieldItemsNotForTester), newitem);
                        _dataContext.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Makes the exclusion rows of each field item match testers exactly. Rows for testers not
        /// in the list are collected for deletion, and rows for listed testers that do not exist
        /// yet are collected for addition. Only FITM_FieldItems entries in fielditems are processed
        /// and other objects are skipped. A null testers list, or a null or empty fielditems, does
        /// nothing; an empty testers list removes every exclusion row of the given items.
        /// </summary>
        public void SaveExcludedTestersForFieldItems(List<BaseContainsTesterSettingNr> testers, IList fielditems)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            if (testers != null && fielditems != null && fielditems.Count > 0)
            {
                // Changes are gathered in these two lists and applied to the context only after
                // every item has been scanned.
                List<FITS_FieldItemsNotForTester> itemstoremove = new List<FITS_FieldItemsNotForTester>();
                List<FITS_FieldItemsNotForTester> itemstoadd = new List<FITS_FieldItemsNotForTester>();

                lock (syncObject)
                {
                    foreach (object o in fielditems)
                    {
                        FITM_FieldItems item = o as FITM_FieldItems;
                        if (item != null)
                        {
                            //
                            // Pak alle FITS records bij het field/item die bij een tester horen die niet in de testerslijst staat
                            // Die records verwijderen we later
                            //
                            var fitsquery = from fits in _dataContext.FITS_FieldItemsNotForTester where fits.FITS_FieldNr == item.FITM_FieldNr && fits.FITS_ItemNr == item.FITM_ItemNr select fits;
                            foreach (FITS_FieldItemsNotForTester fits in fitsquery)
                            {
                                // Example: testers holds settings 3 and 5, and the item has rows
                                // for settings 2 and 3. The row for 2 is marked for removal, the
                                // row for 3 is kept, and a new row for 5 is queued below.
                                if (!testers.Exists(t => t.TesterSettingNr == fits.TesterSettingNr))
                                {
                                    //
                                    // FITS record dat verwijderd moet worden in lijst zetten
                                    //
                                    itemstoremove.Add(fits);
                                }
                            }
                            //
                            // Tester toevoeging bepalen
                            //
                            foreach (BaseContainsTesterSettingNr tester in testers)
                            {
                                //
                                // Tester toevoegen bij deze FITM in lijst zetten als deze nog niet bestaat
                                //
                                if (!IsFieldItemsTesterExcluded(item.FITM_FieldNr, item.FITM_ItemNr, tester.TesterSettingNr))
                                {
                                    var newitem = new FITS_FieldItemsNotForTester { FITS_FieldNr = item.FITM_FieldNr, FITS_ItemNr = item.FITM_ItemNr, FITS_TesterSettingNr = tester.TesterSettingNr };
                                    itemstoadd.Add(newitem);
                                }
                            }
                        }
                    }
                    //
                    // FITS records verwijderen die in de lijst staan
                    //
                    foreach (FITS_FieldItemsNotForTester item in itemstoremove)
                    {
                        _dataContext.DeleteObject(item);
                    }
                    //
                    // FITS records toevoegen die in de lijst staan
                    //
                    foreach (FITS_FieldItemsNotForTester item in itemstoadd)
                    {
                        _dataContext.AddObject(nameof(FITS_FieldItemsNotForTester), item);
                    }
                }
            }
        }
        #endregion
        #region Form related functions

        /// <summary>
        /// Looks up a form by exact name and creates it when absent. Example: with no form named
        /// "Line A", a new FORM_Forms with that name and an empty description is added, saved and
        /// returned. One match returns that form, and two or more matches throw.
        /// </summary>
        public FORM_Forms GetOrInsertForm(string formname)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            //
            // Verder werken met een FORM via zijn naam, is nogal foutgevoelig (probleem bij FindTags uit Sigma settings)
            //
            lock (syncObject)
            {
                FORM_Forms spcform = null;
                var query = from form in _dataContext.FORM_Forms where form.FORM_Name == formname select form;
                int count = query.Count();

                switch (count)
                {
                    case 0:
                        spcform = new FORM_Forms();
                        spcform.FORM_Name = formname;
                        spcform.FORM_Description = "";
                        _dataContext.AddObject(nameof(FORM_Forms), spcform);
                        SavePendingChanges();
                        break;
                    case 1:
                        spcform = query.FirstOrDefault();
                        break;
                    default:
                        // The message carries the count and the name, for example "2 forms use the
                        // form name 'Line A'…", and the code FormNameNotPermitted identifies this
                        // case for callers.
                        throw new CollectedDatabaseFunctionsException(string.Format("{0} forms use the form name '{1}'. This is not permitted when forms need to be selected and created automatically", count, formname), ApplicationErrorsDb.FormNameNotPermitted);
                }
                return spcform;
            }
        }

        /// <summary>
        /// Interface-typed wrapper with the same behaviour, including the exception for duplicate
        /// names.
        /// </summary>
        public ISPCForms GetOrInsertSPCForm(string formname)
        {
            return GetOrInsertForm(formname);
        }

        /// <summary>
        /// Creates and saves a new form named after the source plus "-copy" (for example "Line A"
        /// becomes "Line A-copy"), copying its description, barcode, auto print, sample limit,
        /// method number and sample count; no form fields are copied here. Copying the same form
        /// twice gives two forms with the same name, and GetOrInsertForm would then throw for that
        /// name. A null form throws before anything is added.
        /// </summary>
        public FORM_Forms CopyForm(FORM_Forms form)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            // The object is built outside the lock; only adding it and saving take syncObject.
            FORM_Forms newform = new FORM_Forms
            {
                FORM_Name = form.FORM_Name + "-copy",
                FORM_Description = form.FORM_Description,
                FORM_Barcode = form.FORM_Barcode,
                FORM_AutoPrint = form.FORM_AutoPrint,
                FORM_LimitSamples = form.FORM_LimitSamples,
                FORM_MethodNr = form.FORM_MethodNr,
                FORM_NrSamples = form.FORM_NrSamples
            };
            lock (syncObject)
            {
                _dataContext.AddObject(nameof(FORM_Forms), newform);
                SavePendingChanges();
            }
            return newform;
        }

        /// <summary>
        /// Returns a new, unsaved placeholder on each call, with FormNr 0 and the localized "none"
        /// name; it is never added to the context.
        /// </summary>
        public FORM_Forms GetNoneForm()
        {
            return new FORM_Forms { FORM_FormNr = 0, FORM_Name = Resources.DatabaseNone, FORM_Description = "" };
        }

        /// <summary>
        /// Returns the form with this number, or null when there is none.
        /// </summary>
        public FORM_Forms TryGetFormNr(int formnr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                var query = from form in _dataContext.FORM_Forms where form.FORM_FormNr == formnr select form;
                return query.FirstOrDefault();
            }
        }

        public ISPCForms TryGetSPCFormNr(int formnr)
        {
            return TryGetFormNr(formnr);
        }

        /// <summary>
        /// With a null filterquery every form's FilteredForTester is cleared; otherwise a form is
        /// flagged when its number is in filterquery. The Contains check is evaluated separately
        /// for each form and runs outside syncObject. A null or empty list is left untouched.
        /// </summary>
        private void SetTesterFilterForSPCFormList(List<ISPCForms> spcformlist, IQueryable<int> filterquery)
        {
            if (spcformlist != null && spcformlist.Count > 0)
            {
                foreach (ISPCForms spcform in spcformlist)
                {
                    if (filterquery == null)
                    {
                        spcform.FilteredForTester = false;
                    }
                    else
                    {
                        spcform.FilteredForTester = filterquery.Contains(spcform.FormNr);
                    }
                }
            }
        }

        /// <summary>
        /// Puts FlyWeightNoneForm at index 0 so the "none" choice comes first. A null or empty list
        /// is left as it is, so an empty list never ends up holding only the placeholder.
        /// </summary>
        private void AddFlyWeightNone(IList<ISPCForms> spcforms)
        {
            if (spcforms == null || spcforms.Count < 1) return; // nothing to do          
            spcforms.Insert(0, FlyWeightNoneForm);
        }

        /// <summary>
        /// Returns forms sorted by name. When a tester serial number is given, forms that have a
        /// FOTS exclusion row for that tester's setting are left out.
        /// </summary>
        public List<FORM_Forms> GetAllForms(string testerSerialNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                if (testerSerialNr == null)
                {
                    //
                    // Zonder testerSerialNr platte alle formulieren ophalen, formulierfilter per tester werkt niet
                    //
                    return _dataContext.FORM_Forms.OrderBy(form => form.FORM_Name).ToList();
                }
                //
                // met testerSerialNr > tester setting bepalen > FOTS_FormsNotForTester waar tester settingnr in voorkomt ophalen
                // tbv filtering van formulieren per tester
                //
                var TSET_Query = from tset in _dataContext.TSET_TesterSetting where tset.TSET_TesterSerialNr == testerSerialNr select tset.TSET_TesterSettingNr;
                // FirstOrDefault yields 0 when no tester setting has this serial number, so in
                // that case only exclusions stored under setting number 0 are applied.
                int tsetNr = TSET_Query.FirstOrDefault();
                var FOTS_Query = from fots in _dataContext.FOTS_FormsNotForTester where fots.FOTS_TesterSettingNr == tsetNr select fots.FOTS_FormNr;
                // FOTS_Query is not run on its own; its Contains becomes part of the form query,
                // so exclusion and sorting happen in a single database query.
                return (from form in _dataContext.FORM_Forms where !FOTS_Query.Contains(form.FORM_FormNr) orderby form.FORM_Name select form).ToList();
            }
        }
        /// <summary>
        /// Returns true when a FOTS row links the form to the tester setting, meaning the form is
        /// hidden for that tester.
        /// </summary>
        public bool IsFormTesterExcluded(int formNr, int testerSettingNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            bool returnval = false;
            lock (syncObject)
            {
                var cquery = from fots in _dataContext.FOTS_FormsNotForTester where fots.FOTS_FormNr == formNr && fots.FOTS_TesterSettingNr == testerSettingNr select fots;
                returnval = (cquery.Count() > 0);
            }
            return returnval;
        }

        /// <summary>
        /// Works like SaveTesterFieldItemSelection but for forms. enabled deletes the FOTS
        /// exclusion row and disabled creates it when it is missing, each saved at once. A null
        /// form or tester, or a row already in the wanted state, leaves the database unchanged.
        /// </summary>
        private void SaveTesterFormSelection(ISPCForms spcform, ISPCTesterSettings spctester, bool enabled)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            if (spcform == null || spctester == null)
            {
                return;
            }
            lock (syncObject)
            {
                var query = from fots in _dataContext.FOTS_FormsNotForTester where fots.FOTS_FormNr == spcform.FormNr && fots.FOTS_TesterSettingNr == spctester.TesterSettingNr select fots;
                FOTS_FormsNotForTester item = query.FirstOrDefault();
                if (enabled)
                {
                    if (item != null)
                    {
                        _dataContext.DeleteObject(item);
                        _dataContext.SaveChanges();
                    }
                }
                else
                {
                    if (item == null)
                    {
                        var newitem = new FOTS_FormsNotForTester { FOTS_FormNr = spcform.FormNr, FOTS_TesterSettingNr = spctester.TesterSettingNr };
                        _dataContext.AddObject(nameof(FOTS_FormsNotForTester), newitem);
                        _dataContext.SaveChanges();
                    }
                }
            }
        }

        #endregion

        #region FormField realted functions
        /// <summary>
        /// Returns true when the form already holds this field; InsertFormField uses it to avoid a
        /// second row for the same form/field pair.
        /// </summary>
        public bool CheckIfFormFieldExists(int formnr, int fieldnr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                var formfieldquery = from ffld in _dataContext.FFLD_FormFields where ffld.FFLD_FormNr == formnr && ffld.FFLD_FieldNr == fieldnr select ffld;
                var formfield = formfieldquery.FirstOrDefault();
                if (formfield != null)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Returns the highest FFLD_LineNr of the form, or 0 when the form has no fields. Example:
        /// line numbers 1, 2 and 5 give 5, so the next field gets 6, and gaps are never reused.
        /// </summary>
        private int GetLatestLinenrForFormFieldNr(int formnr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                var formfieldquery = from ffld in _dataContext.FFLD_FormFields where ffld.FFLD_FormNr == formnr select ffld.FFLD_LineNr;
                if (formfieldquery == null || formfieldquery.Count() == 0)
                {
                    return 0;
                }
                else
                {
                    return formfieldquery.Max();
                }
            }
        } 
        /// <summary>
        /// Appends the field at the end of the form with line number max+1, saves it and returns
        /// the new row; returns null when the pair already exists. The existence check and the line
        /// number lookup each take syncObject on their own, before the separate lock around the add
        /// and save.
        /// </summary>
        public FFLD_FormFields InsertFormField(int formnr, int fieldnr, bool filter)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            if (!CheckIfFormFieldExists(formnr, fieldnr))
            {
                FFLD_FormFields formfield = new FFLD_FormFields
                {
                    FFLD_FormNr = formnr,
                    FFLD_FieldNr = fieldnr,
                    FFLD_LineNr = GetLatestLinenrForFormFieldNr(formnr) + 1,
                    FFLD_Filter = filter
                };
                lock (syncObject)
                {
                    _dataContext.AddObject(nameof(FFLD_FormFields), formfield);
                    SavePendingChanges();
                }
                return formfield;

            }
            return null;
        }

        /// <summary>
        /// Returns the single form field for the pair, inserting it with filter false when none
        /// exists. With two or more matching rows no switch case applies and null is returned. The
        /// insert runs while syncObject is held, and InsertFormField takes the same lock again on
        /// this thread.
        /// </summary>
        private FFLD_FormFields GetOrInsertFormField(int formnr, int fieldnr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                FFLD_FormFields resultformfield = null;
                var query = from formfield in _dataContext.FFLD_FormFields where formfield.FFLD_FormNr == formnr && formfield.FFLD_FieldNr == fieldnr select formfield;
                switch (query.Count())
                {
                    case 0:
                        resultformfield = InsertFormField(formnr, fieldnr, false);
                        break;
                    case 1:
                        resultformfield = query.FirstOrDefault();
                        break;
                }
                return resultformfield;
            }
        }

        /// <summary>
        /// Interface-typed wrapper that returns null in the same cases.
        /// </summary>
        public ISPCFormFields GetOrInsertSPCFormField(int formnr, int fieldnr)
        {
            return GetOrInsertFormField(formnr, fieldnr);
        }
        /// <summary>
        /// Returns the form's fields ordered by line number, which is the order they were appended
        /// in; an unknown form number gives an empty list.
        /// </summary>
        private List<FFLD_FormFields> GetFormFieldsforForm(int formnr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                return _dataContext.FFLD_FormFields.Where(formfield => formfield.FFLD_FormNr == formnr).OrderBy(formfield => formfield.FFLD_LineNr).ToList();
            }
        }
        #endregion
    }
}
