/*
 * Manages the schema of the SQL Server database behind this repository and moves automation
 * recipes between databases as files. Database creation, deletion, version checks and step-by-step
 * upgrades all use the shared `database` context and the target schema version 46, and most of
 * them hold `syncObject` so that they cannot run alongside other repository calls. Export gathers
 * an automation's row, its sample definitions and their methods into an `AutomationHelper` and
 * writes it to a file. Import reads such a file and inserts copies under a new automation number,
 * saving after each insert so that new keys are available to later rows. Barcode and name lookups
 * then resolve one automation, or throw when there are none or several.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Data.Entity;
using System.Data;
using System.Data.SqlClient;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using WELRORA.SPCDatabase;
using System.Data.Entity.Core.Objects;
using System.Data.Objects;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using MethodSetting = WELRORA.SigmaInterfaces.MethodSetting;
using AutomationModel;
using WpfChart = Syncfusion.Windows.Chart;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Statistics;

namespace WELRORA.CondorSigma
{
	internal partial class LINQtoEntities : ITesterRepository, IDisposable, INotifyPropertyChanged
	{
		#region properties (general)

		/// <summary>
		/// Reads the MaxLength facet of a string property from the conceptual (CSpace) model,
		/// matching the entity only by its type's short Name. Returns 0 when no string property
		/// matches or when the lookup throws. A facet value that is not an int is treated as
		/// unbounded and returns int.MaxValue.
		/// </summary>
		public int GetMaxLength(Type entityType, string columnName)
		{
			// Each public entry point writes a "> LINQtoEntities.<caller>" trace line, but only
			// when verbose database tracing is switched on.
			if (tsDatabaseActivity.TraceVerbose) LogSend(Utils45.GetNameOfCallingFunction(MethodInfo.GetCurrentMethod().Name));

            // Every access to the shared context is serialized on syncObject; the other database
            // methods in this class take the same lock.
            lock (syncObject)
			{
				int res = 0;
				try
				{
					var result =
						(from meta in database.MetadataWorkspace.GetItems(DataSpace.CSpace)
						where meta.BuiltInTypeKind == BuiltInTypeKind.EntityType && (meta as EntityType).Name == entityType.Name
						from property in (meta as EntityType).Properties
						where property.Name == columnName && property.TypeUsage.EdmType.Name == "String"
						select property.TypeUsage.Facets["MaxLength"].Value);
					if (result.Count() > 0)
					{
						object ret = result.FirstOrDefault();
						if (ret != null)
						{
							if (ret.GetType() == typeof(int))
							{
								res = Convert.ToInt32(ret);
							}
							else
							{
								// maxline is equal to max possible length
								res = int.MaxValue;
							}
						}
					}
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
				return res;
			}
		}
		#endregion

		#region maintenance

		/// <summary>
		/// Builds the database from the full creation script for schema version 46. The script name
		/// is zero-padded to four digits, for example SPCDatabaseVersion0046.sql, and is looked up
		/// under the scripts directory.
		/// </summary>
		internal void CreateDatabase(string connectionString, string directoryWithDatabaseScripts, string databaseDirectory)
		{
			if (tsDatabaseActivity.TraceVerbose) LogSend(Utils45.GetNameOfCallingFunction(MethodInfo.GetCurrentMethod().Name));

            lock (syncObject)
			{
				// The old context is dropped before the script runs, so callers must reconnect
				// after creation.
				database = null;
				Trace.WriteLine(string.Format("{0}(connectionString = '{1}', directoryWithDatabaseScripts = '{2}', databaseDirectory = '{3}')", Utils45.GetNameOfCallingFunction(MethodInfo.GetCurrentMethod().Name), connectionString, directoryWithDatabaseScripts, databaseDirectory));

				string currentDatabaseCreationSqlScriptVersion = string.Format("{0:D4}", 46);
				string sqlScriptFileName = string.Format("SPCDatabaseVersion{0}.sql", currentDatabaseCreationSqlScriptVersion);
				Utils.ReportProgress(string.Format("Executing '{0}' with database directory '{1}'", sqlScriptFileName, databaseDirectory));
				string sqlScriptPathName = Path.Combine(directoryWithDatabaseScripts, sqlScriptFileName);

				// With no database directory, the script runs without one.
				if (string.IsNullOrEmpty(databaseDirectory))
				{
					Utils.ExecuteSqlScriptFromFile(connectionString, sqlScriptPathName);
				}
				else
				{
					Utils.ExecuteSqlScriptFromFile(connectionString, sqlScriptPathName, databaseDirectory);
				}
				Utils.ReportProgress("Database has been created. Wait and then check if database file is available.");
				// it takes a while before the database has been created. We have to wait and then check the file
				Utils.Wait("Waiting for the database", TimeSpan.FromSeconds(10), null);
				try
				{
					// The .mdf check runs only when a directory was given. A missing file is only
					// reported; nothing is thrown.
					if (databaseDirectory != null && !File.Exists(Path.Combine(databaseDirectory, "SPCDatabase.mdf")))
					{
						Utils.ReportProgress("Database file not created.");
					}
				}
				catch (EntityException ex)
				{
					Utils.HandleException(ex);
				}
			}
		}

		/// <summary>
		/// The SQL scripts for creation and for upgrades are read from the "Database" subfolder of
		/// the machine's resource directory.
		/// </summary>
		private static string directoryWithResources { get { return App.MachineParameters.ResourceDir; } }
		private static string directoryWithDatabaseScripts { get { return Path.Combine(directoryWithResources, "Database"); } }

		/// <summary>
		/// Drops the SPCDatabase database from the server. Nothing happens when no context is open.
		/// Afterwards the context is disposed and set to null.
		/// </summary>
		public void DeleteDatabase()
		{
			if (tsDatabaseActivity.TraceVerbose) LogSend(Utils45.GetNameOfCallingFunction(MethodInfo.GetCurrentMethod().Name));

            lock (syncObject)
			{
				if (database != null)
				{
					Trace.WriteLine(string.Format("database.Connection = '{0}'", database.Connection));
					Utils.ReportProgress("Deleting database");
					try
					{
						// The command connection string is read before the context's connection is
						// closed, and the DROP then runs on a separate SqlConnection.
						string commandConnectionText = GetQueryCommandConnectionString();
						database.Connection.Close();
						SqlConnection commandConnection = new SqlConnection(commandConnectionText);
						if (commandConnection != null)
						{
							if (commandConnection.State != ConnectionState.Open)
							{
								commandConnection.Open();
							}
							try
							{
								try
								{
									// The command switches to master, because a database cannot be
									// dropped while it is the current one. SINGLE_USER WITH
									// ROLLBACK IMMEDIATE ends other sessions and rolls back their
									// work, so the DROP is not blocked.
									string commandToExecute =
										"USE [master]" + System.Environment.NewLine +
										"ALTER DATABASE [SPCDatabase] SET SINGLE_USER WITH ROLLBACK IMMEDIATE" + System.Environment.NewLine +
										"DROP DATABASE [SPCDatabase]" + System.Environment.NewLine;
									SqlCommand deleteDBCommand = new SqlCommand(commandToExecute, commandConnection);
									deleteDBCommand.ExecuteNonQuery();
								}
								catch (Exception ex)
								{
									// A failure of the DROP is only handled here, so the context
									// is still disposed and "deleted" is still reported.
									Utils.HandleException(ex);
								}
							}
							finally
							{
								commandConnection.Close();
							}
						}
						database.Dispose();
						database = null;
						Utils.ReportProgress("Database has been deleted");
					}
					catch (SqlException ex)
					{
						// SqlExceptions raised while opening the command connection are wrapped in
						// the application's exception type and rethrown.
						throw new WELRORA.UtilsManaged.WELRORAApplicationException("Cannot delete database", ex);
					}
				}
			}
		}

		/// <summary>
		/// Creates the database only when its version number cannot be read. Every exception from
		/// the version read is logged as expected. If the read throws, databaseVersion keeps the
		/// value it had before, and that value decides whether creation runs.
		/// </summary>
		public void CreateDatabase(string databaseDirectory)
		{
			if (tsDatabaseActivity.TraceVerbose) LogSend(Utils45.GetNameOfCallingFunction(MethodInfo.GetCurrentMethod().Name));

            try 
			{
				this.databaseVersion = GetDatabaseVersionNumber();
			} 
			//use of the current connection to the database being impossible
			catch (System.ObjectDisposedException ex) 
			{
				Utils.HandleExpectedException(ex, true);
			}
			catch (System.Data.Entity.Core.EntityException ex)
			{
				Utils.HandleExpectedException(ex, true);
			}
			catch (Exception ex)
			{
				Utils.HandleExpectedException(ex, true);
			}
			string databaseServerName = GetDatabaseServerName();
			if (!this.databaseVersion.HasValue)
			{
                // The server name from GetDatabaseServerName is passed as the connection string
                // for the creation script.
                CreateDatabase(databaseServerName, directoryWithDatabaseScripts, databaseDirectory);
			}
		}

		/// <summary>
		/// Refreshes the version number and then applies any upgrade scripts. Only
		/// ObjectDisposedException and EntityException are absorbed here; other exceptions
		/// propagate.
		/// </summary>
		public void UpdateDatabase()
		{
			if (tsDatabaseActivity.TraceVerbose) LogSend(Utils45.GetNameOfCallingFunction(MethodInfo.GetCurrentMethod().Name));

            try 
			{
				this.databaseVersion = GetDatabaseVersionNumber();
			} 
			//use of the current connection to the database being impossible
			catch (ObjectDisposedException ex) 
			{
				Utils.HandleExpectedException(ex, true);
			}
			catch (EntityException ex)
			{
				Utils.HandleExpectedException(ex, true);
			}
			UpdateVersions();
		}

		/// <summary>
		/// Brings the schema up to version 46 one step at a time. Example: from version 44 it runs
		/// update_v044_v045.sql, rereads the version and requires 45, then runs
		/// update_v045_v046.sql and requires 46. Nothing runs when the version is unknown or is
		/// already 46 or higher.
		/// </summary>
		private void UpdateVersions()
		{
			if (tsDatabaseActivity.TraceVerbose) LogSend(Utils45.GetNameOfCallingFunction(MethodInfo.GetCurrentMethod().Name));

            lock (syncObject)
			{
				string databaseServerName = GetDatabaseServerName();
				if (databaseVersion.HasValue)
				{
					for (int versionNr = databaseVersion.Value; versionNr < 46; versionNr++)
					{
						string updateScriptName = string.Format("update_v{0:D3}_v{1:D3}.sql", versionNr, versionNr+1);
						Utils.ReportProgress(string.Format("Executing '{0}'", updateScriptName));
						string updateScriptPathName = Path.Combine(directoryWithDatabaseScripts, updateScriptName);
						Utils.ExecuteSqlScriptFromFile(databaseServerName, updateScriptPathName);
						// The version is reread from the database after each script, so a script
						// that did not advance it stops the sequence with an exception rather than
						// running the next step on the wrong schema.
						this.databaseVersion = GetDatabaseVersionNumber();
						if (this.databaseVersion != versionNr+1)
						{
							throw new WELRORA.UtilsManaged.WELRORAApplicationException(string.Format("Execution of '{0}' failed", updateScriptName));
						}
						Utils.ReportProgress(string.Format("Database updated to version {0}", this.databaseVersion));
					}
				}
			}
		}



        /// <summary>
        /// Checks the version.
        /// </summary>
		public bool CheckVersion()
		{
            // Returns true only when the schema is exactly version 46 or the version is still
            // unknown. It returns false when the database needs an upgrade, when it is newer than
            // 46, or on an EntityException; other exception types propagate to the caller.
            try
            {
				CheckVersionAndThrow();
				return true;
            }
			catch (CollectedDatabaseFunctionsException ex)
            {
                Utils.HandleException(ex);
                return false;
            }
            catch (DatabaseShouldBeUpgradedException)
            {
                return false;
            }
            catch (EntityException ex)
            {
                Utils.HandleExpectedException(ex, true);
                return false;
            }
		}

        /// <summary>
        /// Answers whether a usable database is reachable. Unlike CheckVersion, an older or newer
        /// schema still counts as available, as long as a version number could be read; any other
        /// exception, or an unknown version, returns false.
        /// </summary>
        public bool CheckIfAvailable()
        {
            if (database == null)
            {
                return false;
            }
            try
            {
                CheckVersionAndThrow();
			}
			catch (CollectedDatabaseFunctionsException ex)
			{
				//this is not an error
				Utils.HandleExpectedException(ex, true);
			}
			catch (DatabaseShouldBeUpgradedException)
			{
			}
			catch (EntityException ex)
			{
				Utils.HandleExpectedException(ex, true);
				return false;
			}
			catch (Exception ex)
			{
				Utils.HandleExpectedException(ex, true);
				return false;
			}
			if (!this.databaseVersion.HasValue)
			{
				return false;
			}
			return true;
        }

		/// <summary>
		/// The version is read only when it is not cached yet, so later calls reuse the stored
		/// value until something refreshes it.
		/// </summary>
		private void CheckVersionAndThrow()
		{
			// force reading thew version number from the database
			if (!this.databaseVersion.HasValue) this.databaseVersion = GetDatabaseVersionNumber();
			// check version
			if (this.databaseVersion.HasValue && this.databaseVersion < 46)
			{
                Utils45.GetNameOfCallingFunction(MethodInfo.GetCurrentMethod().Name);
				// The upgrade exception carries a callback that takes a parent Window, shows a
				// modal "please wait" window and runs UpdateDatabase in it. Failures inside the
				// callback are handled and not rethrown, and the callback returns true.
				throw new DatabaseShouldBeUpgradedException(string.Format("Database should be updated from version {0} to version {1}", this.databaseVersion, 46),
                (Window parent) =>
                {
                    WindowModalPleaseWait wmpw = new WindowModalPleaseWait(parent, Resources.Please_wait_while_the_database_is_being_updated, null);
                    wmpw.doAction(() =>
                             {
                                 Utils45.LogStartBackgroundTask(this, "Update database", nameof(CheckVersionAndThrow));
                                 try
                                 {
                                     this.UpdateDatabase();
                                 }
                                 catch (System.Exception ex)
                                 {
                                     Utils.HandleException(ex);
                                 }
                             });
                    return true;
                });
			}
			// A database newer than 46 is reported with a separate exception type, which lets
			// CheckIfAvailable keep treating that case as usable.
			if (this.databaseVersion.HasValue && this.databaseVersion > 46)
			{
				throw new CollectedDatabaseFunctionsException(
					string.Format("The database version is {0}. This application has however been tuned for database version {1}", 
					this.databaseVersion, 46));
			}

		}	

		#endregion

        #region Export / Import automations and methods between SPC

 		/// <summary>
 		/// Builds the method list of a stored automation from the sample definitions recorded for
 		/// its automation number.
 		/// </summary>
 		public List<IMethod> GetAllMethodsOfAutomation(WELRORA.SPCDatabase.MACR_Automations automationScript)
		{
			if (tsDatabaseActivity.TraceVerbose) LogSend(Utils45.GetNameOfCallingFunction(MethodInfo.GetCurrentMethod().Name));

            lock (syncObject)
			{
				int nrAutomation = automationScript.MACR_AutomationNr;
				List<MACR_SampleDefinitions> sampleDefinitions = GetSampleDefinitionsForAutomation(nrAutomation);
				return GetMethodsFromSampleDefinitions(automationScript.MACR_AutomationName, sampleDefinitions);
			}
        }

		/// <summary>
		/// Same result as the overload above, but it reads the sample definitions held by the
		/// in-memory Automation model instead of querying them.
		/// </summary>
		public List<IMethod> GetAllMethodsOfAutomation(Automation automationScript)
		{
			if (tsDatabaseActivity.TraceVerbose) LogSend(Utils45.GetNameOfCallingFunction(MethodInfo.GetCurrentMethod().Name));

            lock (syncObject)
            {
                List<SampleDefinition> sampleDefinitions = automationScript.SampleDefinitions;
                return GetMethodsFromSampleDefinitions(automationScript.AutomationName, sampleDefinitions);
            }
        }

		/// <summary>
		/// Returns null, not an empty list, when there are no sample definitions. A definition
		/// whose Method getter throws is reported as a corrupt recipe and skipped, so the list can
		/// hold fewer items than there are definitions.
		/// </summary>
		private List<IMethod> GetMethodsFromSampleDefinitions(string recipeName, IList<SampleDefinition> sampleDefinitions)
		{
			if (sampleDefinitions == null || sampleDefinitions.Count == 0)
			{
				return null;
			}
			List<IMethod> methods = new List<IMethod>();
			foreach (var sampleDefinition in sampleDefinitions)
			{
				try
				{
					var method = sampleDefinition.Method;
					methods.Add(method);
				}
				catch (Exception ex)
				{
					Utils.ReportError(new WELRORA.SigmaInterfaces.SigmaInterfaceException(string.Format("This recipe '{0}' has a problem (see inner exception)", recipeName), WELRORA.SigmaInterfaces.SigmaInterfaceApplicationErrors.CorruptMethod, ex));
				}
			}
			return methods;
		}


		/// <summary>
		/// Definitions without a method number are skipped. Each method row is fetched by its
		/// number and converted with GetMethodSetting; a failed fetch or conversion is reported as
		/// a corrupt recipe and left out.
		/// </summary>
		private List<IMethod> GetMethodsFromSampleDefinitions(string recipeName, IList<MACR_SampleDefinitions> sampleDefinitions)
		{
			if (sampleDefinitions == null || sampleDefinitions.Count == 0)
			{
				return null;
			}
			List<IMethod> methods = new List<IMethod>();
			foreach (var sampleDefinition in sampleDefinitions)
			{
				if (sampleDefinition.MACR_MethodNr.HasValue)
				{
					try
					{
						METH_Methods method = this.GetMethodByNumber(sampleDefinition.MACR_MethodNr.Value);
						methods.Add(GetMethodSetting(method));

					}
					catch (Exception ex)
					{
						Utils.ReportError(new WELRORA.SigmaInterfaces.SigmaInterfaceException(string.Format("This recipe '{0}' has a problem (see inner exception)", recipeName), WELRORA.SigmaInterfaces.SigmaInterfaceApplicationErrors.CorruptMethod, ex));
					}
				}
			}
			return methods;
		}

        /// <summary>
        /// Packs the automation with its sample definitions and methods and writes them to
        /// pathName. The comment and the machine's fiducial directory are passed on to the file
        /// writer.
        /// </summary>
        public void ExportAutomation(string pathName, MACR_Automations automationScript, string comment)
        {
			System.Diagnostics.Trace.WriteLine(string.Format("{0}('{1}', '{2}', '{3}')", Utils45.GetNameOfCallingFunction(MethodInfo.GetCurrentMethod().Name), pathName, automationScript.MACR_AutomationName, comment));
			AutomationHelper automationHelper = this.ExportAutomation(automationScript);
			automationHelper.AutomationScript = automationScript;
			automationHelper.Export(pathName, comment, machineParameters.FiducialDir);
        }

		/// <summary>
		/// The returned automation is the newly inserted copy, not the one read from the file,
		/// because the import replaces AutomationScript on the helper.
		/// </summary>
		public MACR_Automations ImportAutomation(string pathName, string newAutomationName = null)
		{
			AutomationHelper automationHelper;
			automationHelper = AutomationHelper.Import(pathName);
			this.ImportAutomation(automationHelper, newAutomationName);
			this.SavePendingChanges();
			return automationHelper.AutomationScript;
		}

		/// <summary>
		/// Collects the export package under the lock. Sample definitions are copied into a new
		/// list. Methods are looked up only for definitions that have a method number, lookup
		/// failures are handled and skipped, and AssociatedMethods stays unset when no method was
		/// found.
		/// </summary>
		private AutomationHelper ExportAutomation(MACR_Automations automationScript)
		{
			if (tsDatabaseActivity.TraceVerbose) LogSend(Utils45.GetNameOfCallingFunction(MethodInfo.GetCurrentMethod().Name));

            lock (syncObject)
			{
				int nrAutomation = automationScript.MACR_AutomationNr;
				AutomationHelper automationHelper = new AutomationHelper();
				automationHelper.AutomationScript = automationScript;
				List<MACR_SampleDefinitions> sampleDefinitions = GetSampleDefinitionsForAutomation(nrAutomation);
				if (sampleDefinitions != null)
				{
					automationHelper.SampleDefinitions = new List<MACR_SampleDefinitions>(sampleDefinitions);
				}

				if (sampleDefinitions != null)
				{
					List<METH_Methods> methods = new List<METH_Methods>();
					foreach (var sampleDefinition in sampleDefinitions)
					{
						try
						{
							if (sampleDefinition.MACR_MethodNr.HasValue)
							{
								METH_Methods method = this.GetMethodByNumber(sampleDefinition.MACR_MethodNr.Value);
								methods.Add(method);
							}
						}
						catch (Exception ex)
						{
							Utils.HandleException(ex);
						}
					}
					if (methods.Count > 0)
					{
						automationHelper.AssociatedMethods = methods;
					}
				}

				return automationHelper;
			}
		}

		/// <summary>
		/// Appends the next automation number when the name is already taken. Example: if "Board A"
		/// exists and the latest number is 41, the result is "Board A 42". If the new name would
		/// exceed 50 characters, the name is returned unchanged.
		/// </summary>
		public string MakeAutomationNameUnique(string automationName)
		{
			if (this.GetNumberOfOccurrencesInAutomationTable(automationName) > 0)
			{
				string newName = string.Format("{0} {1}", automationName, this.GetLatestAutomationNr() + 1);
				if (newName.Length <= 50)
				{
					return newName;
				}
			}
			return automationName;
		}


		/// <summary>
		/// Inserts copies of everything in the helper under a new automation number. All child rows
		/// are re-pointed to that number before they are added, so the imported data never refers
		/// to the source database's automation key.
		/// </summary>
		private void ImportAutomation(AutomationHelper automationHelper, string newAutomationName)
		{
			if (tsDatabaseActivity.TraceVerbose) LogSend(Utils45.GetNameOfCallingFunction(MethodInfo.GetCurrentMethod().Name));

            lock (syncObject)
			{
				MACR_Automations automationScript = automationHelper.AutomationScript;
				int nrAutomation = 0;
				if (automationScript != null)
				{
					MACR_Automations automationScriptNew = new MACR_Automations();
					automationScriptNew.MACR_ApplicationName = automationScript.MACR_ApplicationName;
					// An explicit new name overrides the name from the file; either way it is made
					// unique before it is stored.
					string targetName = newAutomationName ?? automationScript.MACR_AutomationName;
					automationScriptNew.MACR_AutomationName = MakeAutomationNameUnique(targetName);
					automationScriptNew.MACR_Automationremark = automationScript.MACR_Automationremark;
					automationScriptNew.MACR_BarCode = automationScript.MACR_BarCode;
					automationScriptNew.MACR_Continuous = automationScript.MACR_Continuous;
					automationScriptNew.MACR_LowSpeed = automationScript.MACR_LowSpeed;
					automationScriptNew.MACR_MaxSpeed = automationScript.MACR_MaxSpeed;

					automationScriptNew.MACR_SaveZHeight = automationScript.MACR_SaveZHeight;
					automationScriptNew.MACR_Automation = automationScript.MACR_Automation;
					this.database.AddObject("MACR_Automations", automationScriptNew);
					// Changes are saved right after the insert so that the new row's
					// MACR_AutomationNr can be read and given to the child rows. If the file has
					// no automation, nrAutomation stays 0.
					SavePendingChanges();
					nrAutomation = automationScriptNew.MACR_AutomationNr;
					automationHelper.AutomationScript = automationScriptNew;
				}

				if (automationHelper.SampleDefinitions != null)
				{
					List<METH_Methods> methods = automationHelper.AssociatedMethods;
					foreach (MACR_SampleDefinitions samplDef in automationHelper.SampleDefinitions)
					{
						// Only sample definitions that reference a method are imported; the others
						// are dropped.
						if (samplDef.MACR_MethodNr.HasValue)
						{
							// sample definition
							MACR_SampleDefinitions sampleDefinitionNew = InsertSampleDefinition(nrAutomation);
							if (sampleDefinitionNew != null)
							{
								sampleDefinitionNew.MACR_DefinitionNr = samplDef.MACR_DefinitionNr;
								sampleDefinitionNew.MACR_DefinitionDescription = samplDef.MACR_DefinitionDescription;

								// method related tables
								if (methods != null)
								{
									// The method is found in the exported method list by its old
									// number, copied as a new method row marked as an automation
									// method, and saved so that its new METH_MethodNr can be
									// stored on the definition.
									METH_Methods method = GetMethodByNumber(methods, samplDef.MACR_MethodNr.Value); 
									if (method != null)
									{
										IMethod methodSetting = this.GetMethodSetting(method);
										METH_Methods newMethod = this.CopyMethod(method, methodSetting, "");
										newMethod.METH_AutomationMethods = true;
										SavePendingChanges();
										sampleDefinitionNew.MACR_MethodNr = newMethod.METH_MethodNr;
									}
								}
							}

							// The form number is kept only when that form exists in this database;
							// otherwise it is cleared.
							if (samplDef.MACR_FormNr.HasValue)
							{
								sampleDefinitionNew.MACR_FormNr = samplDef.MACR_FormNr;
								if (TryGetFormNr(samplDef.MACR_FormNr.Value) == null)
								{
									sampleDefinitionNew.MACR_FormNr = null;
								}
							}
							SavePendingChanges();
						}
					}
				}

				List<MACR_AutomationEntries> automationEntries;
				automationEntries = automationHelper.AutomationEntries;
				if (automationEntries != null)
				{
					foreach (MACR_AutomationEntries automationEntry in automationEntries)
					{
						// insert new automation entry
						automationEntry.MACR_AutomationNr = nrAutomation;

						this.database.AddObject("MACR_AutomationEntries", automationEntry);
						SavePendingChanges();
					}
					SavePendingChanges();
				}


				//V8---------
				List<MACR_Patterns> patterns;
				// Patterns, pattern entries, fiducials and fiducial entries are handled the same
				// way as automation entries: each object is re-pointed to the new automation
				// number, added and saved.
				patterns = automationHelper.Patterns;
				if (patterns != null)
				{
					foreach (MACR_Patterns pattern in patterns)
					{
						// insert new pattern
						pattern.MACR_AutomationNr = nrAutomation;
						pattern.MACR_PatternNr = pattern.MACR_PatternNr;
						this.database.AddObject("MACR_Patterns", pattern);
						SavePendingChanges();
					}
					SavePendingChanges();
				}

				List<MACR_PatternEntries> patternEntries;
				patternEntries = automationHelper.PatternEntries;
				if (patternEntries != null)
				{
					foreach (MACR_PatternEntries patternEntry in patternEntries)
					{
						// insert new pattern entry
						patternEntry.MACR_AutomationNr = nrAutomation;

						this.database.AddObject("MACR_PatternEntries", patternEntry);
						SavePendingChanges();
					}
					SavePendingChanges();
				}


				List<MACR_Fiducial> fidLib;
				fidLib = automationHelper.Fiducials;
				if (fidLib != null)
				{
					foreach (MACR_Fiducial fid in fidLib)
					{
						fid.MACR_AutomationNr = nrAutomation;
						
						fid.MACR_FiducialNr = fid.MACR_FiducialNr;
						this.database.AddObject("MACR_Fiducial", fid);
						SavePendingChanges();
					}
					SavePendingChanges();
				}

				List<MACR_FiducialEntries> fidLibEntries;
				fidLibEntries = automationHelper.FiducialEntries;
				if (fidLibEntries != null)
				{
					foreach (MACR_FiducialEntries fidEntry in fidLibEntries)
					{
						fidEntry.MACR_AutomationNr = nrAutomation;

						this.database.AddObject("MACR_FiducialEntries", fidEntry);
						SavePendingChanges();
					}
					SavePendingChanges();
				}
				//V8---------

				SavePendingChanges();
			}
        }
        #endregion

		/// <summary>
		/// Linear search that returns the first method with the given number, or null when none
		/// matches.
		/// </summary>
		private static METH_Methods GetMethodByNumber(IEnumerable<METH_Methods> methods, int methodNr)
		{
			foreach (var method in methods)
			{
				if (method.METH_MethodNr == methodNr)
				{
					return method;
				}
			}
			return null;
		}

		#region trace helpers

		/// <summary>
		/// Writes an outgoing trace line of the form "&lt;timestamp&gt; &gt; &lt;runtime class
		/// name&gt;.&lt;msg&gt;".
		/// </summary>
		protected void LogSend(string msg)
		{
			Trace.WriteLine(Utils.Timestamp + " > " + GetType().Name + "." + msg);
		}

		/// <summary>
		/// Same as LogSend, but marked with "&lt;" for the receiving side.
		/// </summary>
		protected void LogReceive(string msg)
		{
			Trace.WriteLine(Utils.Timestamp + " < " + GetType().Name + "." + msg);
		}
		#endregion
		#region populate database for testing
		/// <summary>
		/// Fills the result code groups from the machine's result code image directory. Failures
		/// are handled and not rethrown.
		/// </summary>
		private void miGenerateResultCodeImages_Click(object sender, RoutedEventArgs e)
		{
            WELRORA.UtilsManaged45.Utils45.OperatorLogSend(this, MethodInfo.GetCurrentMethod().Name);

            try
            {
                this.PopulateResultCodeGroups(machineParameters.ResultcodeImagesDir);

            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

		/// <summary>
		/// Generates example methods for the machine's available method types and adds them to the
		/// database. Failures are handled and not rethrown.
		/// </summary>
		private void miRepopulateMethods_Click(object sender, RoutedEventArgs e)
		{
            WELRORA.UtilsManaged45.Utils45.OperatorLogSend(this, MethodInfo.GetCurrentMethod().Name);

            try
            {
                List<IMethod> exampleRecipes = ExampleData.GenerateSampleMethods(machineParameters.AvailableMethodTypes);
                this.AddNewMethods(exampleRecipes);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Fills the user table by calling PopulateUsers. Failures are handled and not rethrown, as
        /// in the other populate handlers.
        /// </summary>
        private void miPopulateUsers_Click(object sender, RoutedEventArgs e)
        {
            WELRORA.UtilsManaged45.Utils45.OperatorLogSend(this, MethodInfo.GetCurrentMethod().Name);

            try
            {
                this.PopulateUsers();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

		#endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// public event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region CY-0200

        /// <summary>
        /// Loads all automations and compares names exactly with ==, which is case-sensitive.
        /// Exactly one match is returned; none or several throw, and the message gives the count of
        /// duplicates.
        /// </summary>
        public MACR_Automations GetAutomationFromName(string name)
        {
            List<MACR_Automations> automationsWithSameName = new List<MACR_Automations>();
            List<MACR_Automations> automations = this.GetAllAutomations(null);
            foreach (var automation in automations)
            {
                if (automation.MACR_AutomationName == name)
                {
                    automationsWithSameName.Add(automation);
                }
            }

            if (automationsWithSameName.Count == 1)
            {
                return automationsWithSameName[0];
            }
            else if (automationsWithSameName.Count == 0)
            {
                throw new WELRORA.SigmaInterfaces.CannotFindAutomationRecipeException(string.Format("Automation named '{0}' not found", name), WELRORA.SigmaInterfaces.SigmaInterfaceApplicationErrors.AutomationNameNotFound);
            }
            else //(count > 1)
            {
                throw new WELRORA.SigmaInterfaces.CannotFindAutomationRecipeException(string.Format("Found {0} automations named '{1}'. Please delete all but one at the Sigma", automationsWithSameName.Count, name), WELRORA.SigmaInterfaces.SigmaInterfaceApplicationErrors.MultipleAutomationsWithWithSameName);
            }
        }

        /// <summary>
        /// Selects all automation called with the specified barcode. 
        /// </summary>
        /// <param name="barcode"></param>
        /// <param name="testerSerialNr"></param>
        /// <returns></returns>
        public MACR_Automations GetAutomationFromBarcode(string barcode, string testerSerialNr)
        {
            // Requires exactly one automation for the barcode and tester. A null or empty result
            // and a result with more than one automation each throw with their own error code.
            var uniqueAutomation = GetAllAutomationsWithBarcode(barcode, testerSerialNr);
            if (uniqueAutomation == null || uniqueAutomation.Count < 1)
            {
                // No recipe
                throw new WELRORA.SigmaInterfaces.CannotFindAutomationRecipeException(
                    string.Format(Resources.Automation_F1_MultipleAutomationsRegistered, barcode), WELRORA.SigmaInterfaces.SigmaInterfaceApplicationErrors.AutomationNotFoundInDatabase);
            }
            else if (uniqueAutomation.Count > 1)
            {
                //There are several recipes with the same numbering scheme
                throw new WELRORA.SigmaInterfaces.CannotFindAutomationRecipeException(
                    string.Format(Resources.Automation_F1_MultipleAutomationsRegisteredAfterParsing, barcode), WELRORA.SigmaInterfaces.SigmaInterfaceApplicationErrors.MultipleAutomationsWithSameBarcode);
            }
            else
            {
                return uniqueAutomation.FirstOrDefault();
            }
        }

        /// <summary>
        /// The parser is stored in machine parameters as a Base64 string. When that setting is
        /// empty, or no parser can be built from it, the whole barcode is returned unchanged.
        /// </summary>
        public string GetRelevantPieceOfBarcode(string barcode)
        {
            string parserAsBase64 = machineParameters.AutomationBarcodeParser;
            if (!string.IsNullOrEmpty(parserAsBase64))
            {
                BarcodeStringParser parser = GetBarcodeStringParser(Convert.FromBase64String(parserAsBase64));
                if (parser != null)
                {
                    return parser.Parse(barcode);
                }
            }
            return barcode;
        }
        #endregion

	}
}
