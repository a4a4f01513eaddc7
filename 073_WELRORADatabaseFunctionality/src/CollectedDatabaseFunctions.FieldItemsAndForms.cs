/*
 * Looks up, creates and copies field items and forms, and records which field items and forms are
 * hidden from a given tester setting. A hidden entry is stored as a row in
 * FITS_FieldItemsNotForTester or FOTS_FormsNotForTester. The listing methods leave those rows'
 * targets out, the Is…Excluded methods test for them, and the Save…Selection methods add or delete
 * them. Most queries on the shared _dataContext run inside lock(syncObject), so calls on objects
 * that share that lock do not interleave their reads and writes. When verbose tracing is on, each
 * traced method logs the name of its caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using WELRORA.Shapes;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using System.Collections;

namespace WELRORA.DatabaseFunctionality
{
    public partial class CollectedDatabaseFunctions: WELRORA.DatabaseFunctionality.TesterRepository.ITesterRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        #region fieldItems

        /// <summary>
        /// Counts the rows matching both the field number and the value. Zero matches inserts a new
        /// item through InsertFieldItem, gives it the value and saves. One match returns that row.
        /// More than one throws MultipleInstancesInDatabase. For example, field 3 with value "A"
        /// present twice throws rather than picking one.
        /// </summary>
        public FITM_FieldItems GetOrInsertFieldItem(int fieldnr, string fieldvalue)
        {
            // When tsDatabaseActivity is null the null-conditional yields null, and ?? false turns
            // tracing off instead of throwing.
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());

            lock (syncObject)
            {
                FITM_FieldItems fielditem = null;

                // get FITM_ItemNr from database
                var fitmquery = _dataContext.FITM_FieldItems.Where(fitm => fitm.FITM_FieldNr == fieldnr && fitm.FITM_Value == fieldvalue);
                if (fitmquery != null)
                {
                    var FITM_Count = fitmquery.Count();
                    if (FITM_Count == 0)
                        // Value not found create new FieldItem
                    {
                        // The value is assigned before SavePendingChanges is called, so the saved
                        // changes include it.
                        fielditem = this.InsertFieldItem(fieldnr);
                        fielditem.FITM_Value = fieldvalue;
                        // The count and the insert happen under the same lock, so two calls
                        // sharing syncObject cannot both find zero and insert the same value
                        // twice.
                        SavePendingChanges();
                    }
                    else if (FITM_Count == 1)
                        fielditem = fitmquery.FirstOrDefault();
                    else
                        throw new CollectedDatabaseFunctionsException(string.Format("Value for field nr {0} with value {1} is found more then once in the database", fieldnr, fieldvalue), ApplicationErrorsDb.MultipleInstancesInDatabase);
                }
                return fielditem;
            }
        }

        /// <summary>
        /// A null serial number returns every field item. Otherwise it takes the first tester
        /// setting number for that serial and drops each item that has an exclusion row for it. An
        /// unknown serial gives 0 from FirstOrDefault, so only exclusions stored under setting 0
        /// are removed.
        /// </summary>
        private List<FITM_FieldItems> GetAllFieldItems(string testerSerialNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());

            lock (syncObject)
            {
                if (testerSerialNr == null)
                {
                    // Get All
                    return _dataContext.FITM_FieldItems.ToList();
                }

                else
                {
                    // Get All specific to Tester
                    var tsetNrQuery = _dataContext.TSET_TesterSetting.Where(tset => tset.TSET_TesterSerialNr == testerSerialNr).Select(tset => tset.TSET_TesterSettingNr);
                    var tsetNr = tsetNrQuery.FirstOrDefault();

                    // The join matches on the pair (field number, item number). Both anonymous
                    // types use the names X1 and X2 so the two keys compare as equal.
                    var FITM_ExcludedQuery = from fitm in _dataContext.FITM_FieldItems
                                             join fits in _dataContext.FITS_FieldItemsNotForTester
                                             on new { X1 = fitm.FITM_FieldNr, X2 = fitm.FITM_ItemNr } equals new { X1 = fits.FITS_FieldNr, X2 = fits.FITS_ItemNr }
                                             where fits.FITS_TesterSettingNr == tsetNr
                                             select fitm;

                    // Nothing runs until ToList, where the whole composition executes as a single
                    // "not in excluded set" query.
                    return (from fitm in _dataContext.FITM_FieldItems
                            where !FITM_ExcludedQuery.Contains(fitm)
                            select fitm).ToList();
                }
            }
        }

        /// <summary>
        /// With filter false every item's FilteredForTester is cleared. With filter true it is set
        /// when an exclusion row exists for the item's field and item number under testersettingnr.
        /// A null or empty list is left alone. Each item must implement
        /// ISPCContainsFilteredForTester, or the cast throws InvalidCastException.
        /// </summary>
        public void SetTesterFilterForSPCFieldItemsList(List<ISPCFieldItems> spcfielditems, int testersettingnr, bool filter)
		{
			if ((spcfielditems != null) && (spcfielditems.Count > 0))
			{
				foreach (WELRORA.SharedClasses.ISPCFieldItems spcfielditem in spcfielditems)
				{
					if (!filter) 
					{
						((WELRORA.SharedClasses.ISPCContainsFilteredForTester)spcfielditem).FilteredForTester = false;
					} // force all valid;

					else 
					{
						lock (syncObject)
						{
							var tsetNrQuery = _dataContext.FITS_FieldItemsNotForTester.Where(fits => fits.FITS_TesterSettingNr == testersettingnr);
							// The exclusion pairs for the setting are loaded for each item inside
							// the loop. The matching against the current item is then done in
							// memory by Exists.
							var listFITS = (from fits in tsetNrQuery select new { f = fits.FITS_FieldNr, i = fits.FITS_ItemNr }).ToList();

							((WELRORA.SharedClasses.ISPCContainsFilteredForTester)spcfielditem).FilteredForTester = listFITS.Exists(item => (item.f == spcfielditem.FieldNr) && (item.i == spcfielditem.ItemNr));
						}
					}
				}
			}
		}

        /// <summary>
        /// Returns true when at least one exclusion row exists for this field, item and tester
        /// setting.
        /// </summary>
        public bool IsFieldItemsTesterExcluded(int fieldNr, int itemNr, int testerSettingNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                return _dataContext.FITS_FieldItemsNotForTester.Where(fits => fits.FITS_FieldNr == fieldNr && fits.FITS_ItemNr == itemNr &&
                    fits.FITS_TesterSettingNr == testerSettingNr).Count() > 0;
            }
        }

        /// <summary>
        /// enabled true deletes the exclusion row, and enabled false adds one. If the row is
        /// already in the wanted state nothing changes, so repeating a call is harmless. A null
        /// item or tester returns silently. The change is saved at once through SaveChanges.
        /// </summary>
        private void SaveTesterFieldItemSelection(ISPCFieldItems spcfielditem, ISPCTesterSettings spctester, bool enabled)
        {

            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            if ((spcfielditem == null) || (spctester == null))
            {
                return;
            }
            lock (syncObject)
            {
                var fitm = _dataContext.FITS_FieldItemsNotForTester.Where(fits => fits.FITS_FieldNr == spcfielditem.FieldNr &&
                    fits.FITS_ItemNr == spcfielditem.ItemNr && fits.FITS_TesterSettingNr == spctester.TesterSettingNr).FirstOrDefault();

                if (enabled)
                {
                    // delete entry
                    if (fitm != null)
                    {

                        _dataContext.DeleteObject(fitm);
                        _dataContext.SaveChanges();

                    }
                }
                else
                {
                    // add entry
                    if (fitm == null)
                    {
                        var fits = new FITS_FieldItemsNotForTester();
                        fits.FITS_FieldNr = spcfielditem.FieldNr;
                        fits.FITS_ItemNr = spcfielditem.ItemNr;
                        fits.FITS_TesterSettingNr = spctester.TesterSettingNr;

                        // The entity set name passed as a string must match the context's set for
                        // FITS rows.
                        _dataContext.AddObject("FITS_FieldItemsNotForTester", fits);
                        _dataContext.SaveChanges();
                    }
                }
            }
        }

        #endregion

        #region Forms

        /// <summary>
        /// Uses the same zero, one or many rule as GetOrInsertFieldItem, keyed on the form name
        /// only. A new form gets an empty description. More than one form with the name throws
        /// FormNameNotPermitted, and the message reports the count.
        /// </summary>
        public FORM_Forms GetOrInsertForm(string formname)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                FORM_Forms form = null;
                var formquery = _dataContext.FORM_Forms.Where(form1 => form1.FORM_Name == formname);
                var FORM_Count = formquery.Count();
                if (FORM_Count == 0)
                {
                    form = new FORM_Forms();
                    form.FORM_Name = formname;
                    form.FORM_Description = "";
                    _dataContext.AddObject("FORM_Forms", form);
                    SavePendingChanges();
                }
                else if (FORM_Count == 1)
                {
                    form = formquery.FirstOrDefault();
                }
                else
                    throw new CollectedDatabaseFunctionsException(string.Format("{0} forms use the form name '{1}'. This is not permitted when forms need to be selected and created automatically",
                        FORM_Count, formname), ApplicationErrorsDb.FormNameNotPermitted);

                return form;
            }
        }

        /// <summary>
        /// Only the listed properties are carried over, and "-copy" is appended to the name, so
        /// "Line A" becomes "Line A-copy". FORM_FormNr is not set. The name is not checked for
        /// uniqueness, so copying the same form twice gives two forms with one name, and
        /// GetOrInsertForm on that name then throws. A null form throws before the lock is taken.
        /// </summary>
        public FORM_Forms CopyForm(FORM_Forms form)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());

            var newform = new FORM_Forms()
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
                _dataContext.AddObject("FORM_Forms", newform);
                this.SavePendingChanges();
            }
            return newform;
        }

        /// <summary>
        /// Builds a new, unsaved placeholder with number 0 and the localized "none" name on each
        /// call. It is never added to the context.
        /// </summary>
        public FORM_Forms GetNoneForm()
        {
            return new FORM_Forms
            {
                FORM_FormNr = 0,
                FORM_Name = Resources.DatabaseNone,
                FORM_Description = ""
            };
        }
        /// <summary>
        /// Returns null when no form has this number.
        /// </summary>
        public FORM_Forms TryGetFormNr(int formnr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());

            lock (syncObject)
            {
                var formquery =
                    _dataContext.FORM_Forms.Where(form => form.FORM_FormNr == formnr);
                return formquery.FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the FORM_Forms result as ISPCForms, passing null through when the form is not
        /// found.
        /// </summary>
        public ISPCForms TryGetSPCFormNr(int formnr)
        {
            return TryGetFormNr(formnr);
        }

        /// <summary>
        /// A null filterquery clears every form's flag. Otherwise a form is flagged when its number
        /// appears in the query. Each Contains call runs the query again for that form, outside the
        /// lock.
        /// </summary>
        private void SetTesterFilterForSPCFormList(List<ISPCForms> spcformlist, IQueryable<int> filterquery)
        {
            if ((spcformlist != null) && (spcformlist.Count > 0))
            {
                foreach (var spcform in spcformlist)
                {
                    if (filterquery == null)
                    {
                        ((ISPCContainsFilteredForTester)spcform).FilteredForTester = false; // force all valid;
                    }

                    else
                    {
                        ((ISPCContainsFilteredForTester)spcform).FilteredForTester = filterquery.Contains(spcform.FormNr);
                    }
                }
            }
        }
        /// <summary>
        /// FlyWeightNoneForm is put first only in a non-empty list, and a null or empty list is
        /// left unchanged.
        /// </summary>
        private void AddFlyWeightNone(IList<ISPCForms> spcforms)
        {
            if ((spcforms == null) || (spcforms.Count() < 1))
                return;

            spcforms.Insert(0, FlyWeightNoneForm);
        }

        
        /// <summary>
        /// Returns forms sorted by name. With a serial number, forms that have an exclusion row for
        /// the first matching tester setting are left out, and an unknown serial again falls back
        /// to setting 0.
        /// </summary>
        public List<FORM_Forms> GetAllForms(string testerSerialNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                if (testerSerialNr == null)
                {
                    // Get All
                    return _dataContext.FORM_Forms.OrderBy(form => form.FORM_Name).ToList();
                }

                else
                {
                    // Get All specific to Tester
                    var tsetNrQuery = _dataContext.TSET_TesterSetting.Where(tset => tset.TSET_TesterSerialNr == testerSerialNr).Select(tset => tset.TSET_TesterSettingNr);
                    var tsetNr = tsetNrQuery.FirstOrDefault();
                    var FOTS_Query = _dataContext.FOTS_FormsNotForTester.Where(fots => fots.FOTS_TesterSettingNr == tsetNr).Select(fots => fots.FOTS_FormNr);
                    // The exclusion subquery is folded into one database query and runs when
                    // ToList is called.
                    var forms = from form in _dataContext.FORM_Forms orderby form.FORM_Name where !FOTS_Query.Contains(form.FORM_FormNr) select form;
                    return forms.ToList();
                }
            }
        }

        /// <summary>
        /// Returns true when an exclusion row exists for this form and tester setting.
        /// </summary>
        public bool IsFormTesterExcluded(int formNr, int testerSettingNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            bool ret = false;
            lock (syncObject)
            {
                ret = _dataContext.FOTS_FormsNotForTester.Where(fots => fots.FOTS_FormNr == formNr && fots.FOTS_TesterSettingNr == testerSettingNr).Count() > 0;
            }
            return ret;
        }

        /// <summary>
        /// This is the form counterpart of SaveTesterFieldItemSelection. enabled true deletes the
        /// FOTS row and false adds one, and the change is saved at once. If the row is already in
        /// the wanted state nothing changes, and a null form or tester returns without action.
        /// </summary>
        private void SaveTesterFormSelection(ISPCForms spcform, ISPCTesterSettings spctester, bool enabled)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            if ((spcform == null) || (spctester == null))
            {
                return;
            }

            lock (syncObject)
            {
                var fots = _dataContext.FOTS_FormsNotForTester.Where(fitm => fitm.FOTS_FormNr == spcform.FormNr && fitm.FOTS_TesterSettingNr == spctester.TesterSettingNr).FirstOrDefault();
                if (enabled)
                {
                    // delete entry
                    if (fots != null)
                    {
                        _dataContext.DeleteObject(fots);
                        _dataContext.SaveChanges();
                    }


                }
                else
                {
                    // add entry
                    if (fots == null)
                    {
                        var new_fots = new FOTS_FormsNotForTester();
                        new_fots.FOTS_FormNr = spcform.FormNr;
                        new_fots.FOTS_TesterSettingNr = spctester.TesterSettingNr;

                        _dataContext.AddObject("FOTS_FormsNotForTester", new_fots);
                        _dataContext.SaveChanges();
                    }
                }
            }
        }

        #endregion

        #region	FormFieldInformation

        /// <summary>
        /// Returns true when the form has at least one FFLD_FormFields row for the field number.
        /// </summary>
        public bool CheckIfFormFieldExists(int formnr, int fieldnr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                var ffldentry = _dataContext.FFLD_FormFields.Where(ffld => ffld.FFLD_FormNr == formnr && ffld.FFLD_FieldNr == fieldnr).
                     FirstOrDefault();
                
                if (ffldentry != null) 
                {
                    return true; // FormField exists
                }
                else 
                {
                    return false	; // FormField doesn't exist
                }
            }
        }
#endregion
    }
}
