using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using WELRORA.ResultCodesCore;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
#if DATABASE
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using System;
using System.Data;
using System.Data.Entity.Core.Objects;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
	internal partial class LINQtoEntities : ITesterRepository
	{
		#region Additional Trace Methods

		/// <summary>
		/// Gets the last instance number, of the meaurement table with the given sample Nr
		/// </summary>
		/// <param name="sampleNr">The sample Nr</param>
		/// <returns>The last instance number, or 0 if there are no measurements with the given sample number</returns>
		public int GetLastMeasurementNr( int sampleNr )
		{
			if ( tsDatabaseActivity.TraceVerbose )
				LogSend( Utils45.GetNameOfCallingFunction() );

			lock ( syncObject )
			{
				var nrs =
					from measurement in database.MEAS_Measurements
					where measurement.MEAS_SampleNr == sampleNr
					select measurement.MEAS_MeasurementNr;

				if ( nrs.Count() > 0 )
					return nrs.Max();

				return 0;
			}
		}

		#endregion Additional Trace Methods
		#region Methods

		/// <summary>
		/// Stores the given methods when the methods table is empty; otherwise updates the existing methods with the same name when requested.
		/// </summary>
		private void PopulateMethods( IEnumerable<IMethod> methods, bool updateIfNotEmpty )
		{
			if ( tsDatabaseActivity.TraceVerbose )
				LogSend( Utils45.GetNameOfCallingFunction() );

			lock ( syncObject )
			{
				if ( GetMethodsCount() == 0 )
				{
					this.MethodsSave( methods );
				}
				else
				{
					if ( updateIfNotEmpty )
					{
						foreach ( METH_Methods methodDbo in database.METH_Methods.ToList() )
						{
							foreach ( IMethod method in methods )
							{
								if ( methodDbo.METH_MethodName == method.Name )
								{
									Trace.WriteLine( string.Format( "Updating '{0}', method.Nr = {1}, dbo.METH_MethodNr = {2}", method.Name, method.Nr, methodDbo.METH_MethodNr ) );
									this.MethodUpdate( methodDbo, method );
									break;
								}
							}
						}

						this.SavePendingChanges();
					}
				}
			}
		}

		private static bool MethodIsInDatabase( IEnumerable<METH_Methods> methodsInDatabase, IMethod method )
		{
			foreach ( METH_Methods methodInDatabase in methodsInDatabase )
			{
				if ( methodInDatabase.METH_MethodName == method.Name )
				{
					return true;
				}
			}
			return false;
		}

		private void AddNewMethods( IEnumerable<IMethod> methods )
		{
			Trace.WriteLine(
				Utils.GetFunctionCallDescription(
					this,
					Utils45.GetNameOfCallingFunction()
					)
				);

			lock ( syncObject )
			{
				int methodsAdded = 0;
				List<METH_Methods> methodsInDatabase =  database.METH_Methods.ToList();
				foreach ( IMethod method in methods )
				{
					if ( !MethodIsInDatabase( methodsInDatabase, method ) )
					{
						Utils.ReportProgress( string.Format( "Adding method '{0}'", method.Name ) );
						this.MethodSaveWithoutCommit( method );
						methodsAdded++;
					}
				}
				this.SavePendingChanges();
				Utils.ReportProgress( string.Format( "Added {0} methods to the database", methodsAdded ) );
			}
		}

		private METH_Methods MethodSaveWithoutCommit( IMethod method )
		{
			if ( tsDatabaseActivity.TraceVerbose )
				LogSend( Utils45.GetNameOfCallingFunction() );

			lock ( syncObject )
			{
				METH_Methods dbo = new METH_Methods();
				MethodCopyFromSetting( dbo, method );
				database.AddObject( "METH_Methods", dbo );
				return dbo;
			}
		}

		private void MethodsSave( IEnumerable<IMethod> methods )
		{
			if ( tsDatabaseActivity.TraceVerbose )
				Trace.WriteLine( string.Format( "{0}.{1}()", GetType().Name, "MethodSave" ) );

			lock ( syncObject )
			{
				foreach ( IMethod method in methods )
					this.MethodSaveWithoutCommit( method );
				this.SavePendingChanges( );
			}
		}

		/// <summary>
		/// Gets the highest sensor history number stored for the serial number of the sensor in the given sensor assembly.
		/// </summary>
		/// <param name="sensorAssembly">The sensor assembly</param>
		/// <returns>The highest history number, or 0 if there is none</returns>
		private int SensorGetHistoryNumber( ISensorAssembly sensorAssembly )
		{
			if ( tsDatabaseActivity.TraceVerbose )
				LogSend( Utils45.GetNameOfCallingFunction() );

			lock ( syncObject )
			{
				if ( sensorAssembly != null && sensorAssembly.Sensor != null )
				{
					var sensorNrs =
						from sensor in database.SHIS_SensorSettingHistory
						where sensor.SHIS_SensorSerialNr == sensorAssembly.Sensor.SerialNumber
						select sensor.SHIS_SensorHistoryNr;
					if ( sensorNrs.Count() > 0 )
						return sensorNrs.Max();
				}
				return 0;
			}
		}

		#region Operators

		private void PopulateUsers()
		{
			lock ( syncObject )
			{
				UserInterfaceAuthorisations authorisations = new UserInterfaceAuthorisations();
				if ( GetUserGroupCount() == 0 && GetUsersCount() == 0 )
				{
					List<User> sampleOperators = ExampleData.GetSampleOperators();
					List<User> sampleEngineers = ExampleData.GetSampleEngineers();
					List<User> sampleSupervisors = ExampleData.GetSampleSupervisors();

					UGRP_UserGroups dboUserGroupOperator = new UGRP_UserGroups();
					dboUserGroupOperator.UGRP_UserGroupName = EnOperatorLevel.Operator.ToString();
					database.AddObject( "UGRP_UserGroups", dboUserGroupOperator );
					authorisations.Level = EnOperatorLevel.Operator;
					this.SetUserGroupAuthorisations( dboUserGroupOperator, authorisations );
					this.SavePendingChanges();
					this.SaveUsers( sampleOperators, dboUserGroupOperator.UGRP_UserGroupNr );

					UGRP_UserGroups dboUserGroupEngineer = new UGRP_UserGroups();
					dboUserGroupEngineer.UGRP_UserGroupName = EnOperatorLevel.Engineer.ToString();
					database.AddObject( "UGRP_UserGroups", dboUserGroupEngineer );
					authorisations.Level = EnOperatorLevel.Engineer;
					this.SetUserGroupAuthorisations( dboUserGroupEngineer, authorisations );
					this.SavePendingChanges();
					this.SaveUsers( sampleEngineers, dboUserGroupEngineer.UGRP_UserGroupNr );

					UGRP_UserGroups dboUserGroupSupervisor = new UGRP_UserGroups();
					dboUserGroupSupervisor.UGRP_UserGroupName = EnOperatorLevel.Supervisor.ToString();
					database.AddObject( "UGRP_UserGroups", dboUserGroupSupervisor );
					authorisations.Level = EnOperatorLevel.Supervisor;
					this.SetUserGroupAuthorisations( dboUserGroupSupervisor, authorisations );
					this.SavePendingChanges();
					this.SaveUsers( sampleSupervisors, dboUserGroupSupervisor.UGRP_UserGroupNr );
				}
			}
		}

		public void SaveUsers( IEnumerable<User> users, byte groupNr )
		{
			Utils45.LogFunctionCall( this );
			lock ( syncObject )
			{
				foreach ( User user in users )
				{
					try
					{
						USER_Users dbo = new USER_Users();
						dbo.USER_UserName = user.Name;
						dbo.USER_UserGroupNr = groupNr;

						var sb = new System.Text.StringBuilder();
						using ( XmlWriter writer = XmlWriter.Create( sb, Utils.MyXmlWriterSettings ) )
						{
							writer.WriteStartElement( "User" );
							user.WriteXml( writer );
							writer.WriteEndElement();
						}
						string value = sb.ToString();
						dbo.USER_UserSettings = Utils.StringToByteArray( value );

						database.AddObject( "USER_Users", dbo );
					}
					catch ( System.Globalization.CultureNotFoundException ex)
					{
						Utils.HandleException( ex );
					}
				}
				this.SavePendingChanges( );
			}
		}

		private int UserGetHistoryNumber( User user )
		{
			if ( tsDatabaseActivity.TraceVerbose )
				LogSend( Utils45.GetNameOfCallingFunction() );

			lock ( syncObject )
			{
				var nrs =
					from history in database.UHIS_UserHistory
					where history.UHIS_UserName == user.Name
					select history.UHIS_UserHistoryNr;
				if ( nrs.Count() > 0 )
					return nrs.Max();
				return 0;
			}
		}

		#region Conversion between DBO's and business objects

		private User User_Users2User( USER_Users dboUser )
		{
			using ( StringReader stringReader = new StringReader( Utils.ByteArrayToString( dboUser.USER_UserSettings ) ) )
			{
				using ( XmlReader reader = XmlReader.Create( stringReader ) )
				{
					User user = new User();
					user.ReadXml( reader );
					return user;
				}
			}
		}

		#endregion Conversion between DBO's and business objects

		#endregion Operators

		#region Result Code Groups

		private void PopulateResultCodeGroups( string directory )
		{
			lock ( syncObject )
			{
				if ( GetResultCodeGroupCount() == 0 )
				{
					var sampleResultCodeGroup = WELRORA.ResultCodesCore.ExampleData.GenerateSampleResultCodeGroup();
					this.Save( sampleResultCodeGroup );
				}

				this.GenerateResultCodeImages( directory );
			}
		}

		private void Save( IEnumerable<ResultCodeGroup> resultCodeGroups )
		{
			Trace.WriteLine( string.Format( "{0}.SaveResultCodeGroups()", GetType().Name ) );

			lock ( syncObject )
			{
				foreach ( ResultCodeGroup resultCodeGroup in resultCodeGroups )
				{
					RCGR_ResultcodeGroups dbo = new RCGR_ResultcodeGroups();
					dbo.RCGR_ResultcodeGroupDescription = resultCodeGroup.Description;

					database.AddObject( "RCGR_ResultcodeGroups", dbo );
					this.SavePendingChanges( );
					if ( resultCodeGroup.ResultCodes != null )
					{
						Trace.WriteLine( string.Format( "{0}.SaveResultCodes('{1}')", GetType().Name, resultCodeGroup.Description ) );
						foreach ( ResultCode resultcode in resultCodeGroup.ResultCodes )
						{
							RCOD_Resultcodes dboResultCode = new RCOD_Resultcodes();
							dboResultCode.RCOD_ResultcodeNr = ( byte )resultcode.IndexResultCode;
							dboResultCode.RCOD_ResultcodeDescription = resultcode.Description;
							dboResultCode.RCOD_ResultcodePercentage = resultcode.UsePercentage;
							dboResultCode.RCOD_ResultcodeAction = ( byte )resultcode.FailCode;
							dboResultCode.RCOD_ResultcodeGroupNr = dbo.RCGR_ResultcodeGroupNr;
							database.AddObject( "RCOD_Resultcodes", dboResultCode );
						}
						this.SavePendingChanges();
					}
				}
			}
		}

		private void GenerateResultCodeImages( string directory )
		{
			ResultCode.ImageDirectory = directory;
			if ( Utils.GetNrOfFiles( directory ) > 0 )
			{
				string[] fileNames = Directory.GetFiles( directory );
				foreach ( var fileName in fileNames )
				{
					string absoluteFileName = Path.Combine( directory, fileName );
					try
					{
						File.SetAttributes( absoluteFileName, FileAttributes.Normal );
						File.Delete( absoluteFileName );
					}
					catch ( Exception ex)
					{
						Utils.HandleException( ex );
					}
				}
			}

			ResultCodeGroup.SaveStockImages( this.GetResultCodeGroupsSettings(), directory );
		}

		public List<ResultCodeGroup> GetResultCodeGroupsSettings()
		{
			Trace.WriteLine( string.Format( "{0}.{1}", GetType().Name, Utils45.GetNameOfCallingFunction() ) );

			lock ( syncObject )
			{
				var resultCodeGroups = new List<ResultCodeGroup>();
				foreach ( RCGR_ResultcodeGroups dboResultCodegroup in this.database.RCGR_ResultcodeGroups )
				{
					ResultCodeGroup resultCodeGroup = new ResultCodeGroup();
					resultCodeGroup.Description = dboResultCodegroup.RCGR_ResultcodeGroupDescription;
					resultCodeGroup.IndexResultCodeGroup = dboResultCodegroup.RCGR_ResultcodeGroupNr;
					resultCodeGroup.ResultCodes = new List<ResultCode>();
					if ( dboResultCodegroup.RCOD_Resultcodes != null )
					{
						foreach ( RCOD_Resultcodes dboResultCode in dboResultCodegroup.RCOD_Resultcodes )
						{
							ResultCode resultCode = new ResultCode();
							resultCode.IndexResultCode = dboResultCode.RCOD_ResultcodeNr;
							resultCode.Description = dboResultCode.RCOD_ResultcodeDescription;
							resultCode.UsePercentage = dboResultCode.RCOD_ResultcodePercentage;
							resultCode.FailCode = ( ENResultCodeActions )dboResultCode.RCOD_ResultcodeAction;
							resultCode.IndexResultCodeGroup = dboResultCode.RCOD_ResultcodeGroupNr;

							resultCodeGroup.ResultCodes.Add( resultCode );
						}
					}
					resultCodeGroups.Add( resultCodeGroup );
				}
				return resultCodeGroups;
			}
		}

		#endregion Result Code Groups
		#region Tester

		[SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Should be caught and show somewhere." )]
		private void PopulateTesters( ITester tester )
		{
			if ( tsDatabaseActivity.TraceVerbose )
				LogSend( Utils45.GetNameOfCallingFunction() );

			if ( GetTesterSettingCount() == 0 )
			{
				this.TesterSave( tester );
			}
		}

		public void TesterSave( ITester tester )
		{
			Trace.WriteLine( string.Format( "{0}.TesterSave()", GetType().Name ) );

			lock ( syncObject )
			{
                string value = XmlUtils.XmlWriteWithTypeInfo("Tester", tester as System.Xml.Serialization.IXmlSerializable);

				if ( tester.SerialNumber == null )
					throw new CollectedDatabaseFunctionsException( "Before storing the tester into the database, it should be configured (assigned with a serial number etc.)" );
				this.CheckVersionAndThrow();
				TSET_TesterSetting dbo = this.database.TSET_TesterSetting.Where( tset => tset.TSET_TesterSerialNr == tester.SerialNumber ).FirstOrDefault();
				if ( dbo == null )
				{
					dbo = new TSET_TesterSetting();
					dbo.TSET_TesterSerialNr = tester.SerialNumber;
					dbo.TSET_TesterObject = Utils.StringToByteArray( value );

					database.AddObject( "TSET_TesterSetting", dbo );
                    this.SavePendingChanges( );
				}
				else
				{
					dbo.TSET_TesterSerialNr = tester.SerialNumber;
					dbo.TSET_TesterObject = Utils.StringToByteArray( value );

					this.SavePendingChanges();
				}
			}
		}

		private ITester GetTester()
		{
			if ( tsDatabaseActivity.TraceVerbose )
				LogSend( Utils45.GetNameOfCallingFunction() );

			lock ( syncObject )
			{
				List<TSET_TesterSetting> settings = null;
				settings = this.database.TSET_TesterSetting.ToList();
				if ( settings == null )
					return null;
				if ( settings.Count == 0 )
					return null;

				using ( StringReader stringReader = new StringReader( Utils.ByteArrayToString( settings[ settings.Count - 1 ].TSET_TesterObject ) ) )
				{
					using ( XmlReader reader = XmlReader.Create( stringReader ) )
					{
						return xmlDeserializationSupport.ReadTester( reader );
					}
				}
			}
		}

		public ITester GetTesterFromHistory( int historynr )
		{
			if ( tsDatabaseActivity.TraceVerbose )
				LogSend( Utils45.GetNameOfCallingFunction() );

			lock ( syncObject )
			{
				THIS_TesterSettingHistory dboHistory = this.database.THIS_TesterSettingHistory.Where( history => history.THIS_TesterHistoryNr == historynr ).FirstOrDefault();
				if ( dboHistory != null )
				{
					using ( StringReader stringReader = new StringReader( Utils.ByteArrayToString( dboHistory.THIS_TesterObject ) ) )
					{
						using ( XmlReader reader = XmlReader.Create( stringReader ) )
						{
							return xmlDeserializationSupport.ReadTester( reader );
						}
					}
				}
			}
			return null;
		}

		public int? TryGetTesterSettingNrFromSerialNr( string serialNumber )
		{
			lock ( syncObject )
			{
				TSET_TesterSetting tsetLast = this.database.TSET_TesterSetting.Where( tset => tset.TSET_TesterSerialNr == serialNumber ).FirstOrDefault();
				if ( tsetLast != null )
				{
					return tsetLast.TSET_TesterSettingNr;
				}
			}
			return null;
		}

        public TSET_TesterSetting TryGetTesterSettingFromSerialNr(string serialNumber)
        {
            lock (syncObject)
            {
                return this.database.TSET_TesterSetting.Where(tset => tset.TSET_TesterSerialNr == serialNumber).FirstOrDefault();
            }
        }
        
        public List<TSET_TesterSetting> GetAllTesters()
        {
            lock (syncObject)
            {
                return this.database.TSET_TesterSetting.ToList();
            }
        }
                


		private int TesterGetHistoryNumber( ITester tester )
		{
			if ( tsDatabaseActivity.TraceVerbose )
				LogSend( Utils45.GetNameOfCallingFunction() );

			lock ( syncObject )
			{
				var nrs =
					from history in database.THIS_TesterSettingHistory
					where history.THIS_TesterSerialNr == tester.SerialNumber
					select history.THIS_TesterHistoryNr;
				if ( nrs.Count() > 0 )
					return nrs.Max();
				return 0;
			}
		}

		public int GetLatestTesterHistoryNumber()
		{
			if ( tsDatabaseActivity.TraceVerbose )
				LogSend( Utils45.GetNameOfCallingFunction() );

			lock ( syncObject )
			{
				var nrs =
					from history in database.THIS_TesterSettingHistory
					select history.THIS_TesterHistoryNr;
				if ( nrs.Count() > 0 )
					return nrs.Max();

				return 0;
			}
		}

		#endregion Tester
		#region Database information

		private int GetMethodsCount()
		{
			if ( tsDatabaseActivity.TraceVerbose )
				LogSend( Utils45.GetNameOfCallingFunction() );

			lock ( syncObject )
			{
				var methodsCount = database.METH_Methods;
				if ( methodsCount == null )
					return 0;
				return methodsCount.Count();
			}
		}

		private int GetResultCodeGroupCount()
		{
			if ( tsDatabaseActivity.TraceVerbose )
				LogSend( Utils45.GetNameOfCallingFunction() );

			lock ( syncObject )
			{
				var resultCodesGroupCount = database.RCGR_ResultcodeGroups;
				if ( resultCodesGroupCount == null )
					return 0;
				return resultCodesGroupCount.Count();
			}
		}

		private int GetSampleCount()
		{
			if ( tsDatabaseActivity.TraceVerbose )
				LogSend( Utils45.GetNameOfCallingFunction() );

			lock ( syncObject )
			{
				var sampleCount = database.SAMP_Samples;
				if ( sampleCount == null )
					return 0;
				return sampleCount.Count();
			}
		}


		private int GetTesterSettingCount()
		{
			if ( tsDatabaseActivity.TraceVerbose )
				LogSend( Utils45.GetNameOfCallingFunction() );

			lock ( syncObject )
			{
				var testerSettingsCount = database.TSET_TesterSetting;
				if ( testerSettingsCount == null )
					return 0;
				return testerSettingsCount.Count();
			}
		}

		private int GetUsersCount()
		{
			if ( tsDatabaseActivity.TraceVerbose )
				LogSend( Utils45.GetNameOfCallingFunction() );

			lock ( syncObject )
			{
				var usersCount = database.USER_Users;
				if ( usersCount == null )
					return 0;
				return usersCount.Count();
			}
		}

		private int GetUserGroupCount()
		{
			if ( tsDatabaseActivity.TraceVerbose )
				LogSend( Utils45.GetNameOfCallingFunction() );

			lock ( syncObject )
			{
				var userGroupsCount = database.UGRP_UserGroups;
				if ( userGroupsCount == null )
					return 0;
				return userGroupsCount.Count();
			}
		}

		#endregion Database information
		#endregion Methods
		#region INotifyPropertyChanged
		// This method is called by the Set accessor of each property.
		// The CallerMemberName attribute that is applied to the optional propertyName
		// parameter causes the property name of the caller to be substituted as an argument.
		protected void OnPropertyChanged( [System.Runtime.CompilerServices.CallerMemberName] string name = "" )
		{
			if ( PropertyChanged != null ) PropertyChanged( this, new System.ComponentModel.PropertyChangedEventArgs( name ) );
		}
		#endregion
		#region Destructor Dispose

		protected virtual void Dispose( bool disposing )
		{
			if ( !_disposed )
			{
				if ( disposing )
				{
					if ( this.database != null )
					{
						try
						{
							this.SavePendingChanges();
						}
						catch ( CollectedDatabaseFunctionsException ex)
						{
							Utils.HandleExpectedException( ex );
						}
						this.database.Dispose();
						this.database = null;
					}
					_disposed = true;
				}
			}
		}

		#endregion Destructor Dispose
	}
}
#endif
