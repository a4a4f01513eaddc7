/*
 * Reads and writes users, user groups, group authorisations, current user units, user history and
 * recent query rows through the shared `_dataContext`. Every access to that context happens inside
 * `lock (syncObject)`. Because `lock` is re-entrant on the same thread, methods such as
 * `SyncUserUnits` and `InsertorCopyUserGroup` can call other locking methods here without
 * deadlocking. User settings and group authorisations are stored as XML text converted to byte
 * arrays: `serializeUser` and `SetUserGroupAuthorisations` write them, and
 * `GetUserGroupAuthorisations` reads them back. Some methods commit at once through
 * `SavePendingChanges`, while `UserCopyFromSetting` and `InsertorCopyUserGroup` only change or add
 * objects and leave saving to a later call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Data.Entity;
using System.ComponentModel;
using System.Data;
using WELRORA.SPCDatabase;
using ralnotor.SPCDB;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;
using WELRORA.SigmaInterfaces.Impl;
using ralnotor.Config;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.AutomationModel;
using WELRORA.ParametricData;
using System.Xml.Serialization;

namespace WELRORA.CondorSigma
{
    public partial class DataRepository : 
        IDataRepository,
        ISPCDataProviderInterface,
        ISupportsGetOverView,
        ILookupResultCodesService,
        IDisposable,
        INotifyPropertyChanged
    {
        /// <summary>
        /// Materializes every user row with `ToList` while the lock is held, so the caller receives
        /// a list rather than a query that would run later outside the lock.
        /// </summary>
        public List<USER_Users> GetAllUsers()
        {
            // `tsDatabaseActivity` may be null; the `?.` together with `== true` skips logging in
            // that case instead of throwing. The same guard opens most methods below.
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
                return _dataContext.USER_Users.ToList();
        }

        public List<USER_Users> GetAllNonOperatorUsers()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            var nonOperatorUsers = new List<USER_Users>();
            lock (syncObject)
            {
                // The group query is read completely by `ToList` before the loop, which then
                // issues one further user query for each qualifying group.
                foreach (UGRP_UserGroups ugrp in _dataContext.UGRP_UserGroups.ToList())
                {
                    UserInterfaceAuthorisations authorisations = GetUserGroupAuthorisations(ugrp);
                    // A group without an authorisations blob yields null and is skipped. Only
                    // levels strictly above `OperatorLevel.Operator` qualify, so groups at
                    // Operator level contribute no users.
                    if (authorisations is object && authorisations.Level > OperatorLevel.Operator)
                    {
                        // Users whose group number is null or matches no qualifying group never
                        // appear in the result.
                        var users = _dataContext.USER_Users.Where(user => user.USER_UserGroupNr == ugrp.UGRP_UserGroupNr).ToList();
                        nonOperatorUsers.AddRange(users);
                    }
                }
                return nonOperatorUsers;
            }
        }

        public List<User> GetAllUserSettings()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            var userSettings = new List<User>();
            lock (syncObject)
            {
                // Enumerates the context directly, calling `GetUserSetting` once per user row.
                // Users for which it returns null are left out, so the result can be shorter than
                // the user table.
                foreach (USER_Users user in _dataContext.USER_Users)
                {
                    User userSetting = GetUserSetting(user);
                    if (userSetting is object)
                        userSettings.Add(userSetting);
                }
                return userSettings;
            }
        }

        public void DeleteUser(USER_Users user)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // `DeleteObject` only marks the row; `SavePendingChanges` commits it at once.
                // Unlike `DeleteUserGroup`, no exception from the save is caught here.
                _dataContext.DeleteObject(user);
                SavePendingChanges();
            }
        }

        public void GetDatesandTimesfromUserNr(int user_nr, out int? credate, out int? cretime, out int? moddate, out int? modtime)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            // Out parameters must be assigned before any path returns; they start as null and stay
            // null when nothing is found.
            credate = default;
            cretime = default;
            moddate = default;
            modtime = default;

            lock (syncObject)
            {
                // Four separate queries share the same filter. Each `FirstOrDefault` yields null
                // when no user has this number or when that column is null, so an unknown number
                // leaves all four outputs null.
                IQueryable<int?> credatequery = _dataContext.USER_Users.Where(user => user.USER_UserNr == user_nr)
                                                                     .Select(user => user.USER_CreationDate);
                credate = credatequery.FirstOrDefault();

                IQueryable<int?> cretimequery = _dataContext.USER_Users.Where(user => user.USER_UserNr == user_nr)
                                                                     .Select(user => user.USER_CreationTime);
                cretime = cretimequery.FirstOrDefault();

                IQueryable<int?> moddatequery = _dataContext.USER_Users.Where(user => user.USER_UserNr == user_nr)
                                                                     .Select(user => user.USER_ModificationDate);
                moddate = moddatequery.FirstOrDefault();

                IQueryable<int?> modtimequery = _dataContext.USER_Users.Where(user => user.USER_UserNr == user_nr)
                                                                     .Select(user => user.USER_ModificationTime);
                modtime = modtimequery.FirstOrDefault();
            }
        }

        /// <summary>
        /// Changes only the entity in memory and does not save, so the caller must commit
        /// afterwards.
        /// </summary>
        public void UserCopyFromSetting(USER_Users user, User user_setting)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            // A null `Name` keeps the user's existing name, whereas the settings bytes are always
            // replaced.
            if ((user_setting.Name != null))
                user.USER_UserName = user_setting.Name;

            user.USER_UserSettings = serializeUser(user_setting);
        }

        /// <summary>
        /// Wraps the output of `User.WriteXml` in an outer `User` element and returns the text as
        /// bytes via `Utils.StringToByteArray`.
        /// </summary>
        private static byte[] serializeUser(User user)
        {
            var sb = new StringBuilder();
            using (XmlWriter xw = XmlWriter.Create(sb, Utils.MyXmlWriterSettings))
            {
                xw.WriteStartElement("User");
                user.WriteXml(xw);
                xw.WriteEndElement();
            }

            // `sb.ToString` runs only after the `using` block has disposed the writer, so the end
            // element has been flushed into the builder. Reading it inside the block could miss
            // buffered output.
            return Utils.StringToByteArray(sb.ToString());
        }

        public CURU_CurrentUserUnits TryGetCurrentUserUnit(byte resultnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            // Once a lookup has failed, the flag set in the catch below makes every later call
            // throw `CollectedDatabaseFunctionsException` without touching the database again.
            if (forgetAboutTryGetCurrentUserUnit == true)
                throw new CollectedDatabaseFunctionsException("Database not available", ApplicationErrorsDb.DatabaseNotAvailable);
            lock (syncObject)
            {
                try
                {
                    // Yields null when no row exists for this result number; `SyncUserUnits`
                    // treats that null as a cue to create one.
                    CURU_CurrentUserUnits currentUserUnits = _dataContext.CURU_CurrentUserUnits
                        .Where(curu => curu.CURU_CurrentUserUnits_ResultNr == resultnr)
                        .FirstOrDefault();
                    return currentUserUnits;
                }
                catch (Exception ex)
                {
                    forgetAboutTryGetCurrentUserUnit = true;
                    Utils.HandleException(ex);
                }
                // Reached only after a handled exception; this call returns null, and every
                // following call throws instead.
                return null;
            }
        }

        public void SyncUserUnits(User usersettings)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            // When `CheckIfAvailable` reports false, the method returns without changing or saving
            // anything.
            if (CheckIfAvailable() == false)
                return;
            // One unit row is kept per value of `TestResultType`, so every enum value is visited.
            TestResultType[] testResultTypes = (TestResultType[])Enum.GetValues(typeof(TestResultType));
            lock (syncObject)
            {
                foreach (TestResultType testResultType in testResultTypes)
                {
                    // Each enum value must fit in a byte, since `Convert.ToByte` throws
                    // `OverflowException` for values outside 0 to 255.
                    byte testresultnr = Convert.ToByte(testResultType);
                    CURU_CurrentUserUnits currentUserUnits = TryGetCurrentUserUnit(testresultnr);
                    // A missing row is created and added under the entity set name
                    // `CURU_CurrentUserUnits`. New and existing rows then receive the same field
                    // assignments and are committed together by the single save after the loop.
                    if (currentUserUnits == null)
                    {
                        currentUserUnits = new CURU_CurrentUserUnits
                        {
                            CURU_CurrentUserUnits_ResultNr = testresultnr
                        };
                        _dataContext.AddObject("CURU_CurrentUserUnits", currentUserUnits);
                    }
                    TestResultType testresulttype = (TestResultType)Convert.ToInt32(testresultnr);
                    // The unit name always comes from `TestResultUtils.TestResultType2a`, whatever
                    // branch the switch takes below.
                    currentUserUnits.CURU_CurrentUserUnit_UnitName = TestResultUtils.TestResultType2a(testresulttype);
                    // `TENSION` and `OEE` get factor 1.0, format `{0:n1}` and unit `ADC`, and
                    // their decimals are not assigned, so an existing row keeps its value. Length
                    // and energy take `Decimals`, while the other presets take `AccurateDecimals`.
                    switch (testresulttype)
                    {
                        case TestResultType.TENSION:
                            {
                                currentUserUnits.CURU_CurrentUserUnit_UnitFactor = 1.0;
                                currentUserUnits.CURU_CurrentUserUnit_UnitPicture = "{0:n1}";
                                currentUserUnits.CURU_CurrentUserUnit_Unit = "ADC";
                                break;
                            }
                        case TestResultType.OEE:
                            {
                                currentUserUnits.CURU_CurrentUserUnit_UnitFactor = 1.0;
                                currentUserUnits.CURU_CurrentUserUnit_UnitPicture = "{0:n1}";
                                currentUserUnits.CURU_CurrentUserUnit_Unit = "ADC";
                                break;
                            }
                        case TestResultType.FINALLENGTH:
                            {
                                currentUserUnits.CURU_CurrentUserUnit_UnitFactor = UnitLengthPreset.Factor;
                                currentUserUnits.CURU_CurrentUserUnit_UnitPicture = UnitLengthPreset.Format;
                                currentUserUnits.CURU_CurrentUserUnit_Unit = UnitLengthPreset.Unit;
                                currentUserUnits.CURU_CurrentUserUnit_Decimals = (byte)UnitLengthPreset.Decimals;
                                break;
                            }
                        // Both energy result types share the energy preset.
                        case TestResultType.PEAKENERGY:
                        case TestResultType.PARTIALPEAKENERGY:
                            {
                                currentUserUnits.CURU_CurrentUserUnit_UnitFactor = UnitEnergyPreset.Factor;
                                currentUserUnits.CURU_CurrentUserUnit_UnitPicture = UnitEnergyPreset.Format;
                                currentUserUnits.CURU_CurrentUserUnit_Unit = UnitEnergyPreset.Unit;
                                currentUserUnits.CURU_CurrentUserUnit_Decimals = (byte)UnitEnergyPreset.Decimals;
                                break;
                            }
                        case TestResultType.MAXLOADTHRESHOLD1:
                            {
                                currentUserUnits.CURU_CurrentUserUnit_UnitFactor = UnitPressurePreset.Factor;
                                currentUserUnits.CURU_CurrentUserUnit_UnitPicture = UnitPressurePreset.Format;
                                currentUserUnits.CURU_CurrentUserUnit_Unit = UnitPressurePreset.Unit;
                                currentUserUnits.CURU_CurrentUserUnit_Decimals = (byte)UnitPressurePreset.AccurateDecimals;
                                break;
                            }
                        case TestResultType.CRIMPHEIGHT:
                            {
                                currentUserUnits.CURU_CurrentUserUnit_UnitFactor = UnitPercentagePreset.Factor;
                                currentUserUnits.CURU_CurrentUserUnit_UnitPicture = UnitPercentagePreset.Format;
                                currentUserUnits.CURU_CurrentUserUnit_Unit = UnitPercentagePreset.Unit;
                                currentUserUnits.CURU_CurrentUserUnit_Decimals = (byte)UnitPercentagePreset.AccurateDecimals;
                                break;
                            }
                        case TestResultType.TORQUE:
                            {
                                currentUserUnits.CURU_CurrentUserUnit_UnitFactor = UnitTorquePreset.Factor;
                                currentUserUnits.CURU_CurrentUserUnit_UnitPicture = UnitTorquePreset.Format;
                                currentUserUnits.CURU_CurrentUserUnit_Unit = UnitTorquePreset.Unit;
                                currentUserUnits.CURU_CurrentUserUnit_Decimals = (byte)UnitTorquePreset.AccurateDecimals;
                                break;
                            }
                        case TestResultType.PRESTROKE:
                            {
                                currentUserUnits.CURU_CurrentUserUnit_UnitFactor = UnitCustomPreset.Factor;
                                currentUserUnits.CURU_CurrentUserUnit_UnitPicture = UnitCustomPreset.Format;
                                currentUserUnits.CURU_CurrentUserUnit_Unit = UnitCustomPreset.Unit;
                                currentUserUnits.CURU_CurrentUserUnit_Decimals = (byte)UnitCustomPreset.AccurateDecimals;
                                break;
                            }
                        // Any result type not listed above, including enum values added later,
                        // receives the force preset.
                        default:
                            {
                                currentUserUnits.CURU_CurrentUserUnit_UnitFactor = UnitForcePreset.Factor;
                                currentUserUnits.CURU_CurrentUserUnit_UnitPicture = UnitForcePreset.Format;
                                currentUserUnits.CURU_CurrentUserUnit_Unit = UnitForcePreset.Unit;
                                currentUserUnits.CURU_CurrentUserUnit_Decimals = (byte)UnitForcePreset.AccurateDecimals;
                                break;
                            }
                    }
                }
                // One save commits all rows added or updated in the loop.
                SavePendingChanges();
            }
        }

        public void DeleteUserGroup(UGRP_UserGroups ugrp)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Only `UpdateException` is handled here; any other exception from the delete or
                // the save propagates to the caller.
                try
                {
                    _dataContext.DeleteObject(ugrp);
                    SavePendingChanges();
                }
                catch (UpdateException ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        public UGRP_UserGroups GetFirstUserGroup()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Returns whichever group the store yields first, since no ordering is applied, or
                // null when the table is empty.
                UGRP_UserGroups ugrp = _dataContext.UGRP_UserGroups.FirstOrDefault();
                return ugrp;
            }
        }

        private byte GetMaximumUserGroupNr()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                IQueryable<byte> groupNrs = _dataContext.UGRP_UserGroups.Select(ugrp => ugrp.UGRP_UserGroupNr);

                // Returns 0 for an empty table, so the first inserted group becomes number 1. With
                // groups 1, 2 and 5 the result is 5.
                if (groupNrs == null || groupNrs.Count() == 0)
                    return 0;
                else
                    return groupNrs.Max();
            }
        }

        /// <summary>
        /// Sorted by group name, not by group number.
        /// </summary>
        public List<UGRP_UserGroups> GetAllUserGroups()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
                return _dataContext.UGRP_UserGroups.OrderBy(ugrp => ugrp.UGRP_UserGroupName).ToList();
        }

        /// <summary>
        /// Looks the user up by name rather than number and writes no trace. If several rows share
        /// the name, the first is used. A missing user or a null group both give 0.
        /// </summary>
        public byte GetUserGroupForUser(User user)
        {
            lock (syncObject)
            {
                IQueryable<byte?> queryUserGroup = _dataContext.USER_Users
                    .Where(u => u.USER_UserName == user.Name)
                    .Select(u => u.USER_UserGroupNr);
                byte? result = queryUserGroup?.FirstOrDefault();
                return result.GetValueOrDefault();
            }
        }

        public UGRP_UserGroups SetUserGroupAuthorisations(UGRP_UserGroups ugrp, UserInterfaceAuthorisations authorisations)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Null authorisations leave the group unchanged and trigger no save. Otherwise the
                // XML, carrying type information under `GenericRootElementName`, is stored as
                // bytes and committed immediately.
                if (authorisations is object)
                {
                    ugrp.UGRP_Authorisations = Utils.StringToByteArray(XmlUtils.XmlWriteWithTypeInfo(authorisations.GenericRootElementName, authorisations));
                    SavePendingChanges();
                }
                return ugrp;
            }
        }

        /// <summary>
        /// Takes no lock because it reads only the passed object, not the data context. It returns
        /// null when the group has no authorisations bytes, and `GetAllNonOperatorUsers` relies on
        /// that null to skip such groups.
        /// </summary>
        public UserInterfaceAuthorisations GetUserGroupAuthorisations(UGRP_UserGroups ugrp)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            if (ugrp.UGRP_Authorisations is object)
            {
                using (var sr = new System.IO.StringReader(Utils.ByteArrayToString(ugrp.UGRP_Authorisations)))
                using (XmlReader xmlReader = XmlReader.Create(sr))
                {
                    var authorisations = new UserInterfaceAuthorisations();
                    authorisations.ReadXml(xmlReader);
                    // Runs after `ReadXml`, so it works on the authorisations already loaded,
                    // passing the group name as the second input to the resulting object.
                    authorisations.DeduceOperatorLevelFromName(ugrp.UGRP_UserGroupName);
                    return authorisations;
                }
            }
            return null;
        }

        public UGRP_UserGroups InsertorCopyUserGroup(UGRP_UserGroups sel_ugrp)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                var newGroup = new UGRP_UserGroups();
                // The next number is the current maximum plus one; for example, a maximum of 3
                // gives 4. This is byte arithmetic, so at 255 the sum wraps to 0 unless checked
                // arithmetic is enabled.
                byte next_group_nr = GetMaximumUserGroupNr();
                next_group_nr += 1;

                // Group number 0 marks a new, not yet stored group. The passed object itself is
                // reused: it receives the next number and a name such as "User group 4", and the
                // instance created above is discarded.
                if (sel_ugrp.UGRP_UserGroupNr == 0)
                {
                    newGroup = sel_ugrp;
                    newGroup.UGRP_UserGroupNr = next_group_nr;
                    newGroup.UGRP_UserGroupName = "User group " + next_group_nr.ToString();
                }
                else
                {
                    // A copy gets the next number, the name with " copy" added and the same
                    // authorisations bytes.
                    newGroup.UGRP_UserGroupNr = next_group_nr;
                    newGroup.UGRP_UserGroupName = sel_ugrp.UGRP_UserGroupName + " copy";
                    newGroup.UGRP_Authorisations = sel_ugrp.UGRP_Authorisations;
                }
                // The group is only added to the context, not saved; the caller must commit. The
                // copy branch carries over no creation or modification dates.
                _dataContext.AddObject("UGRP_UserGroups", newGroup);
                return newGroup;
            }
        }

        /// <summary>
        /// Works like the user variant but catches exceptions. If, for example, the third query
        /// throws, `credate` and `cretime` keep the values already read, while `moddate` and
        /// `modtime` stay null.
        /// </summary>
        public void TryGetDatesandTimesfromUserGroupNr(int group_nr, out int? credate, out int? cretime, out int? moddate, out int? modtime)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            credate = default;
            cretime = default;
            moddate = default;
            modtime = default;

            lock (syncObject)
            {
                try
                {
                    IQueryable<int?> credatequery = _dataContext.UGRP_UserGroups.Where(ugrp => ugrp.UGRP_UserGroupNr == group_nr)
                        .Select(ugrp => ugrp.UGRP_CreationDate);
                    credate = credatequery.FirstOrDefault();

                    IQueryable<int?> cretimequery = _dataContext.UGRP_UserGroups.Where(ugrp => ugrp.UGRP_UserGroupNr == group_nr)
                                                                         .Select(ugrp => ugrp.UGRP_CreationTime);
                    cretime = cretimequery.FirstOrDefault();

                    IQueryable<int?> moddatequery = _dataContext.UGRP_UserGroups.Where(ugrp => ugrp.UGRP_UserGroupNr == group_nr)
                                                                         .Select(ugrp => ugrp.UGRP_ModificationDate);
                    moddate = moddatequery.FirstOrDefault();

                    IQueryable<int?> modtimequery = _dataContext.UGRP_UserGroups.Where(ugrp => ugrp.UGRP_UserGroupNr == group_nr)
                                                                         .Select(ugrp => ugrp.UGRP_ModificationTime);
                    modtime = modtimequery.FirstOrDefault();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        public UGRP_UserGroups TryGetUserGroupFromGroupNr(byte groupnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            // Returns null when no group has this number; unlike the history lookup below,
            // exceptions are not caught.
            lock (syncObject)
                return _dataContext.UGRP_UserGroups.Where(ugrp => ugrp.UGRP_UserGroupNr == groupnr).FirstOrDefault();
        }

        public UHIS_UserHistory TryGetUserHistoryFromNr(int uhisnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            // Any exception is passed to `Utils.HandleException` and null is returned. No flag is
            // set, so later calls try the database again, unlike `TryGetCurrentUserUnit`.
            lock (syncObject)
            {
                try
                {
                    UHIS_UserHistory um = _dataContext.UHIS_UserHistory
                        .Where(uhis => uhis.UHIS_UserHistoryNr == uhisnr)
                        .FirstOrDefault();
                    return um;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
                return null;
            }
        }

        public List<View_Query> GetLatest25Records()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
                return _dataContext.View_Query.OrderByDescending(view => view.MRES_SampleNr).Take(25).ToList();
        }
    }
}
