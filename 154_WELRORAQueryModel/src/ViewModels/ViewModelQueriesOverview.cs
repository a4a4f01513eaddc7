/*
 * Backs the queries overview screen: it loads every stored query into an observable collection
 * with a default collection view and exposes commands to insert, import, export, delete, edit or
 * run a query. The selection arrives through SelectedSPCQueries, whose change handler keeps
 * SelectedSPCQuery on one of its items, and all commands act on SelectedSPCQuery. Editing and
 * running both open the modal editor through LoadQueryEditor, which relies on the services given
 * through SetSPCQueryModelServices and uses the command parameter, a UserControl, to find the
 * owner window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using WELRORA.CondorSigma;
using WELRORA.QueryModel.Helper;
using WELRORA.QueryModel.Models;
using WELRORA.QueryModel.Service;
using WELRORA.Wpf.MVVM;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.QueryModel.Views;



namespace WELRORA.QueryModel.ViewModels
{
	public class ViewModelQueriesOverview : ViewModelBase
	{
		/// <summary>
		/// Default view of SPCQueries; DeleteQuery reads and moves its current position to choose
		/// the next selection.
		/// </summary>
		public ICollectionView ViewSPCQueries { get; private set; }
		public ObservableCollection<ModelQueryEntity> SPCQueries { get; private set; }
		public ModelQueryEntity SelectedSPCQuery { get; set; }
		/// <summary>
		/// Only cleared and added to in this class; the constructor's handler derives
		/// SelectedSPCQuery from it.
		/// </summary>
		public ObservableCollection<ModelQueryEntity> SelectedSPCQueries { get; } = new ObservableCollection<ModelQueryEntity>();
		private readonly ISpcQueryService<object> _spcQueryService;
		private readonly IReportNameProvider _reportNameProvider;
		/// <summary>
		/// Null until SetSPCQueryModelServices runs; passed as is to every editor view model.
		/// </summary>
		private ISPCServicesForQuery _spcServicesForQuery;
		private IApplicationDirectories _applicationdirectories;

		public ICommand ChangeQueryCommand { get; private set; }
		public ICommand DeleteQueryCommand { get; private set; }
		public ICommand ExecuteQueryCommand { get; private set; }
		public ICommand ExportQueryCommand { get; private set; }
		public ICommand InsertQueryCommand { get; private set; }
		public ICommand ImportQueryCommand { get; private set; }
		public ICommand LoadedCommand { get; private set; }

		public ViewModelQueriesOverview(ISpcQueryService<object> spcQueryService, IReportNameProvider reportNameProvider, IApplicationDirectories applicationdirectories)
		{
			_spcQueryService = spcQueryService;		
			_reportNameProvider= reportNameProvider;
			_applicationdirectories = applicationdirectories;
			// Loads synchronously from the service, so creating this view model reads all stored
			// queries.
			SPCQueries = new ObservableCollection<ModelQueryEntity>(_spcQueryService.GetAllSpcQueries());
			ViewSPCQueries = CollectionViewSource.GetDefaultView(SPCQueries);

			InitCommands();

			SelectedSPCQueries.CollectionChanged += (s, e) =>
			{
				// Clear raises Reset and drops the single selection; Insert and Import rely on
				// this, clearing first so their following Add selects the new query.
				if (e.Action == NotifyCollectionChangedAction.Reset)
				{
					SelectedSPCQuery = null;
				}
				else
				{
					// The current query is kept while it stays in the multi-selection; otherwise
					// the last item wins, e.g. selection A, B with current C gives B.
					if (SelectedSPCQuery == null || !SelectedSPCQueries.Contains(SelectedSPCQuery))
					{
						SelectedSPCQuery = SelectedSPCQueries.LastOrDefault();
					}
				}
			};
		}
		public override void InitCommands()
		{
			string cmdname = "ViewModelQueriesOverview";
			// ChangeQuery() and the others run once here and return the lambda, which reads
			// SelectedSPCQuery only when the command executes.
			ChangeQueryCommand = new DelegateCommand(ChangeQuery(), cmdname + ".ChangeQuery");
			DeleteQueryCommand = new DelegateCommand(DeleteQuery(), cmdname + ".DeleteQuery");
			ExecuteQueryCommand = new DelegateCommand(ExecuteQuery(), cmdname + ".ExecuteQuery");
			ExportQueryCommand = new DelegateCommand(ExportQuery(), cmdname + ".ExportQuery");
			ImportQueryCommand = new DelegateCommand(ImportQuery(), cmdname + ".ImportQuery");
			InsertQueryCommand = new DelegateCommand(InsertQuery(), cmdname + ".InsertQuery");
			LoadedCommand = new RelayCommand(Loaded, cmdname + ".Loaded");
		}
		private void Loaded()
		{
			// Points the resource strings at the culture of the unit preset when the view has
			// loaded.
			Resources.Culture = UtilsManaged.UnitForcePreset.Culture;
		}
		public void SetSPCQueryModelServices(ISPCServicesForQuery spcservicesforquery)
		{
			_spcServicesForQuery = spcservicesforquery;
		}
		/// <summary>
		/// The editor gets the overview's own entity object, so a confirmed edit shows in the list
		/// without reloading; the window is owned by the window that holds the given control.
		/// </summary>
		private void LoadQueryEditor(ModelQueryEntity selectedQuery, UserControl uc, bool executeOnly)
		{
			ViewModelQueryEditorAndResults vmn = new ViewModelQueryEditorAndResults(selectedQuery, _spcQueryService, _spcServicesForQuery,executeOnly);
			vmn.SetApplicationDirectoriesAndUserUnitSettings(_applicationdirectories);

			ViewWindowQueryEditorAndResults window = new ViewWindowQueryEditorAndResults()
			{
				DataContext = vmn,
				Owner = Window.GetWindow(uc)
			};

			UtilsParentWindowTracking.WrapAroundShowDialogWindow(window);
		}
		private Action<object> ChangeQuery()
		{
			return (x) =>
			{
				// Nothing happens unless a query is selected and the command parameter is a
				// UserControl.
				if (SelectedSPCQuery!=null)
				{
					if (x is UserControl userControl)
					{
						LoadQueryEditor(SelectedSPCQuery, userControl, false);
					}
				}
			};
		}
		private Action<object> InsertQuery()
		{
			return (x) =>
			{
				// The service creates the rows with the measurements report name and returns them;
				// only the last one is selected and opened.
				List<ModelQueryEntity> inserted = _spcQueryService.InsertSPCQuery(_reportNameProvider.MeasurementsReportName);
				if (inserted?.Count>0)
				{
					SelectedSPCQueries.Clear();

					foreach (var item in inserted)
					{
						SPCQueries.Add(item);
					}

					// Refresh makes the view take the added items into account before one is
					// selected.
					ViewSPCQueries.Refresh();
					SelectedSPCQueries.Add(inserted.LastOrDefault());

					// The Add above set SelectedSPCQuery through the selection handler, so this is
					// non-null whenever the returned list ended in a non-null item.
					if (SelectedSPCQuery != null)
					{
						if (x is UserControl userControl)
						{
							LoadQueryEditor(SelectedSPCQuery, userControl, false);
						}
					}
				}
			};
		}
		private Action<object> DeleteQuery()
		{
			return (x) =>
			{
				// The control is needed as owner of the confirmation box, whose default answer is
				// No.
				UserControl userControl = x as UserControl;
				if (userControl != null)
				{
					if (SelectedSPCQuery == null)
						return;

					if (UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(userControl),
						string.Format("The query with query nr '{0}' and name '{1}' will be deleted. Are you sure?", SelectedSPCQuery.QueryNr, SelectedSPCQuery.Name), MessageBoxButton.YesNo,
						MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
					{
						// The list changes only when the service reports that the delete
						// succeeded.
						if (_spcQueryService.DeleteSPCQuery(SelectedSPCQuery.QueryNr))
						{
							// The view position read before removal picks the next selection:
							// position 3 moves to 2, position 0 moves to the new first row, and an
							// emptied list selects nothing.
							int currentposition = ViewSPCQueries.CurrentPosition;
							SPCQueries.Remove(SelectedSPCQuery);
							ViewSPCQueries.Refresh();
							SelectedSPCQueries.Clear();
							if (currentposition>0)
							{
								if(ViewSPCQueries.MoveCurrentToPosition(currentposition - 1))
								{
									SelectedSPCQueries.Add(ViewSPCQueries.CurrentItem as ModelQueryEntity);
								}
							}else if (ViewSPCQueries.MoveCurrentToFirst())
							{
								SelectedSPCQueries.Add(ViewSPCQueries.CurrentItem as ModelQueryEntity);
							}
						}
					}
				}
			};
		}
		private Action<object> ExecuteQuery()
		{
			return (x) =>
			{
				if (SelectedSPCQuery != null)
				{
					if (x is UserControl userControl)
					{
						LoadQueryEditor(SelectedSPCQuery, userControl, true);
					}
				}
			};
		}

		private Action<object> ImportQuery()
		{
			return (x) =>
			{
				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.Filter = "Xml files (*.xml*)|*.xml*";
				// The query directory is created if missing before the dialog opens, so the
				// initial directory exists.
				openFileDialog.InitialDirectory = _applicationdirectories.QueryDir;

				if (!Directory.Exists(_applicationdirectories.QueryDir))
				{
					Directory.CreateDirectory(_applicationdirectories.QueryDir);
				}

				if (openFileDialog.ShowDialog() == true)
				{
					// A new row is first inserted with the imported report name, then the imported
					// content is written into the last inserted row by its query number.
					ModelQueryEntityFull fullQueryEntity = _spcQueryService.ImportSPCQuery(openFileDialog.FileName);
					List<ModelQueryEntity> inserted = _spcQueryService.InsertSPCQuery(fullQueryEntity.ReportName);
					if (inserted?.Count > 0)
					{
						// If this update fails, the inserted rows are not added to the list.
						if (_spcQueryService.UpdateSPCQueryItem(inserted.LastOrDefault().QueryNr, fullQueryEntity))
						{
							SelectedSPCQueries.Clear();

							foreach (var item in inserted)
							{
								SPCQueries.Add(item);
							}

							ViewSPCQueries.Refresh();
							SelectedSPCQueries.Add(inserted.LastOrDefault());
							if (SelectedSPCQuery != null)
							{
								if (x is UserControl userControl)
								{
									LoadQueryEditor(SelectedSPCQuery, userControl, false);
								}
							}
						}
					}
				}
			};
		}
		private Action<object> ExportQuery()
		{
			return (x) =>
			{
				if (SelectedSPCQuery != null)
				{
					if (!Directory.Exists(_applicationdirectories.QueryDir))
					{
						Directory.CreateDirectory(_applicationdirectories.QueryDir);
					}

					// Name is QUER_, the query number, then year_month_day_hour_minute_second in
					// invariant culture, so two exports of one query within the same second get
					// the same name.
					string filename = "QUER_" + SelectedSPCQuery.QueryNr + "_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture) + ".xml";
					string fullpath = _applicationdirectories.QueryDir + @"\" + filename;

					// A temporary editor view model with executeOnly true is built only to load
					// and deserialize the stored settings; its constructor goes through the same
					// setup, including the execution branch.
					ViewModelQueryEditorAndResults viewModelQueryEditorandresults = new ViewModelQueryEditorAndResults(SelectedSPCQuery, _spcQueryService, _spcServicesForQuery, true);
					byte[] querysettings = viewModelQueryEditorandresults.QuerySettings.Serialize();
					// Both settings are serialized to byte arrays and written with the entity to
					// the path by the service.
					byte[] unitsettings = viewModelQueryEditorandresults.QueryUnitSettings.SaveUnitSettingsToByteArray();

					_spcQueryService.ExportSPCQuery(SelectedSPCQuery, querysettings, unitsettings, fullpath);
				}
			};
		}
	}
}
