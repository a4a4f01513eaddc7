/*
 * Provides the data-access methods of the repository for result codes, result code groups,
 * settings stored on saved queries, and samples, all working on the shared Entity Framework
 * context `database`. Most methods log the caller's name when verbose tracing is on, then take
 * `syncObject` so that reads and writes on the context do not interleave across threads. Write
 * methods add, change or delete entities and commit them through `SavePendingChanges`; the two GRR
 * sample creators call `database.SaveChanges` directly instead. Within a group, a result code is
 * identified by its code number, and `InsertResultcode` hands out the next free one, which
 * `CopyResultcodesFromTo` relies on. Settings are kept as XML byte arrays on a query row and are
 * read back into objects with auto-ranging switched off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.IO;
using System.Windows.Media.Effects;
using System.Data;
using System.ComponentModel;
using System.Data.SqlClient;
using WELRORA.Sigma.DataGridExtention;
using WELRORA.Statistics;
using WELRORA.Statistics.GRR;
using WELRORA.SensorInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.BridgeInterfaces;
using WELRORA.CommandInterfaces;
using WELRORA.ResultCodesInterfaces;
using WELRORA.Messages;
using WELRORA.Wpf.ControlLibrary.Events;
using WELRORA.UtilsManaged;
using WELRORA.ExpressionBuilder;
using WELRORA.ExpressionBuilder.Models;
using WELRORA.Wpf.ControlLibrary.ViewModelBase;
using WELRORA.ResultCodes;
using WELRORA.UtilsManaged45;
using WELRORA.BaseClasses;
using WELRORA.Tester.Messages;
using System.Data.Entity.Core.Objects;
using WELRORA.Sigma.General;
using SpcClientEvent = WELRORA.SPCDatabase.Event;
using SpcClientMethodTests = WELRORA.SPCDatabase.MethodTests;
using System.Xml;
using System.Xml.Serialization;

namespace WELRORA.CondorSigma
{
    internal partial class LINQtoEntities : ITesterRepository, IDisposable, INotifyPropertyChanged
    {
        #region Database Fields

        // ResultCodes

        public DataGridFilterSettings LoadQueryDataGridFilterSettings(QUER_Queries query)
        {
            // When verbose tracing is on, the calling method's name is sent to the log; this only
            // records activity and does not affect the result.
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            // `QUER_Query` holds the filter settings as XML bytes; a null column or an empty
            // string gives null, not default settings.
            if (query.QUER_Query != null)
            {
                string xml = WELRORA.UtilsManaged.Utils.ByteArrayToString(query.QUER_Query);

                if (xml != null && xml != "")
                {
                    // The nested using blocks dispose the XML reader and the string reader even
                    // though the method returns from inside them.
                    using (var targetStream = new System.IO.StringReader(xml))
                    {
                        using (var reader = System.Xml.XmlReader.Create(targetStream))
                        {
                            DataGridFilterSettings settings = new DataGridFilterSettings();
                            // `DataGridFilterSettings.ReadXml` fills the fresh object from the
                            // reader; any parse error is not caught here and reaches the caller.
                            settings.ReadXml(reader);
                            var bla = settings.filterkeys;
                            return settings;
                        }
                    }
                }
                
            }
            return null;
        }

        /// <summary>
        /// Serializes the unit settings into the query's `QUER_UnitSettings` column and commits it;
        /// `LoadUnitSettings` reads that column back.
        /// </summary>
        public QUER_Queries SaveUnitSettings(QUER_Queries query, UnitSettings unitsettings)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // The auto-ranging flags are cleared on the caller's own object before
                // serializing, so the stored XML has them off and the caller's instance changes
                // too.
                unitsettings.EnableAutoRangingAngle = false;
                unitsettings.EnableAutoRangingEnergy = false;
                unitsettings.EnableAutoRangingForce = false;
                unitsettings.EnableAutoRangingLength = false;
                unitsettings.EnableAutoRangingMass = false;
                unitsettings.EnableAutoRangingTemperature = false;
                unitsettings.EnableAutoRangingTime = false;

                // Format (serialize) the object to an xml format that we want to store
                query.QUER_UnitSettings = WELRORA.UtilsManaged.Utils.StringToByteArray(XmlUtils.XmlWriteWithTypeInfo("UnitSettings", unitsettings));

                // Commits the changed query row; the same query object that was passed in is
                // returned.
                SavePendingChanges();
                return query;
            }
        }

        public UnitSettings LoadUnitSettings(QUER_Queries query)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            // A null column or an empty XML string gives null, so callers must supply their own
            // default settings.
            if (query.QUER_UnitSettings != null)
            {
                string xml = WELRORA.UtilsManaged.Utils.ByteArrayToString(query.QUER_UnitSettings);
                if (xml != null && xml != "")
                {
                    using (var targetStream = new System.IO.StringReader(xml))
                    {
                        using (var reader = System.Xml.XmlReader.Create(targetStream))
                        {
                            UnitSettings settings = new UnitSettings();
                            settings.ReadXml(reader);
                            // Auto-ranging is forced off after reading, so even XML that has it
                            // enabled yields settings with every auto-ranging flag off.
                            settings.EnableAutoRangingAngle = false;
                            settings.EnableAutoRangingEnergy = false;
                            settings.EnableAutoRangingForce = false;
                            settings.EnableAutoRangingLength  = false;
                            settings.EnableAutoRangingMass  = false;
                            settings.EnableAutoRangingTemperature  = false;
                            settings.EnableAutoRangingTime  = false;

                            return settings;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Resultcodes: get first item of the resultcodes
        /// </summary>
        public RCOD_Resultcodes GetFirstResultcodeFromGroup(int groupnr)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // Ordered by code number, so the lowest code in the group is returned; for
                // example, codes 3, 1, 2 give code 1. An empty group gives null.
                return database.RCOD_Resultcodes.Where(rcode => rcode.RCOD_ResultcodeGroupNr == groupnr).OrderBy(rcode => rcode.RCOD_ResultcodeNr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Resultcodes: get resultcode by groupnr and code nr
        /// </summary>
        public RCOD_Resultcodes GetResultcodeByGroupNrandCodeNr(int groupnr, byte codenr)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // Matches on group number and code number together; gives null when there is no
                // such code, and the first match when there are several.
                return database.RCOD_Resultcodes.Where(rcode => rcode.RCOD_ResultcodeGroupNr== groupnr && rcode.RCOD_ResultcodeNr==codenr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Resultcodes: get position(index) for group and index
        /// </summary>
        public int GetIndexforGroupNrandCodeNr(int groupnr, byte codenr)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // The position is taken within the group ordered by code number; for example,
                // codes 2, 5, 7 and codenr 5 give 1.
                var rcodegroup = database.RCOD_Resultcodes.Where(rcode => rcode.RCOD_ResultcodeGroupNr == groupnr).OrderBy(rcode => rcode.RCOD_ResultcodeNr);
                if (rcodegroup.Count() > 0)
                {
                    List<RCOD_Resultcodes> rcodegrouplist = rcodegroup.ToList();
                    // This nested call takes `syncObject` again; C# locks can be re-entered by the
                    // same thread, so this does not deadlock.
                    RCOD_Resultcodes rcode = GetResultcodeByGroupNrandCodeNr(groupnr, codenr);
                    if (rcode != null)
                    {
                        // `IndexOf` finds the entity because the tracked context hands back the
                        // same instance for a row it already holds in the list.
                        return rcodegrouplist.IndexOf(rcode);
                    }
                }
                // -1 means the group has no codes or that code number does not exist in it.
                return -1;
            }
        }

        /// <summary>
        /// Resultcodes: get resultcode by index
        /// </summary>
        public RCOD_Resultcodes GetResultcodeByIndex(Int64 index)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // Looks up by the `RCOD_Index` column, which is not the position returned by
                // `GetIndexforGroupNrandCodeNr`.
                return database.RCOD_Resultcodes.Where(rcode => rcode.RCOD_Index==index).FirstOrDefault();
            }
        }

        /// <summary>
        /// Resultcodes: add a new result code
        /// </summary>
        public RCOD_Resultcodes InsertResultcode(int groupnr)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // This query is not run yet; `Count` and `Max` below each send it to the database.
                var codenrs = database.RCOD_Resultcodes.Where(rcode => rcode.RCOD_ResultcodeGroupNr == groupnr).Select(rcode => rcode.RCOD_ResultcodeNr);
                var rcod = new RCOD_Resultcodes();
                rcod.RCOD_ResultcodeGroupNr = groupnr;
                rcod.RCOD_ResultcodeNr = 0;
                if (codenrs.Count() == 0)
                {
                    // The first code in an empty group gets number 1.
                    rcod.RCOD_ResultcodeNr = 1;
                }
                else
                {
                    // The new number is one above the highest in the group, so gaps are never
                    // refilled; for example, codes 1, 2, 4 give 5.
                    rcod.RCOD_ResultcodeNr = codenrs.Max();
                    rcod.RCOD_ResultcodeNr += 1;
                }
                // New codes default to the RejectNotCounted action, no percentage and an empty
                // description.
                rcod.RCOD_ResultcodeAction = (byte)ResultCodeActions.RejectNotCounted;
                rcod.RCOD_ResultcodePercentage = false;
                rcod.RCOD_ResultcodeDescription = "";

                database.AddObject("RCOD_Resultcodes", rcod);
                // The save happens right away so that the next insert into the same group sees
                // this number in `Max`; `CopyResultcodesFromTo` calls this in a loop and depends
                // on that.
                SavePendingChanges();
                return rcod;
            }
        }

        /// <summary>
        /// Resultcodes: get all resultcodes
        /// </summary>
        public List<RCOD_Resultcodes> GetAllResultcodes()
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                return database.RCOD_Resultcodes.ToList();
            }
        }

        /// <summary>
        /// Copy Resultcodes From and To a Group
        /// </summary>
        public void CopyResultcodesFromTo(int org_groupnr, int copy_groupnr)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // `ToList` fixes the source set before the loop inserts rows, so copying a group
                // onto itself stops after doubling its codes rather than feeding on the new ones.
                var rcodesfrom = database.RCOD_Resultcodes.Where(rcode => rcode.RCOD_ResultcodeGroupNr == org_groupnr).ToList();
                foreach (var rcode in rcodesfrom)
                {
                    // Copies get new numbers in the target group instead of their source numbers;
                    // for example, source codes 1 and 3 copied into an empty group become 1 and 2.
                    RCOD_Resultcodes new_rcode = InsertResultcode(copy_groupnr);
                    new_rcode.RCOD_ResultcodeAction = rcode.RCOD_ResultcodeAction;
                    new_rcode.RCOD_ResultcodePercentage = rcode.RCOD_ResultcodePercentage;
                    new_rcode.RCOD_ResultcodeDescription = rcode.RCOD_ResultcodeDescription;
                }
                // This second save commits the action, percentage and description set after each
                // insert had already been saved with its defaults.
                SavePendingChanges();
            }
        }

        /// <summary>
        ///  Resultcodes: delete Resultcodes
        /// </summary>
        public void DeleteResultcode(RCOD_Resultcodes rcod)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // Unlike the group delete, any failure on save is not caught here and reaches the
                // caller.
                database.DeleteObject(rcod);
                SavePendingChanges();
            }
        }

        /// <summary>
        /// Resultcodes: get none resultcodes groups
        /// </summary>
        public RCGR_ResultcodeGroups GetNoneResultcodeGroup()
        {
            // Builds an unsaved placeholder with group number 0 and the localized "none" text; it
            // is never added to the context.
            RCGR_ResultcodeGroups rcgr = new RCGR_ResultcodeGroups();
            rcgr.RCGR_ResultcodeGroupNr = 0;
            rcgr.RCGR_ResultcodeGroupDescription = Resources.DatabaseNone;
            return rcgr;
        }

        /// <summary>
        /// Resultcodes: get resultcodes groups by groupnr
        /// </summary>
        public RCGR_ResultcodeGroups GetResultcodeGroup(int? groupnr)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // A null group number gives null without querying.
                if (groupnr.HasValue)
                {
                    return database.RCGR_ResultcodeGroups.Where(rcgr => rcgr.RCGR_ResultcodeGroupNr == groupnr).FirstOrDefault();
                }
                return null;
            }
        }

        /// <summary>
        /// Resultcodes: create a new resultcode group
        /// </summary>
        public RCGR_ResultcodeGroups InsertResultcodeGroup()
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // Only the description is given a default; no group number is assigned here.
                var rcgr = new RCGR_ResultcodeGroups();
                // add the fields you want to default value by hand
                rcgr.RCGR_ResultcodeGroupDescription = "";

                database.AddObject("RCGR_ResultcodeGroups", rcgr);
                SavePendingChanges();
                return rcgr;
            }
        }

        public RCGR_ResultcodeGroups CopyResultcodeGroup(RCGR_ResultcodeGroups rcgr)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // Copies only the description, with "-copy" appended (for example, "Press" becomes
                // "Press-copy"); the group's result codes are copied separately by
                // `CopyResultcodesFromTo`.
                var nrgr = new RCGR_ResultcodeGroups();

                nrgr.RCGR_ResultcodeGroupDescription = rcgr.RCGR_ResultcodeGroupDescription + "-copy";

                database.AddObject("RCGR_ResultcodeGroups", nrgr);
                SavePendingChanges();
                return nrgr;
            }
        }

        /// <summary>
        /// Resultcodes: Get all resultcodes groups
        /// </summary>
        public List<RCGR_ResultcodeGroups> GetAllResultcodeGroups()
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                return database.RCGR_ResultcodeGroups.ToList();
            }
        }

        /// <summary>
        /// Resultcodes: delete resultcodes group
        /// </summary>
        public void DeleteResultcodeGroup(RCGR_ResultcodeGroups rcgr)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                try
                {
                    // An `UpdateException` from this delete is passed to `Utils.HandleException`
                    // and not rethrown, so the caller returns normally either way.
                    database.DeleteObject(rcgr);
                    SavePendingChanges();
                }
                catch (UpdateException ue)
                {
                    Utils.HandleException(ue);
                }
            }
        }
        #endregion

        #region Database Samples

        /// <summary>
        /// Close Samples
        /// </summary>
        public void CloseSample(SAMP_Samples sample)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // The sample number is converted to int for the context's `LockSample` call, and
                // the pending changes are then saved.
                database.LockSample(Convert.ToInt32(sample.SAMP_SampNr));
                SavePendingChanges();
            }
        }

        /// <summary>
        /// Get the last (sample number) of the last sample in the database
        /// </summary>
        public int GetLastSampleNrInDatabase()
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // Returns 0 for an empty table; the count check also keeps `Max` from running over
                // an empty set.
                if (database.SAMP_Samples.Count() > 0)
                {
                    return database.SAMP_Samples.Max(s => s.SAMP_SampNr);
                }
                return 0;
            }
        }

        /// <summary>
        /// Get number of samples that will be printed
        /// </summary>
        public int CountSamplesToPrint(string whereClause)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // A null or empty clause counts nothing and returns 0 without running a query.
                if (string.IsNullOrEmpty(whereClause))
                {
                    return 0;
                }
                // `whereClause` is appended directly after `SAMP_SampNr`, so it must be a
                // condition on the sample number, such as "BETWEEN 10 AND 20"; only samples not
                // yet marked for auto print are counted.
                string queryString = string.Format("SELECT * FROM SAMP_SAMPLES WHERE SAMP_AutoPrint=0 AND SAMP_SampNr {0}", whereClause);
                return database.ExecuteStoreQuery<SAMP_Samples>(queryString).Count();
            }
        }

        /// <summary>
        /// Set the samples at auto printing
        /// </summary>
        public void SetAutoPrintForSamples(string whereClause)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // A null or empty clause changes nothing and returns at once.
                if (string.IsNullOrEmpty(whereClause))
                {
                    return;
                }
                string checkfilter = string.Format("SELECT * FROM SAMP_SAMPLES WHERE SAMP_AutoPrint=0 AND SAMP_SampNr {0}", whereClause);
                var checksamples = database.ExecuteStoreQuery<SAMP_Samples>(checkfilter);

                foreach (SAMP_Samples cursample in checksamples)
                {
                    // The flag is set both on the row from the store query and on the sample that
                    // `TryGetSampleFromNr` returns; samples that it cannot find are skipped.
                    SAMP_Samples tempsample = TryGetSampleFromNr(cursample.SAMP_SampNr);
                    if (tempsample != null)
                    {
                        tempsample.SAMP_AutoPrint = true;
                        cursample.SAMP_AutoPrint = true;
                    }
                }
                // All the flagged samples are committed in one save.
                SavePendingChanges();
            }
        }

        /// <summary>
        /// Create a new sample for the grr
        /// </summary>
        public SAMP_Samples CreateGRRSample(SAMP_Samples WorkSample)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                SAMP_Samples newSample = null;
                newSample = new SAMP_Samples();
                // The new sample number is one above the work sample's; for example, 41 gives 42.
                // The form number is 0 and the method history is null.
                newSample.SAMP_SampNr = WorkSample.SAMP_SampNr + 1;
                newSample.SAMP_FormNr = 0;
                newSample.SAMP_ComparisonValue = WorkSample.SAMP_ComparisonValue;
                // The remark comes from the static `CurrentWeightset` of the GRR dialog, so it
                // carries whatever value that dialog last set.
                newSample.SAMP_Remark = WindowNewSampleGRR.CurrentWeightset;

                newSample.SAMP_UserHistoryNr = WorkSample.SAMP_UserHistoryNr;
                newSample.SAMP_MethodHistoryNr = null;
                newSample.SAMP_SensorHistoryNr = WorkSample.SAMP_SensorHistoryNr;
                newSample.SAMP_AutoPrint = true;

                database.AddObject("SAMP_Samples", newSample);
                // Saved through `database.SaveChanges` directly rather than `SavePendingChanges`.
                database.SaveChanges();

                return newSample;
            }
        }

        /// <summary>
        /// Create a new sample for the grr
        /// </summary>
        public SAMP_Samples CreateGRRSample(IMethod method, ISensorAssembly assembly, ITester tester, String filter, bool measurementwarning)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            // The lock is held only while the latest closed sample is looked up, and is released
            // before the modal dialog so that other threads are not held up while the user works
            // in it.
            SAMP_Samples WorkSample = null;
            lock (syncObject)
            {
                // If no closed sample matches the filter, null is passed to the dialog as the work
                // sample.
                WorkSample = GetLatestClosedSampleForWhereClause(filter);
            }
            WindowNewSampleGRR wndInstance = new WindowNewSampleGRR(owner, method, tester, WorkSample, assembly, measurementwarning);
            wndInstance.ShowInTaskbar = false;
            wndInstance.Title = "GRR <Create sample> for: " + method.Name;
            wndInstance.ShowDialog();
            // `ValueOk` is static on the dialog; when it is false, nothing is created and null is
            // returned.
            if (WindowNewSampleGRR.ValueOk)
            {
                lock (syncObject)
                {
                    SAMP_Samples newSample = null;
                    newSample = new SAMP_Samples();
                    // Unlike the other overload, no sample number is set here. User, sensor and
                    // tester setting numbers are looked up from the current user, the assembly and
                    // the tester's serial number.
                    newSample.SAMP_FormNr = 0;
                    newSample.SAMP_ComparisonValue = WindowNewSampleGRR.ComparisonValue;
                    newSample.SAMP_Remark = WindowNewSampleGRR.CurrentWeightset;
                    newSample.SAMP_UserHistoryNr = UserGetHistoryNumber(machineParameters.CurrentUser);
                    newSample.SAMP_MethodHistoryNr = null;
                    newSample.SAMP_SensorHistoryNr = SensorGetHistoryNumber(assembly);
                    newSample.SAMP_TesterSettingNr = TryGetTesterSettingNrFromSerialNr(tester.SerialNumber);
                    newSample.SAMP_AutoPrint = true;

                    database.AddObject("SAMP_Samples", newSample);
                    database.SaveChanges();

                    return newSample;
                }
            }
            return null;
        }

        #endregion

        #region helper functions

        /// <summary>
        /// Copies the field definition into the view item and resets the item part to number -1
        /// with an empty value.
        /// </summary>
        private void InitViewFieldItem(View_FIELD_FITM item, FIELD_Fields field)
        {
            item.FIELD_FieldNr = field.FIELD_FieldNr;
            item.FIELD_Control = field.FIELD_Control;
            item.FIELD_Name = field.FIELD_Name;
            item.FIELD_InputMask = field.FIELD_InputMask;

            item.FITM_ItemNr = -1;
            item.FITM_Value = "";
        }

        private SAMP_Samples GetLatestSampleForFormNr(int formNr, string testerSerialNr)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // search for the sample with the biggest sample nr for the formnr
                var searchSample1 = database.SAMP_Samples.Where(samp => samp.SAMP_FormNr == formNr).OrderByDescending(samp => samp.SAMP_SampNr);

                // search for the sample with the biggest sample nr for the formnr,  also condition the tester.
                var searchSample2 = (from samp in database.SAMP_Samples 
                                     join tset in database.TSET_TesterSetting 
                                     on samp.SAMP_TesterSettingNr equals tset.TSET_TesterSettingNr 
                                     where samp.SAMP_FormNr == formNr && tset.TSET_TesterSerialNr == testerSerialNr 
                                     orderby samp.SAMP_SampNr descending select samp);

                SAMP_Samples sample1 = searchSample1.FirstOrDefault();
                SAMP_Samples sample2 = searchSample2.FirstOrDefault();

                // Either candidate may be null, and `LargestSampleNr` decides which one is
                // returned.
                return LargestSampleNr(sample1, sample2);
            }
        }

        #endregion
    }
}
