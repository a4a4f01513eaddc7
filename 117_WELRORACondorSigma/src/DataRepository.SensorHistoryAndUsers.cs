/*
 * Stores sensor-assembly calibration data in the database and reads it back, and finds, creates
 * and copies user rows. A sensor setting keeps its sensor assembly and calibration measurements as
 * XML turned into byte arrays. The readers rebuild CalibrationMeasurements or SensorAssembly
 * objects from those bytes and then take out the prelift count or the calibration method. History
 * rows are found by sensor serial number and ordered by history number, and deleting a history
 * first deletes the samples its measurements point to. Each direct use of _dataContext here runs
 * inside lock(syncObject), and changes are written through SavePendingChanges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Calibration;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

// ReSharper disable once CheckNamespace
namespace WELRORA.CondorSigma
{
    public partial class DataRepository : IDataRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Writes both objects to XML, turns the text into bytes and puts the bytes into the two
        /// SSET byte fields of the same instance it then returns; no SavePendingChanges call is
        /// made here, so the change is stored only when a later save runs.
        /// </summary>
        public SSET_SensorSetting SetCalibrationMeasurementsFromSensorSetting(SSET_SensorSetting sensor_setting, ISensorAssembly sensor_assembly, CalibrationMeasurements calibration_measurements)
        {
            var sensorassemblystring = XmlUtils.XmlWriteWithTypeInfo(@"SensorAssembly", sensor_assembly as IXmlSerializable);
            var calibrationobjectstring = XmlUtils.XmlWriteWithTypeInfo(@"CalibrationMeasurements", calibration_measurements);
            // StringToByteArray is paired with ByteArrayToString in the readers below, so the
            // stored bytes only read back as the XML written here while both conversions stay
            // matched.
            sensor_setting.SSET_SensorObject = sensorassemblystring.StringToByteArray();
            sensor_setting.SSET_CalibrationMeasurementObject = calibrationobjectstring.StringToByteArray();

            // The null-conditional with == true treats a missing tsDatabaseActivity as tracing
            // off, so logging never throws when no trace switch exists.
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                Utils45.OperatorLogSend(this, @"SetCalibrationMeasurementsFromSensorSetting");
            }
            return sensor_setting;
        }
        
        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "I dont care")]
        public CalibrationMeasurements GetCalibrationMeasurementsFromSensorSetting(SSET_SensorSetting sensor_setting)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            // The ! only silences the nullable warning, so sensor_setting must not be null or the
            // property read throws NullReferenceException.
            if (sensor_setting!.SSET_CalibrationMeasurementObject != null)
            {
                var calibrationObjectString = sensor_setting.SSET_CalibrationMeasurementObject.ByteArrayToString();
                if (tsDatabaseActivity?.TraceVerbose == true)
                {
                    Utils45.OperatorLogSend(this, @"GetCalibrationMeasurementsFromSensorSetting");
                }
                // The using blocks dispose the reader pair even though the method returns from
                // inside them.
                using (var stringreader = new StringReader(calibrationObjectString))
                using (var xmlreader = XmlReader.Create(stringreader))
                {
                    // The object is built with the current user and this repository before ReadXml
                    // fills it, so machineParameters must already be set.
                    CalibrationMeasurements cm = new CalibrationMeasurements(machineParameters!.CurrentUser, this);
                    cm.ReadXml(xmlreader);
                    return cm;
                }
            }
            return null;
        }

        /// <summary>
        /// The as cast gives null for any setting that is not an SSET_SensorSetting, and the callee
        /// then dereferences it, so callers must pass that concrete type.
        /// </summary>
        public CalibrationMeasurements GetSPCCalibrationMeasurementsFromSensorSetting(ISPCSensorSetting sensorSetting)
        {
            return GetCalibrationMeasurementsFromSensorSetting(sensorSetting as SSET_SensorSetting);
        }

        /// <summary>
        /// Returns true only when the method number is above zero, that method exists, its setting
        /// can be loaded, and the setting accepts the given assembly; any other case gives false,
        /// which makes SetMethodForSensorAssembly pick a new method.
        /// </summary>
        private bool ValidateSensorHistoryMethodSettings(SSET_SensorSetting sensorsetting, ISensorAssembly sensorassembly)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            if (sensorsetting != null)
            {
                // SSET_MethodNr is nullable, and a lifted comparison of null with 0 is false, so a
                // missing number and 0 both fall through to false.
                if (sensorsetting.SSET_MethodNr > 0)
                {
                    lock (syncObject)
                    {
                        IMethod oldmethodsetting = null;
                        METH_Methods oldmethod = GetMethodByNumber(sensorsetting.SSET_MethodNr.Value);
                        if (oldmethod != null)
                        {
                            oldmethodsetting = GetMethodSetting(oldmethod);
                        }
                        if (oldmethodsetting != null)
                        {
                            // This is a direct cast, so a method setting that does not implement
                            // IMethodRequiringBondTester throws InvalidCastException instead of
                            // returning false.
                            return ((IMethodRequiringBondTester)oldmethodsetting).IsSensorAssemblySuitable(sensorassembly);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A null form number counts as valid; a set number is valid only if TryGetFormNr finds
        /// that form; a null setting gives false.
        /// </summary>
        private bool ValidateSensorHistoryFormSettings(SSET_SensorSetting sensorsetting)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            if (sensorsetting != null)
            {
                if (sensorsetting.SSET_FormNr == null)
                {
                    return true;
                }
                lock (syncObject)
                {
                    var oldformsetting = TryGetFormNr(sensorsetting.SSET_FormNr.Value);
                    if (oldformsetting != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the stored form number, or 0 when the assembly has no setting or the setting has
        /// no form.
        /// </summary>
        public int GetFormNrForSensorAssembly(ISensorAssembly sensorassembly)
        {

            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                SSET_SensorSetting sensorsetting = null;
                sensorsetting = GetSensorSetting(sensorassembly);
                if (sensorsetting != null)
                {
                    if (sensorsetting.SSET_FormNr != null)
                    {
                        return sensorsetting.SSET_FormNr.Value;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Makes sure a valid assembly has a setting whose form and method are both usable; a null
        /// or invalid assembly leaves everything unchanged.
        /// </summary>
        public void SetMethodForSensorAssembly(ISensorAssembly sensorassembly)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            SSET_SensorSetting sensorsetting = null;

            if (sensorassembly != null && sensorassembly.IsValid())
            {
                lock (syncObject)
                {
                    sensorsetting = GetSensorSetting(sensorassembly);
                    if (sensorsetting != null)
                    {
                        // The form check runs before the method check, and each failed check
                        // clears SSET_CalibrationChange and saves on its own, so when both fail
                        // there are two saves.
                        if (!ValidateSensorHistoryFormSettings(sensorsetting))
                        {
                            sensorsetting.SSET_CalibrationChange = false;
                            sensorsetting.SSET_FormNr = null;
                            SavePendingChanges();
                        }

                        if (!ValidateSensorHistoryMethodSettings(sensorsetting, sensorassembly))
                        {
                            sensorsetting.SSET_CalibrationChange = false;
                            sensorsetting.SSET_MethodNr = GetFirstValidMethodforAssembly(sensorassembly, false);
                            SavePendingChanges();
                        }
                    }
                    else
                    {
                        // With no stored setting, a new one is built from fresh calibration
                        // measurements, given the first valid method and saved.
                        CalibrationMeasurements cm = new CalibrationMeasurements(machineParameters!.CurrentUser, this);

                        // default(CalibrationTypes) is the enum's zero value.
                        cm.InitCalibrationMeasurements(sensorassembly, default(CalibrationTypes), machineParameters.AvailableMethodTypes);
                        sensorsetting = AddSensorSetting(sensorassembly, cm);
                        sensorsetting.SSET_MethodNr = GetFirstValidMethodforAssembly(sensorassembly, false);
                        SavePendingChanges();
                    }

                }
            }
        }

        /// <summary>
        /// In grrMode the method comes from the stored calibration measurements; otherwise it is
        /// the method that SSET_MethodNr points to. Null is returned when the assembly is invalid,
        /// has no setting or the method is not found.
        /// </summary>
        public IMethod GetMethodForSensorAssembly(ISensorAssembly sensorassembly, bool grrMode)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            if (sensorassembly != null && sensorassembly.IsValid())
            {
                var sensorsetting = GetSensorSetting(sensorassembly);
                if (sensorsetting != null)
                {
                    if (grrMode)
                    {
                        return SetCalibrationMethodForSensorAssembly(sensorassembly);
                    }

                    lock (syncObject)
                    {
                        // The setting is read again inside the lock, so the method number used is
                        // the one current while the lock is held and not the one from the read
                        // above.
                        sensorsetting = GetSensorSetting(sensorassembly);
                        if (sensorsetting != null)
                        {
                            if (sensorsetting.SSET_MethodNr != null)
                            {
                                var method = TryGetMethodByNumber(sensorsetting.SSET_MethodNr.Value, true);
                                if (method != null)
                                {
                                    return GetMethodSetting(method);
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "I dont care")]
        public int GetNrOfPreliftsfromSensorSetting(ISensorAssembly sensorassembly)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            if (sensorassembly != null && sensorassembly.IsValid())
            {
                var sensorsetting = GetSensorSetting(sensorassembly);
                if (sensorsetting != null)
                {
                    var cm = GetCalibrationMeasurementsFromSensorSetting(sensorsetting);
                    if (cm != null)
                    {
                        return cm.nrofprelifts;
                    }
                }
            }
            return 1;
        }

        /// <summary>
        /// Only reads: it returns the calibrationmethod of the deserialized measurements, or null
        /// when there is no setting or no stored calibration object, and writes nothing.
        /// </summary>
        public IMethod SetCalibrationMethodForSensorAssembly(ISensorAssembly sensorassembly)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                IMethod method = null;
                SSET_SensorSetting sensorsetting = null;
                sensorsetting = GetSensorSetting(sensorassembly);
                if (sensorsetting != null)
                {
                    var cm = GetCalibrationMeasurementsFromSensorSetting(sensorsetting);
                    if (cm != null)
                    {
                        method = cm.calibrationmethod;
                    }
                }
                return method;
            }
        }

        /// <summary>
        /// Returns the highest SHIS_SensorHistoryNr for the sensor's serial number, or 0 when there
        /// is none or the assembly is invalid; for example, rows 4, 9 and 12 give 12.
        /// </summary>
        private int GetSensorHistoryNumber(ISensorAssembly sensorAssembly)
        {

            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            if (sensorAssembly.IsValid())
            {
                lock (syncObject)
                {
                    var shiss = _dataContext!.SHIS_SensorSettingHistory.Where(shis => shis.SHIS_SensorSerialNr == sensorAssembly.Sensor!.SerialNumber).OrderByDescending(shis => shis.SHIS_SensorHistoryNr).FirstOrDefault();
                    if (shiss != null)
                    {
                        return shiss.SHIS_SensorHistoryNr;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Sets the history row's calibration-change flag and saves; a null history returns without
        /// saving. The flag decides which rows GetCalibrationHistory returns and which rows the
        /// first query in GetPreviousCalibrationSensorHistoryNumber considers.
        /// </summary>
        public void SetCalibrationValueForSensorHistory(SHIS_SensorSettingHistory sensorHistory, bool value)
        {

            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                if (sensorHistory == null)
                {
                    return;
                }
                sensorHistory.SHIS_CalibrationChange = value;
                SavePendingChanges();
            }
        }


        /// <summary>
        /// Deletes each sample that a measurement of this history points to, then deletes the
        /// history row, and saves once at the end.
        /// </summary>
        public void DeleteSensoryHistory(SHIS_SensorSettingHistory sensorHistory)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            if (sensorHistory == null)
            {
                return;
            }
            lock (syncObject)
            {
                // The query is deferred, so Count() and the foreach each run it against the
                // database.
                var measvalues = _dataContext!.MEAS_Measurements.Where(meas => meas.MEAS_SensorHistoryNr == sensorHistory.SHIS_SensorHistoryNr);
                List<int> samplenumbers = new List<int>();
                if (measvalues != null)
                {
                    if (measvalues.Count() > 0)
                    {
                        foreach (var meas in measvalues)
                        {
                            // Contains keeps the list free of repeats; for example, measurements
                            // with sample numbers 5, 5 and 7 give the list 5, 7, so each sample is
                            // deleted once.
                            if (!samplenumbers.Contains(meas.MEAS_SampleNr))
                            {
                                samplenumbers.Add(meas.MEAS_SampleNr);
                            }
                        }
                    }
                }
                measvalues = null;

                if (samplenumbers.Count > 0)
                {
                    foreach (var samplenr in samplenumbers)
                    {
                        // A sample number with no matching sample is skipped.
                        var sample = TryGetSampleFromNr(samplenr);
                        if (sample != null)
                        {
                            DeleteSample(sample);
                        }
                    }
                }

                _dataContext.DeleteObject(sensorHistory);
                SavePendingChanges();
            }
        }

        /// <summary>
        /// Returns the sensor's calibration-change rows in ascending history order, or an empty
        /// list; ToList runs the query while the lock is still held.
        /// </summary>
        public List<SHIS_SensorSettingHistory> GetCalibrationHistory(ISensorAssembly sensorAssembly)
        {

            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                return _dataContext!.SHIS_SensorSettingHistory.Where(shis => (shis.SHIS_SensorSerialNr == sensorAssembly.Sensor!.SerialNumber)
                    && (shis.SHIS_CalibrationChange == true)).OrderBy(shis => shis.SHIS_SensorHistoryNr).ToList();
            }
        }

        /// <summary>
        /// Returns the second-newest history number. The calibration-change rows are tried first;
        /// when there are fewer than two, all rows for the sensor are used; when that also gives
        /// fewer than two, the result is 0. For example, calibration rows 15, 8 and 3 give 8; a
        /// single calibration row 15 with all rows 15, 10 and 3 gives 10.
        /// </summary>
        public int GetPreviousCalibrationSensorHistoryNumber(ISensorAssembly sensorAssembly)
        {

            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                if (sensorAssembly.IsValid())
                {
                    var shiss = _dataContext!.SHIS_SensorSettingHistory.Where(shis => (shis.SHIS_SensorSerialNr == sensorAssembly.Sensor!.SerialNumber) && (shis.SHIS_CalibrationChange == true)).OrderByDescending(shis => shis.SHIS_SensorHistoryNr);
                    if (shiss != null)
                    {
                        if (shiss.Count() > 1)
                        {
                            // After the descending sort, ElementAt(1) is the row just before the
                            // newest one.
                            var sensor = shiss.ToList().ElementAt<SHIS_SensorSettingHistory>(1);
                            if (sensor != null)
                            {
                                return sensor.SHIS_SensorHistoryNr;
                            }
                            return 0;
                        }
                    }
                    var shiss2 = _dataContext!.SHIS_SensorSettingHistory.Where(shis => shis.SHIS_SensorSerialNr == sensorAssembly.Sensor!.SerialNumber).OrderByDescending(shis => shis.SHIS_SensorHistoryNr);
                    if (shiss2 != null)
                    {
                        if (shiss2.Count() > 1)
                        {
                            var sensor = shiss2.ToList().ElementAt<SHIS_SensorSettingHistory>(1);
                            if (sensor != null)
                            {
                                return sensor.SHIS_SensorHistoryNr;
                            }
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Finds the history row by number and rebuilds its stored sensor object as a new
        /// SensorAssembly; returns null when the number is not found.
        /// </summary>
        public ISensorAssembly GetSensorAssemblyFromHistory(int historynr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                var sensorhistory = _dataContext!.SHIS_SensorSettingHistory.FirstOrDefault(shis => shis.SHIS_SensorHistoryNr == historynr);
                if (sensorhistory != null)
                {
                    using (var stringreader = new StringReader(sensorhistory.SHIS_SensorObject.ByteArrayToString()))
                    using (var xmlreader = XmlReader.Create(stringreader))
                    {
                        SensorAssembly sensorAssembly = new SensorAssembly();
                        sensorAssembly.ReadXml(xmlreader);
                        return sensorAssembly;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Does the same XML rebuild as the sensor-setting reader but from the history's
        /// CalibrationMeasurements bytes, with no lock and no tracing; sensorHistory must not be
        /// null.
        /// </summary>
        public CalibrationMeasurements GetCalibrationMeasurementsFromSensorHistory(ISPCSensorHistory sensorHistory)
        {
            if (sensorHistory.CalibrationMeasurements != null)
            {
                using (var stringreader = new StringReader(sensorHistory.CalibrationMeasurements.ByteArrayToString()))
                using (var xmlreader = XmlReader.Create(stringreader))
                {
                    CalibrationMeasurements calibrationmeasurements = new CalibrationMeasurements(machineParameters!.CurrentUser, this);
                    calibrationmeasurements.ReadXml(xmlreader);
                    return calibrationmeasurements;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the calibration method stored in the history row's measurements, or null when
        /// the row is not found or has no measurements; SHIS rows are passed directly as
        /// ISPCSensorHistory.
        /// </summary>
        public IMethod GetMethodSettingFromSensorHistory(int historynr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                var sensorhistory = _dataContext!.SHIS_SensorSettingHistory.FirstOrDefault(shis => shis.SHIS_SensorHistoryNr == historynr);
                if (sensorhistory != null)
                {
                    var cm = GetCalibrationMeasurementsFromSensorHistory(sensorhistory);
                    if (cm != null)
                    {
                        return cm.calibrationmethod;
                    }
                }
                return null;
            }
        }


        /// <summary>
        /// Returns null both when the number is not found and when the query throws, because the
        /// exception goes to HandleException and is not passed on.
        /// </summary>
        public ISPCSensorHistory TryGetSensorHistoryFromNumber(int historynr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                try
                {
                    return _dataContext!.SHIS_SensorSettingHistory.FirstOrDefault(shis => shis.SHIS_SensorHistoryNr == historynr);
                }
                catch (Exception e)
                {
                    e.HandleException();
                }
                return null;
            }
        }

        /// <summary>
        /// Converts the first user row with User_Users2User. An empty table throws
        /// CollectedDatabaseFunctionsException with MustBePopulatedWithUsers, and an
        /// EntityException is wrapped as ConnectionStringProblems.
        /// </summary>
        public User GetFirstUser()
        {

            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                try
                {
                    var user = _dataContext!.USER_Users.FirstOrDefault();
                    if (user == null)
                    {
                        throw new CollectedDatabaseFunctionsException("The database should first be populated with users",
                                                                      ApplicationErrorsDb.MustBePopulatedWithUsers);
                    }
                    return User_Users2User(user);
                }
                catch (System.Data.EntityException e)
                {
                    throw new CollectedDatabaseFunctionsException("Database problem (incorrect connection string in app.config?)",
                                                                  ApplicationErrorsDb.ConnectionStringProblems, e);

                }
            }
        }

        /// <summary>
        /// Gets current maximum value for the User, if there are no Users return 0
        /// if there aren't any users...return 0
        /// </summary>
        private int GetMaximumUserNr()
        {

            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // The projection is deferred, so Any and Max each run a query; for example, user
                // numbers 1, 2 and 5 give 5, which InsertorCopyUser turns into the name "User 6".
                var users = _dataContext!.USER_Users.Select(user => user.USER_UserNr);
                if (users == null || !users.Any())
                {
                    return 0;
                }
                else
                {
                    return users.Max();
                }
            }
        }

        /// <summary>
        /// Converts the row under the lock and does no null check of its own.
        /// </summary>
        public User GetUserSetting(USER_Users user)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                return User_Users2User(user);
            }
        }

        /// <summary>
        /// Replaces any user with the same name: the old row is deleted first
        /// (UserNotFoundExeption, raised when there is none, is ignored), then a new row is added
        /// and saved.
        /// </summary>
        private void InsertUser(User user)
        {
            try
            {
                DeleteUserByName(user.Name);
            }
            catch (UserNotFoundExeption)
            {
                //do nothing 
            }

            USER_Users newUser = new USER_Users()
            {
                USER_UserName = user.Name,
                USER_UserGroupNr = (byte)UserLevelToUserGroupNr(user.OperatorLevel),
                USER_UserSettings = serializeUser(user)
            };
            lock (syncObject)
            {
                _dataContext!.AddObject(@"USER_Users", newUser);
                SavePendingChanges();
            }
        }

        /// <summary>
        /// Matches the level by its enum name against the group names, so a group named exactly
        /// like the level's ToString() text is required.
        /// </summary>
        private int UserLevelToUserGroupNr(EnOperatorLevel level)
        {
            return GetUserGroupByUserGroupName(level.ToString());
        }

        private int GetUserGroupByUserGroupName(string userGroupName)
        {
            lock (syncObject)
            {
                // All groups are loaded and compared in memory with exact, case-sensitive
                // equality; when names repeat, the first group in the loaded order wins.
                foreach (var group in _dataContext!.UGRP_UserGroups.ToList())
                {
                    if (group.UGRP_UserGroupName == userGroupName)
                    {
                        return group.UGRP_UserGroupNr;
                    }
                }
            }
            throw new UserGroupNotFoundExeption("No user group named '" + userGroupName + "' found");
        }

        /// <summary>
        /// Makes a copy of an existing user with a new name - if one exists in the database - then it's a copy
        /// otherwise, it save the current setting with the new user name
        /// </summary>
        /// <param name="sel_user"> if not null </param>
        public USER_Users InsertorCopyUser(USER_Users sel_user)
        {
            // Returns the saved row, or null when any step throws, because the exception goes to
            // HandleException.
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            USER_Users mynewuser = new USER_Users();

            try
            {
                // USER_UserNr 0 marks a row not yet stored. The passed object itself is reused,
                // named from the highest user number plus one (highest 7 gives "User 8"), put into
                // the first user group or no group, and filled from a new default User.
                if (sel_user.USER_UserNr == 0)
                {
                    mynewuser = sel_user;
                    mynewuser.USER_UserName = "User " + (GetMaximumUserNr() + 1).ToString();
                    User newusersetting = new User() { Name = mynewuser.USER_UserName };
                    UGRP_UserGroups operator_group = GetFirstUserGroup();
                    mynewuser.USER_UserGroupNr = null;
                    if (operator_group != null)
                    {
                        mynewuser.USER_UserGroupNr = operator_group.UGRP_UserGroupNr;
                    }
                    UserCopyFromSetting(mynewuser, newusersetting);
                }
                else
                {
                    // A stored user gets a new row named with " copy" added, in the same group,
                    // with settings copied from the original under the new name; when
                    // GetUserSetting returns null, no settings are copied.
                    mynewuser.USER_UserName = sel_user.USER_UserName + " copy";
                    mynewuser.USER_UserGroupNr = sel_user.USER_UserGroupNr;
                    var oldusersetting = GetUserSetting(sel_user);
                    if (oldusersetting != null)
                    {
                        oldusersetting.Name = mynewuser.USER_UserName;
                        UserCopyFromSetting(mynewuser, oldusersetting);
                    }
                }
                lock (syncObject)
                {
                    _dataContext!.AddObject(@"USER_Users", mynewuser);
                    SavePendingChanges();
                }
                return mynewuser;
            }
            catch (Exception e)
            {
                e.HandleException();
            }
            return null;
        }

        /// <summary>
        /// Returns the first user whose name matches exactly, or null when there is none or the
        /// query throws.
        /// </summary>
        public USER_Users TryGetUserFromUserName(string username)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                try
                {
                    return _dataContext!.USER_Users.Where(user => user.USER_UserName == username).FirstOrDefault();
                }
                catch (Exception e)
                {
                    e.HandleException();
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the user with this number, or null when there is none or the query throws.
        /// </summary>
        public USER_Users TryGetUserFromUserNr(int usernr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                try
                {
                    return _dataContext!.USER_Users.Where(user => user.USER_UserNr == usernr).FirstOrDefault();
                }
                catch (Exception e)
                {
                    e.HandleException();
                }
                return null;
            }
        }

    }
}
