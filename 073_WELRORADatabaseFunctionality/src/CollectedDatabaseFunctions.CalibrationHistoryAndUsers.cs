/*
 * Stores and reads back sensor calibration data, sensor history, user accounts and per-result
 * display units through the shared data context. Sensor assemblies and calibration measurements
 * are written as XML strings turned into byte arrays on sensor setting rows, and the read methods
 * parse those bytes back into fresh objects. User rows carry their settings the same way,
 * serialized under a "User" element by serializeUser. Every context access runs inside lock
 * (syncObject), and each write ends with SavePendingChanges. A failed read of current user units
 * sets forgetAboutTryGetCurrentUserUnit, which makes all later calls of that reader throw at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Calibration;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SigmaInterfaces;
using WELRORA.Statistics;
using WELRORA.StatisticsSpcAware;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SPCDatabase;

namespace WELRORA.DatabaseFunctionality
{
    public partial class CollectedDatabaseFunctions : ITesterRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        //
        // Sensor history function
        //

        public SSET_SensorSetting SetCalibrationMeasurementsFromSensorSetting(SSET_SensorSetting sensor_setting,
                                                                              ISensorAssembly sensor_assembly,
                                                                              CalibrationMeasurements calibration_measurements)
        {
            // The assembly is cast with "as", so one that is not IXmlSerializable reaches the
            // writer as null. The measurements use a direct cast, which throws
            // InvalidCastException for a non-serializable object.
            String sensorAssemblyString = XmlUtils.XmlWriteWithTypeInfo("SensorAssembly", sensor_assembly as IXmlSerializable);
            String calibrationMeasurementsString = XmlUtils.XmlWriteWithTypeInfo("CalibrationMeasurements", (IXmlSerializable)calibration_measurements);

            // Only the passed object's fields change and nothing is saved here, so the caller must
            // persist the row; the same instance is returned so the call can be chained.
            sensor_setting.SSET_SensorObject = Utils.StringToByteArray(sensorAssemblyString);
            sensor_setting.SSET_CalibrationMeasurementObject = Utils.StringToByteArray(calibrationMeasurementsString);

            if (tsDatabaseActivity.TraceVerbose)
            {
                Utils45.OperatorLogSend(this, "SetCalibrationMeasurementsFromSensorSetting");
            }

            return sensor_setting;
        }

        /// <summary>
        /// Reverses the calibration half of SetCalibrationMeasurementsFromSensorSetting: bytes
        /// become a string, the string is parsed by ReadXml into a new object. A setting with no
        /// stored blob yields null rather than an empty measurement set.
        /// </summary>
        public CalibrationMeasurements GetCalibrationMeasurementsFromSensorSetting(SSET_SensorSetting sensor_setting)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetCalibrationMeasurementsFromSensorSetting"));
            }

            if (sensor_setting.SSET_CalibrationMeasurementObject != null)
            {
                String calibrationMeasurementsString = Utils.ByteArrayToString(sensor_setting.SSET_CalibrationMeasurementObject);

                if (tsDatabaseActivity.TraceVerbose)
                {
                    Utils45.OperatorLogSend(this, "GetCalibrationMeasurementsFromSensorSetting");
                }

                using (var calibrationMeasurementsReader = new System.IO.StringReader(calibrationMeasurementsString))
                using (var xmlReaderCalibrationMeasSensorSetting = XmlReader.Create(calibrationMeasurementsReader))
                {
                    // The new object is bound to the current user and to this repository before
                    // ReadXml fills in its content.
                    var calibrationMeasurements = new CalibrationMeasurements(_databaseFunctionalityParameters.CurrentUser, this);
                    calibrationMeasurements.ReadXml(xmlReaderCalibrationMeasSensorSetting);
                    return calibrationMeasurements;
                }
            }
            else
            {
                return null;
            }
        }

        public CalibrationMeasurements GetSPCCalibrationMeasurementsFromSensorSetting(ISPCSensorSetting sensorSetting)
        {
            // The argument must be an SSET_SensorSetting; any other ISPCSensorSetting becomes null
            // here, and the property read in the called method then throws NullReferenceException.
            return GetCalibrationMeasurementsFromSensorSetting(sensorSetting as SSET_SensorSetting);
        }

        public void SetCalibrationValueForSensorHistory(SHIS_SensorSettingHistory sensorHistory, bool value)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("SetCalibrationValueForSensorHistory"));
            }

            // The null check sits inside the lock, so a null history returns without saving
            // anything.
            lock (syncObject)
            {
                if (sensorHistory == null)
                    return;

                sensorHistory.SHIS_CalibrationChange = value;
                // Persists the flag change at once; the row is not held back for a later save.
                SavePendingChanges();
            }
        }

        public List<SHIS_SensorSettingHistory> GetCalibrationHistory(ISensorAssembly sensorAssembly)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetCalibrationHistory"));
            }

            lock (syncObject)
            {
                // Keeps only rows for this sensor's serial number that are flagged as calibration
                // changes, oldest history number first. ToList runs the query while the lock is
                // still held, so no deferred enumeration happens after it is released.
                return _dataContext.SHIS_SensorSettingHistory.Where(shis => shis.SHIS_SensorSerialNr == sensorAssembly.Sensor.SerialNumber
                    && shis.SHIS_CalibrationChange == true).OrderBy(shis => shis.SHIS_SensorHistoryNr).ToList();
            }
        }

        public ISensorAssembly GetSensorAssemblyFromHistory(int historynr)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetSensorAssemblyFromHistory"));
            }

            lock (syncObject)
            {
                var sensorHistory = _dataContext.SHIS_SensorSettingHistory.Where(shis => shis.SHIS_SensorHistoryNr == historynr).FirstOrDefault();

                if (sensorHistory != null)
                {
                    // The stored sensor object is parsed into a concrete SensorAssembly, whatever
                    // type information was written with it; an unknown history number yields null.
                    using (var sensorAssemblyReader = new System.IO.StringReader(Utils.ByteArrayToString(sensorHistory.SHIS_SensorObject)))
                    using (var xmlReaderSensorAssemblySensorSetting = XmlReader.Create(sensorAssemblyReader))
                    {
                        var sensorAssembly = new SensorAssembly();
                        sensorAssembly.ReadXml(xmlReaderSensorAssemblySensorSetting);
                        return sensorAssembly;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        public CalibrationMeasurements GetCalibrationMeasurementsFromSensorHistory(ISPCSensorHistory sensorHistory)
        {
            // Works only on the interface's byte array and never touches the data context, which
            // is why it takes no lock and logs nothing.
            if (sensorHistory.CalibrationMeasurements != null)
            {
                using (var calibrationMeasurementsReader = new System.IO.StringReader(Utils.ByteArrayToString(sensorHistory.CalibrationMeasurements)))
                using (var xmlReaderCalibrationMeasSensorSetting = XmlReader.Create(calibrationMeasurementsReader))
                {
                    var calibrationMeasurements = new CalibrationMeasurements(_databaseFunctionalityParameters.CurrentUser, this);
                    calibrationMeasurements.ReadXml(xmlReaderCalibrationMeasSensorSetting);
                    return calibrationMeasurements;
                }
            }
            else
            {
                return null;
            }
        }

        public ISPCSensorHistory TryGetSensorHistoryFromNumber(int historynr)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("TryGetSensorHistoryFromNumber"));
            }

            lock (syncObject)
            {
                try
                {
                    // The entity row is returned directly as ISPCSensorHistory. A query failure is
                    // passed to HandleException and also ends in null, so callers cannot tell a
                    // missing number from a failed read.
                    return _dataContext.SHIS_SensorSettingHistory.Where(shis => shis.SHIS_SensorHistoryNr == historynr).FirstOrDefault();
                }
                catch (Exception e)
                {
                    Utils.HandleException(e, false);
                }

                return null;
            }
        }

        //
        // Users table functions
        //

        private int GetMaximumUserNr()
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetMaximumUserNr"));
            }

            lock (syncObject)
            {
                // Max over an empty sequence of a non-nullable value throws, so the count check
                // returns 0 first. With user numbers 1, 4 and 7 the result is 7; with no users it
                // is 0. Count and Max run as two separate queries.
                var users = _dataContext.USER_Users.Select(user => user.USER_UserNr);
                if (users == null || users.Count() == 0)
                {
                    return 0;
                }
                else
                {
                    return users.Max();
                }
            }
        }


        public WELRORA.CondorSigma.User GetUserSetting(USER_Users user)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetUserSetting"));
            }

            // The conversion to a settings object runs under the lock, since it works on a context
            // entity.
            lock (syncObject)
                return User_Users2User(user);
        }

        private void InsertUser(WELRORA.CondorSigma.User user) 
        {
            try
            {
                // Gives insert-or-replace behaviour: a user of the same name is removed first, and
                // UserNotFoundExeption is swallowed so a new name simply continues. The delete
                // runs before the lock is taken and before the group lookup, so a failing lookup
                // leaves the old user already deleted.
                DeleteUserByName(user.Name);
            }
            catch (UserNotFoundExeption) { }

            var userDb = new USER_Users
            {
                USER_UserName = user.Name,
                USER_UserGroupNr = (byte)UserLevelToUserGroupNr(user.OperatorLevel),
                USER_UserSettings = serializeUser(user)
            };

            lock (syncObject)
            {
                _dataContext.AddObject("USER_Users", userDb);
                SavePendingChanges();
            }
        }

        private int UserLevelToUserGroupNr(EnOperatorLevel level)
        {
            // Uses the enum member's name as the group name, so EnOperatorLevel.Operator looks for
            // a group named "Operator".
            return GetUserGroupByUserGroupName(level.ToString());
        }


        private int GetUserGroupByUserGroupName(string userGroupName)
        {
            lock (syncObject)
            {
                // All groups are loaded and scanned in memory; the match is an exact,
                // case-sensitive string comparison and the first match wins.
                foreach (var ugrp in _dataContext.UGRP_UserGroups.ToList())
                {
                    if (ugrp.UGRP_UserGroupName == userGroupName)
                    {
                        return ugrp.UGRP_UserGroupNr;
                    }
                }
            }

            // Thrown after the lock is released, only when no group name matched.
            throw new UserGroupNotFoundExeption("No user group named '" + userGroupName + "' found");
        }


        public USER_Users InsertorCopyUser(USER_Users sel_user)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("InsertorCopyUser"));
            }

            // This fresh object is kept only in the copy branch; the new-user branch replaces it
            // with the caller's object.
            USER_Users user = new USER_Users();		// New user in database

            try
            {
                // A user number of 0 marks a record not yet stored: the caller's object itself is
                // filled and inserted. Any other number makes a separate new record as a copy of
                // that user.
                if (sel_user.USER_UserNr == 0)
                {
                    // create user in database
                    user = sel_user;
                    // The default name comes from the highest user number, not from the count:
                    // with numbers 1, 4 and 7 the new user is "User 8".
                    user.USER_UserName = "User " + (GetMaximumUserNr() + 1).ToString();
                    var user_setting = new WELRORA.CondorSigma.User { Name = user.USER_UserName };

                    // find a user group to attach...
                    UGRP_UserGroups ugrp = GetFirstUserGroup();
                    // With no user groups at all the group stays null. Convert.ToByte throws
                    // OverflowException for a group number above 255, which the catch below turns
                    // into a null return.
                    user.USER_UserGroupNr = ugrp == null ? default(Nullable<byte>) : Convert.ToByte(ugrp.UGRP_UserGroupNr);

                    // Stores the fresh default settings, whose name matches the row name just set.
                    UserCopyFromSetting(user, user_setting);

                }
                else
                {
                    // copy from an existing user
                    user.USER_UserName = sel_user.USER_UserName + " copy";
                    user.USER_UserGroupNr = sel_user.USER_UserGroupNr;
                    var user_setting = GetUserSetting(sel_user);
                    // When the source user has no readable settings, the copy is stored with its
                    // name and group but no serialized settings.
                    if (user_setting != null)
                    {
                        user_setting.Name = user.USER_UserName;
                        UserCopyFromSetting(user, user_setting);
                    }

                }

                lock (syncObject)
                {
                    // add the new user to the database
                    _dataContext.AddObject("USER_Users", user);
                    SavePendingChanges();
                }

                return user;
            }
            catch (System.Exception e)
            {
                // Any failure in either branch, including the insert or save, is passed to
                // HandleException and ends in a null return.
                Utils.HandleException(e, false);
            }

            return null;
        }

        public USER_Users TryGetUserFromUserName(string username)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("TryGetUserFromUserName"));
            }

            lock (syncObject)
            {
                try
                {
                    // Matches the exact user name and returns the first row or null; a query
                    // failure also yields null.
                    return _dataContext.USER_Users.Where(user => user.USER_UserName == username).FirstOrDefault();
                }
                catch (Exception e)
                {
                    Utils.HandleException(e, false);
                }

                return null;
            }
        }

        public List<USER_Users> GetAllUsers()
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetAllUsers"));
            }

            lock (syncObject)
            {
                return _dataContext.USER_Users.ToList();
            }
        }
        public List<USER_Users> GetAllNonOperatorUsers()
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetAllNonOperatorUsers"));
            }

            List<USER_Users> sel_users = new List<USER_Users>();

            lock (syncObject)
            {
                foreach (var ugrp in _dataContext.UGRP_UserGroups.ToList())
                {
                    WELRORA.SharedClasses.Users.UserInterfaceAuthorisations ugroup_setting = GetUserGroupAuthorisations(ugrp);
                    // Group level is read from each group's authorisations; groups whose
                    // authorisations are null, or whose level is Operator or lower by enum order,
                    // add no users.
                    if (ugroup_setting != null && ugroup_setting.Level > WELRORA.SigmaInterfaces.EnOperatorLevel.Operator)
                    {
                        // note this is the best we can get in the Entity framework
                        var users = _dataContext.USER_Users.Where(user => user.USER_UserGroupNr == ugrp.UGRP_UserGroupNr).ToList();
                        // Runs one user query per qualifying group, so the result is grouped by
                        // group order rather than sorted by user.
                        sel_users.AddRange(users);
                    }
                }
                return sel_users;
            }
        }

        public List<CondorSigma.User> GetAllUserSettings()
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetAllUserSettings"));
            }

            var users = new List<CondorSigma.User>();

            lock (syncObject)
            {
                // GetUserSetting takes the same lock again; C# locks are reentrant on the same
                // thread, so this nested call does not block. Users whose settings convert to null
                // are left out of the list.
                foreach (var user in _dataContext.USER_Users)
                {
                    var user_setting = GetUserSetting(user);
                    if (user_setting != null)
                    {
                        users.Add(user_setting);
                    }
                }

                return users;
            }
        }

        public void DeleteUser(USER_Users user)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("DeleteUser"));
            }

            // The entity is removed from the context and the removal is saved at once.
            lock (syncObject)
            {
                // Delete the given user
                _dataContext.DeleteObject(user);

                // Save all changes
                SavePendingChanges();
            }
        }

        public void GetDatesandTimesfromUserNr(int user_nr, out int? credate, out int? cretime, out int? moddate, out int? modtime)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetDatesandTimesfromUserNr"));
            }

            // All four outputs are set to null up front as the starting value before the lock is
            // taken.
            credate = default(Nullable<int>);
            cretime = default(Nullable<int>);
            moddate = default(Nullable<int>);
            modtime = default(Nullable<int>);

            lock (syncObject)
            {
                // Four separate queries fetch one column each for the same user number; a user
                // number with no row gives each output its default.
                var response00 = _dataContext.USER_Users.Where(user => user.USER_UserNr == user_nr).Select(user => user.USER_CreationDate);
                credate = response00.FirstOrDefault();

                var response01 = _dataContext.USER_Users.Where(user => user.USER_UserNr == user_nr).Select(user => user.USER_CreationTime);
                cretime = response01.FirstOrDefault();

                var response02 = _dataContext.USER_Users.Where(user => user.USER_UserNr == user_nr).Select(user => user.USER_ModificationDate);
                moddate = response02.FirstOrDefault();

                var response03 = _dataContext.USER_Users.Where(user => user.USER_UserNr == user_nr).Select(user => user.USER_ModificationTime);
                modtime = response03.FirstOrDefault();
            }
        }

        public void UserCopyFromSetting(USER_Users user, CondorSigma.User user_setting)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("UserCopyFromSetting"));
            }

            // Update user info (name only)
            if (user_setting.Name != null)
            {
                user.USER_UserName = user_setting.Name;
            }

            // Update remaining user info
            user.USER_UserSettings = serializeUser(user_setting);
        }

        static byte[] serializeUser(WELRORA.CondorSigma.User user)
        {
            var sb = new System.Text.StringBuilder();
            // The writer must be disposed, which flushes it into the StringBuilder, before
            // ToString is called; reading sb inside the using block could miss buffered output.
            using (XmlWriter writer = XmlWriter.Create(sb, Utils.MyXmlWriterSettings))
            {
                // The user's own WriteXml output is wrapped in a "User" root element.
                writer.WriteStartElement("User");
                user.WriteXml(writer);
                writer.WriteEndElement();
            }
            return Utils.StringToByteArray(sb.ToString());
        }

        //
        // Current user units table functions
        //

        public CURU_CurrentUserUnits TryGetCurrentUserUnit(byte resultnr)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("TryGetCurrentUserUnit"));
            }

            // Once the flag is set, every later call throws CollectedDatabaseFunctionsException
            // instead of returning null, so only the first failing call returns null.
            if (forgetAboutTryGetCurrentUserUnit)
            {
                // after a first failed call on this functin, we simply stop trying to read the database for this, user units are not so os essential in our application
                // this saves the repeated time-outs on failing connections
                throw new CollectedDatabaseFunctionsException("Database not available", ApplicationErrorsDb.DatabaseNotAvailable);
            }

            lock (syncObject)
            {
                try
                {
                    return _dataContext.CURU_CurrentUserUnits.Where(curu => curu.CURU_CurrentUserUnits_ResultNr == resultnr).FirstOrDefault();
                }
                catch (Exception e)
                {
                    // The flag is set before the exception is handled, so the next call is cut
                    // short even if this one's handling does not return normally.
                    forgetAboutTryGetCurrentUserUnit = true;
                    Utils.HandleException(e, false);
                }

                return null;
            }
        }



        public void SyncUserUnits(CondorSigma.User usersettings)
        {
            if (tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("SyncUserUnits"));
            }

            // Without a reachable database the method returns quietly and nothing is synced.
            if (!CheckIfAvailable())
            {
                return;
            }

            lock (syncObject)
            {
                // Walks every TestResultType value; each one has one row keyed by its byte value,
                // created and added to the context when missing. Convert.ToByte throws
                // OverflowException for an enum value above 255.
                foreach (TestResultType testResultType in (TestResultType[])Enum.GetValues(typeof(TestResultType)))
                {
                    // Called inside the held lock; reentrancy lets it lock again. If the read flag
                    // is already set this throws, ending the whole sync before anything is saved.
                    var curu = this.TryGetCurrentUserUnit(System.Convert.ToByte(testResultType));
                    if (curu == null)
                    {
                        curu = new CURU_CurrentUserUnits { CURU_CurrentUserUnits_ResultNr = System.Convert.ToByte(testResultType) };
                        _dataContext.AddObject("CURU_CurrentUserUnits", curu);
                    }

                    // test result type normalized to known ranges
                    var testType = (global::WELRORA.CondorSigma.TestResultType)System.Convert.ToByte((int)testResultType);

                    // store the right unit optimally to be shown
                    curu.CURU_CurrentUserUnit_UnitName = TestResultUtils.TestResultType2a(testType);
                    switch (testType)
                    {
                        // Raw ADC results use factor 1, the .NET format "{0:n1}" (one decimal with
                        // group separators) and unit "ADC". Decimals is not set, so these rows
                        // keep any earlier value or the default of a new row.
                        case TestResultType.OfflineFMM: // From SPC model to save under Results  
                            curu.CURU_CurrentUserUnit_UnitFactor = 1;
                            curu.CURU_CurrentUserUnit_UnitPicture = "{0:n1}";
                            curu.CURU_CurrentUserUnit_Unit = "ADC";
                            break;
                        case TestResultType.OfflineGCode: // From SPC model to save under Results
                            curu.CURU_CurrentUserUnit_UnitFactor = 1;
                            curu.CURU_CurrentUserUnit_UnitPicture = "{0:n1}";
                            curu.CURU_CurrentUserUnit_Unit = "ADC";
                            break;
                        case TestResultType.ProfDepth:
                            // Length and energy use the preset's Decimals, while pressure,
                            // percentage, torque, custom and the default case use
                            // AccurateDecimals.
                            curu.CURU_CurrentUserUnit_UnitFactor = UnitLengthPreset.Factor;
                            curu.CURU_CurrentUserUnit_UnitPicture = UnitLengthPreset.Format;
                            curu.CURU_CurrentUserUnit_Unit = UnitLengthPreset.Unit;
                            curu.CURU_CurrentUserUnit_Decimals = (byte)UnitLengthPreset.Decimals;
                            break;
                        case TestResultType.Energy:
                            curu.CURU_CurrentUserUnit_UnitFactor = UnitEnergyPreset.Factor;
                            curu.CURU_CurrentUserUnit_UnitPicture = UnitEnergyPreset.Format;
                            curu.CURU_CurrentUserUnit_Unit = UnitEnergyPreset.Unit;
                            curu.CURU_CurrentUserUnit_Decimals = (byte)UnitEnergyPreset.Decimals;
                            break;
                        case TestResultType.EnergyHeelCal:
                            curu.CURU_CurrentUserUnit_UnitFactor = UnitEnergyPreset.Factor;
                            curu.CURU_CurrentUserUnit_UnitPicture = UnitEnergyPreset.Format;
                            curu.CURU_CurrentUserUnit_Unit = UnitEnergyPreset.Unit;
                            curu.CURU_CurrentUserUnit_Decimals = (byte)UnitEnergyPreset.Decimals;
                            break;
                        case TestResultType.Pressure:
                            curu.CURU_CurrentUserUnit_UnitFactor = UnitPressurePreset.Factor;
                            curu.CURU_CurrentUserUnit_UnitPicture = UnitPressurePreset.Format;
                            curu.CURU_CurrentUserUnit_Unit = UnitPressurePreset.Unit;
                            curu.CURU_CurrentUserUnit_Decimals = (byte)UnitPressurePreset.AccurateDecimals;
                            break;
                        case TestResultType.Percentage:
                            curu.CURU_CurrentUserUnit_UnitFactor = UnitPercentagePreset.Factor;
                            curu.CURU_CurrentUserUnit_UnitPicture = UnitPercentagePreset.Format;
                            curu.CURU_CurrentUserUnit_Unit = UnitPercentagePreset.Unit;
                            curu.CURU_CurrentUserUnit_Decimals = (byte)UnitPercentagePreset.AccurateDecimals;
                            break;
                        case TestResultType.Torque:
                            curu.CURU_CurrentUserUnit_UnitFactor = UnitTorquePreset.Factor;
                            curu.CURU_CurrentUserUnit_UnitPicture = UnitTorquePreset.Format;
                            curu.CURU_CurrentUserUnit_Unit = UnitTorquePreset.Unit;
                            curu.CURU_CurrentUserUnit_Decimals = (byte)UnitTorquePreset.AccurateDecimals;
                            break;
                        case TestResultType.Custom:
                            curu.CURU_CurrentUserUnit_UnitFactor = UnitCustomPreset.Factor;
                            curu.CURU_CurrentUserUnit_UnitPicture = UnitCustomPreset.Format;
                            curu.CURU_CurrentUserUnit_Unit = UnitCustomPreset.Unit;
                            curu.CURU_CurrentUserUnit_Decimals = (byte)UnitCustomPreset.AccurateDecimals;
                            break;
                        // Every result type not listed above, such as force results, takes the
                        // force preset.
                        default:
                            curu.CURU_CurrentUserUnit_UnitFactor = UnitForcePreset.Factor;
                            curu.CURU_CurrentUserUnit_UnitPicture = UnitForcePreset.Format;
                            curu.CURU_CurrentUserUnit_Unit = UnitForcePreset.Unit;
                            curu.CURU_CurrentUserUnit_Decimals = (byte)UnitForcePreset.AccurateDecimals;
                            break;
                    }
                }

                // A single save after the loop commits the new and updated rows of all result
                // types together.
                SavePendingChanges();
            }
        }
    }
}
