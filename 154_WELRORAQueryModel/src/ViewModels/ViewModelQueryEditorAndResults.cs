/*
 * Edits or runs one query in a dialog. It works on a clone of the given entity, loads the query's
 * stored unit settings and prefilter settings from the service or falls back to new defaults, and
 * passes them to a ViewModelPrefilterQuery that handles the prefilter and the results. Three tab
 * flags switch between settings, prefilter and execution, and choosing prefilter or execution
 * reapplies the unit settings first. Confirm copies the clone back onto the original entity and
 * writes entity and settings through the service; Cancel stops running prefilter work; both
 * restore the user units and close the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using WELRORA.CondorSigma;
using WELRORA.QueryModel.Helper;
using WELRORA.QueryModel.Models;
using WELRORA.QueryModel.Service;
using WELRORA.QueryModel.Views;
using WELRORA.Wpf.MVVM;
using System.Runtime.CompilerServices;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Windows.Media.Effects;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Settings;
using System.Windows.Controls;

namespace WELRORA.QueryModel.ViewModels
{
	public class ViewModelQueryEditorAndResults:ViewModelBase
	{
		/// <summary>
		/// Working copy; edits reach the caller's entity only when SaveQuery clones it back.
		/// </summary>
		public ModelQueryEntity QueryEntity { get; } = new ModelQueryEntity();
		private ModelQueryEntity _originalQueryEntity;
		/// <summary>
		/// Stored settings row, null when the service finds none; SaveQuery then creates one for
		/// this query number.
		/// </summary>
		private ModelQueryEntitySettings _querySettings;

		private readonly ISpcQueryService<object> _spcQueryService;
		private ISPCServicesForQuery _spcservicesforquery;
		private IApplicationDirectories _applicationdirectories;


		private bool _querySettingsSelected = true;
		public bool QuerySettingsSelected
		{
			get { return _querySettingsSelected; }
			set
			{
				if (_querySettingsSelected != value)
				{
					_querySettingsSelected = value;
					OnPropertyChanged(nameof(QuerySettingsSelected));
				}
			}
		}
		private bool _queryPrefilterSelected;
		public bool QueryPrefilterSelected
		{
			get { return _queryPrefilterSelected; }
			set
			{
				if (_queryPrefilterSelected != value)
				{
					_queryPrefilterSelected = value;
					OnPropertyChanged(nameof(QueryPrefilterSelected));
					// Unit settings are reapplied before the prefilter model syncs its units.
					SetQueryUnitSettings();
					if (_queryPrefilterSelected)
					{
						VMPrefilterQuery.SyncUnits();
					}
				}
			}
		}
		private bool _queryExecutionSelected;
		public bool QueryExecutionSelected
		{
			get { return _queryExecutionSelected; }
			set
			{
				if (_queryExecutionSelected != value)
				{
					_queryExecutionSelected = value;
					OnPropertyChanged(nameof(QueryExecutionSelected));
					SetQueryUnitSettings();
					if (_queryExecutionSelected)
					{
						VMPrefilterQuery?.SyncColumnVisibility();
						VMPrefilterQuery?.LoadQueryResultsView();
					}
				}
				// ClearSelection runs on every assignment, even when the value does not change.
				VMPrefilterQuery?.ClearSelection();

			}
		}
		public string Title
		{
			get { return string.Format(Resources.Edit_Query_Title, QueryEntity?.Name); }
		}
		public UnitSettings QueryUnitSettings { get; private set; }
		public UIElement UnitSettingsControl { get; private set; }
		public ModelPrefilterItems QuerySettings { get; private set; }
		public ViewModelPrefilterQuery VMPrefilterQuery { get; private set; }
		public ICommand ConfirmCommand { get; private set; }
		public ICommand CancelCommand { get; private set; }
		public ICommand BrowseReportsCommand { get; private set; }

		public ViewModelQueryEditorAndResults(ModelQueryEntity queryEntity, 
												ISpcQueryService<object> spcQueryService,
												ISPCServicesForQuery spcservicesforquery,
												bool executeOnly)
		{
			_originalQueryEntity = queryEntity;
			_spcQueryService = spcQueryService;
			_spcservicesforquery = spcservicesforquery;
			// The clone must be filled before its QueryNr is read on the next lines.
			ModelQueryEntity.Clone(_originalQueryEntity, QueryEntity);
			InitCommands();
			_querySettings = _spcQueryService.TryGetUnitSettingsAndQuerySettingsForQueryNr(QueryEntity.QueryNr);
			SetQueryUnitSettings();
			SetQuerySettings();
			// Needs both QuerySettings and QueryUnitSettings, so the two setters above must run
			// first.
			VMPrefilterQuery = new ViewModelPrefilterQuery(QuerySettings, QueryUnitSettings, _spcQueryService, spcservicesforquery,QueryEntity);
			// The tab flags are set after VMPrefilterQuery exists, so execute-only mode syncs
			// column visibility and loads the results view; QueryPrefilterSelected is already
			// false, so that assignment changes nothing.
			QueryExecutionSelected = executeOnly;
			QueryPrefilterSelected = false;
			QuerySettingsSelected = !executeOnly;
		}

		public override void InitCommands()
		{
			string cmdname = "ViewModelQueryEditorAndResults";
			ConfirmCommand = new DelegateCommand(Confirm(), cmdname + ".Confirm");
			CancelCommand = new DelegateCommand(Cancel(), cmdname + ".Cancel");
			BrowseReportsCommand = new RelayCommand(BrowseReports, cmdname + ".BrowseReports");
		}
		public void SetApplicationDirectoriesAndUserUnitSettings(IApplicationDirectories applicationdirectories)
		{
			_applicationdirectories = applicationdirectories;
			// BrowseReports reads ReportDir from these directories, so this must run before
			// reports are browsed.
			VMPrefilterQuery?.SetApplicationDirectories(applicationdirectories);
		}
		private Action<object> Confirm()
		{
			return (x) =>
			{
				Window window = x as Window;
				if (window!=null)
				{
					SetUserUnitSettings();

					SaveQuery();

					window.Close();
				}
			};
		}

		private Action<object> Cancel()
		{
			return (x) =>
			{
				// Cancellation is requested before the window check, so it happens even when the
				// parameter is not a window.
				VMPrefilterQuery._cancellationTokenSource?.Cancel();
			
				Window window = x as Window;
				if (window != null)
				{
					SetUserUnitSettings();
					window.Close();
				}
			};
		}
		private void BrowseReports()
		{
			string fn = Utils.GetFileDialog(_applicationdirectories.ReportDir, "Reports (.mrt)|*.mrt", "*.mrt");
			// Only a non-null result replaces the report name.
			if (fn != null)
			{
				QueryEntity.ReportName = fn;
			}
		}
		private void SetUserUnitSettings()
		{
			_spcservicesforquery?.RestoreUserUnits();
		}
		private void SetQueryUnitSettings()
		{
			// The unit settings object and its control are built once; later calls reuse it and
			// only redo the sync or activation below.
			if (QueryUnitSettings == null)
			{
				UnitSettingsControl = null;
				if (_querySettings != null)
				{
					byte[] unitSettingsBytes = _querySettings.UnitSettings;
					if (unitSettingsBytes != null)
					{
						QueryUnitSettings = unitSettingsBytes.GetUnitSettingsFromByteArray();
					}
				}

				// Missing bytes or a null result from the byte array both end in new default
				// UnitSettings.
				if (QueryUnitSettings == null)
				{
					QueryUnitSettings = new UnitSettings();
				}
				
				UnitSettingsControl = QueryUnitSettings.GetUnitSettingsUI(false);
			}

			// When the query does not use its own units, its units are overwritten from the user
			// units; otherwise its own units are activated with the preset culture.
			if (!QueryEntity.UserUnitSettings)
			{
				// sync units with the user units, because QueryEntity.UserUnitSettings=False.
				_spcservicesforquery.SyncQueryUnitsWithUserUnits(QueryUnitSettings);
			}
			else
			{
				QueryUnitSettings.ActivateUnitSettings(null, UtilsManaged.UnitForcePreset.Culture, false);
			}
		}
		private void SetQuerySettings()
		{
			if (_querySettings != null)
			{
				byte[] querySettingsBytes = _querySettings.QuerySettings;
				if (querySettingsBytes != null)
				{
					QuerySettings = querySettingsBytes.Deserialize<ModelPrefilterItems>();
					if (QuerySettings != null)
					{
						foreach (BaseQueryItem preFilterItem in QuerySettings.PreFilterItems)
						{
							// Only selection items load an items source after deserialization;
							// other prefilter items are used as read.
							if (preFilterItem is BaseQueryItemSelection queryitem)
							{
								// load the itemssource or combo boxes
								queryitem.PerformLoadItemsSource();
							}
						}
					}
				}
			}

			// Empty prefilter settings are used when none are stored or deserialization gives
			// null.
			if (QuerySettings == null)
			{
				QuerySettings = new ModelPrefilterItems();
			}
		}
		private void SaveQuery()
		{
			// The working clone is copied onto the caller's entity, and the modification time is
			// set on that entity.
			ModelQueryEntity.Clone(QueryEntity, _originalQueryEntity);
			QueryItemHelpers.SetModificationDateTime(_originalQueryEntity);
			// A query whose settings row was not read gets new settings, so its settings are saved too.
			if (_querySettings == null)
			{
				_querySettings = new ModelQueryEntitySettings { QueryNr = _originalQueryEntity.QueryNr };
			}
			//save unitsettings
			if (QueryUnitSettings != null)
			{
				_querySettings.UnitSettings = QueryUnitSettings.SaveUnitSettingsToByteArray();
			}

			// Runs before PrefilterItems is serialized, so whatever it writes into them is stored.
			VMPrefilterQuery.SyncColumnVisibility();

			// save prefiltersettings to _querySettings
			if (VMPrefilterQuery.PrefilterItems != null)
			{
				_querySettings.QuerySettings = VMPrefilterQuery.PrefilterItems.Serialize();
			}
			// Entity and settings are written in one call; its result is not checked.
			_spcQueryService.UpdateSPCQueryItem(_originalQueryEntity, _querySettings);
		}
	}
}
