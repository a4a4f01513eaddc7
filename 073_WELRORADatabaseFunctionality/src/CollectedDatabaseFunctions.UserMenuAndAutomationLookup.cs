/*
 * Part of the database access class that handles two menu actions: one adds three sample accounts
 * at operator, supervisor and engineer level, and the other removes the imported operator account
 * by name. It also looks up an automation by its exact name and accepts only a single match. A
 * barcode can be trimmed through a parser named in the configuration. The part declares the
 * PropertyChanged event, a trace switch and static "none" records for forms and result-code
 * groups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.DatabaseFunctionality
{

	/// <summary>Container class for all methods and properties required for database access</summary>
	public partial class CollectedDatabaseFunctions : ITesterRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
	{
		/// <summary>
		/// Builds one UnitSettings in SI units and inserts three users with invariant culture and
		/// UI culture. Any exception is passed to Utils.HandleException with false.
		/// </summary>
		private void miImportUser_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// The same UnitSettings instance is assigned to all three users below.
				UnitSettings standardunitsettings = new UnitSettings();
				standardunitsettings.PreferredForceUnit = EnForceUnit.Newton;
				standardunitsettings.PreferredEnergyUnit = EnEnergyUnit.Joule;
				standardunitsettings.PreferredLengthUnit = EnLengthUnit.Meter;
				standardunitsettings.PreferredTemperatureUnit = EnTemperatureUnit.Degrees;
				standardunitsettings.PreferredTimeUnit = EnTimeUnit.Second;
				standardunitsettings.PreferredAngleUnit = EnAngleUnit.Degrees;
				standardunitsettings.PreferredMassUnit = EnMassUnit.Kg;
				// Auto-ranging is off for angle and temperature and on for the other five
				// quantities. Only five quantity kinds are set; angle and temperature get none.
				standardunitsettings.EnableAutoRangingAngle = false;
				standardunitsettings.EnableAutoRangingEnergy = true;
				standardunitsettings.EnableAutoRangingForce = true;
				standardunitsettings.EnableAutoRangingLength = true;
				standardunitsettings.EnableAutoRangingMass = true;
				standardunitsettings.EnableAutoRangingTemperature = false;
				standardunitsettings.EnableAutoRangingTime = true;
				standardunitsettings.EnergyQuantity = EnUnitQuantity.Energy;
				standardunitsettings.LengthQuantity = EnUnitQuantity.Length;
				standardunitsettings.ForceQuantity = EnUnitQuantity.Force;
				standardunitsettings.MassQuantity = EnUnitQuantity.MassQuantity;
				standardunitsettings.TimeQuantity = EnUnitQuantity.Time;

				List<User> users = new List<User>();
				users.Add(new User()
				{
					Name = "Operator1, imported",
					Password = Utils.StringToByteArray("flip"),
					OperatorLevel = EnOperatorLevel.Operator,
					Culture = System.Globalization.CultureInfo.InvariantCulture,
					UICulture = System.Globalization.CultureInfo.InvariantCulture,
					UserUnitSettings = standardunitsettings,
				});
				users.Add(new User()
				{
					Name = "SuperVisor1, imported",
					Password = Utils.StringToByteArray("flip"),
					OperatorLevel = EnOperatorLevel.Supervisor,
					Culture = System.Globalization.CultureInfo.InvariantCulture,
					UICulture = System.Globalization.CultureInfo.InvariantCulture,
					UserUnitSettings = standardunitsettings,
				});
				users.Add(new User()
				{
					Name = "Engineer1, imported",
					Password = Utils.StringToByteArray("flip"),
					OperatorLevel = EnOperatorLevel.Engineer,
					Culture = System.Globalization.CultureInfo.InvariantCulture,
					UICulture = System.Globalization.CultureInfo.InvariantCulture,
					UserUnitSettings = standardunitsettings,
				});
				// Users are inserted in list order. The catch is outside the loop, so if one
				// insert throws, the users after it are not inserted.
				foreach (User user in users)
				{
					InsertUser(user);
				}
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc, false);
			}
		}

		/// <summary>
		/// Only the imported operator account is in the list, so only that name is deleted.
		/// </summary>
		private void miDeleteUser_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				List<string> names = new List<string>();
				names.Add("Operator1, imported");
				foreach (string name in names)
				{
					// This inner catch takes only UserNotFoundExeption, so a missing name does not
					// stop the remaining names. Other exceptions reach the outer catch.
					try
					{
						DeleteUserByName(name);
					}
					catch (UserNotFoundExeption unfe)
					{
						Utils.HandleException(unfe, false);
					}
				}
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc, false);
			}
		}

		/// <summary>
		/// Scans GetAllUsers with an exact, case-sensitive comparison and deletes only the first
		/// match. Further users with the same name stay. If nothing matches, it throws
		/// UserNotFoundExeption.
		/// </summary>
		private void DeleteUserByName(string userName)
		{
			foreach (USER_Users user in GetAllUsers())
			{
				if (user.USER_UserName == userName)
				{
					DeleteUser(user);
					return;
				}
			}
			throw new UserNotFoundExeption(@"No user named '" + userName + @"' found");
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		#region Automation specific
		/// <summary>
		/// Collects every automation returned by GetAllAutomations(null) whose name equals the
		/// argument exactly. One match is returned. Zero matches throw with
		/// AUTOMATION_NOT_FOUND_BY_THAT_NAME, and two or more throw with AUTOMATION_NAME_AMBIGIOUS;
		/// for example, three matches give "Found 3 automations named ...".
		/// </summary>
		public MACR_Automations GetAutomationFromName(string name)
		{
			Utils45.LogFunctionCall(@"name: '" + name + @"'");
			var automations = new List<MACR_Automations>();
			foreach (MACR_Automations automation in GetAllAutomations(null))
			{
				if (automation.MACR_AutomationName == name)
				{
					automations.Add(automation);
				}
			}
			if (automations.Count == 1)
			{
				return automations[0];
			}
			if (automations.Count == 0)
			{
				throw new CannotFindAutomationRecipeException(string.Format(@"Automation named '{0}' not found", name), SigmaInterfaceApplicationErrors.AUTOMATION_NOT_FOUND_BY_THAT_NAME);
			}
			throw new CannotFindAutomationRecipeException(string.Format(
				@"Found {0} automations named '{1}'. Please delete all but one at the Sigma", automations.Count, name), 
				SigmaInterfaceApplicationErrors.AUTOMATION_NAME_AMBIGIOUS);
		}

		/// <summary>
		/// Returns the barcode unchanged when the configured parser code is null or empty, or when
		/// no parser is obtained for it. Otherwise it returns the parser's result.
		/// </summary>
		public string GetRelevantPieceOfBarcode(string barcode)
		{
			string barCodeStringParserCode = _databaseFunctionalityParameters.AutomationBarcodeParser;
			if (!string.IsNullOrEmpty(barCodeStringParserCode))
			{
				BarcodeStringParser parser = GetBarcodeStringParser(barCodeStringParserCode);
				if (null != parser)
				{
					return parser.Parse(barcode);
				}
			}
			return barcode;
		}
		#endregion Automation specific

		/// <summary>
		/// Its level is read from a switch named logDatabaseActivity in the application
		/// configuration, as TraceSwitch does.
		/// </summary>
		private static readonly TraceSwitch tsDatabaseActivity = new TraceSwitch("logDatabaseActivity", "");

		/// <summary>
		/// Gets the none form flyweight.
		/// </summary>
		/// <value>The none form flyweight.</value>
		static private ISPCForms FlyWeightNoneForm
		{
			// A getter-only property, so the single record with form number 0 and the localized
			// "none" name cannot be replaced after type initialization.
			get;
		} = new FORM_Forms()
		{
			FORM_FormNr = 0,
			FORM_Name = Resources.DatabaseNone,
			FORM_Description = string.Empty
		};

		/// <summary>
		/// Gets the none resultcode group flyweight.
		/// </summary>
		/// <value>The none resultcode group flyweight.</value>
		static private readonly RCGR_ResultcodeGroups NoneResultcodeGroupFlyWeight = new RCGR_ResultcodeGroups()
		{
			RCGR_ResultcodeGroupNr = 0,
			RCGR_ResultcodeGroupDescription = Resources.DatabaseNone,
		};

		private class LockClass
		{
		}
	}
}
