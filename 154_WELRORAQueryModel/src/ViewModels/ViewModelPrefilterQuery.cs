using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using WELRORA.CondorSigma;
using WELRORA.QueryModel.Helper;
using WELRORA.QueryModel.Models;
using WELRORA.QueryModel.Service;
using WELRORA.SharedClasses;
using WELRORA.Wpf.MVVM;

namespace WELRORA.QueryModel.ViewModels
{
	/// <summary>
	/// The prefilter and the results of one query: its filter items, the visible result columns,
	/// and the page of results the query gives under the query's units.
	/// </summary>
	public class ViewModelPrefilterQuery : ViewModelBase
	{
		private readonly ISpcQueryService<object> _spcQueryService;
		private readonly ISPCServicesForQuery _spcservicesforquery;
		private readonly UnitSettings _unitSettings;
		private IApplicationDirectories _applicationdirectories;
		private int _resultCount;
		private List<object> _queryResults = new List<object>();

		/// <summary>Cancels a running result query (the editor's Cancel).</summary>
		public CancellationTokenSource _cancellationTokenSource;

		public ModelPrefilterItems PrefilterItems { get; }
		public ModelQueryEntity QueryEntity { get; }

		/// <summary>The result columns (name, title) and whether each is shown.</summary>
		public ObservableCollection<KeyValuePair<string, bool>> ColumnVisibility { get; } = new ObservableCollection<KeyValuePair<string, bool>>();

		/// <summary>The page of results: one row (column name to value) per measurement result.</summary>
		public List<object> QueryResults
		{
			get { return _queryResults; }
			private set { SetProperty(ref _queryResults, value); }
		}

		/// <summary>The number of results under the filter.</summary>
		public int ResultCount
		{
			get { return _resultCount; }
			private set { SetProperty(ref _resultCount, value); }
		}

		/// <summary>The selected result rows.</summary>
		public ObservableCollection<object> SelectedRecords { get; } = new ObservableCollection<object>();

		/// <summary>The page and sorting of the results.</summary>
		public ModelResultEntityFilter ResultFilter { get; } = new ModelResultEntityFilter { StartIndex = 0, EndIndex = 30, SortingFieldValue = "ASC" };

		public ViewModelPrefilterQuery(ModelPrefilterItems prefilterItems, UnitSettings unitSettings, ISpcQueryService<object> spcQueryService, ISPCServicesForQuery spcservicesforquery, ModelQueryEntity queryEntity)
		{
			PrefilterItems = prefilterItems;
			_unitSettings = unitSettings;
			_spcQueryService = spcQueryService;
			_spcservicesforquery = spcservicesforquery;
			QueryEntity = queryEntity;

			// Columns the user may show are listed; the stored hidden ones start hidden.
			foreach (var column in SpcQueryRules.DataColumnDefinitions.Where(c => c.Item5))
			{
				ColumnVisibility.Add(new KeyValuePair<string, bool>(column.Item1, column.Item4 && !PrefilterItems.HiddenColumns.Contains(column.Item1)));
			}
		}

		public void SetApplicationDirectories(IApplicationDirectories applicationdirectories)
		{
			_applicationdirectories = applicationdirectories;
		}

		/// <summary>Shows the result filter bounds in the units now active.</summary>
		public void SyncUnits()
		{
			foreach (var item in PrefilterItems.PreFilterItems.OfType<BaseQueryItemResult>())
			{
				item.UpdateConverter(item.ResultType);
			}
		}

		/// <summary>Stores the hidden columns in the prefilter items, so they are saved with the query.</summary>
		public void SyncColumnVisibility()
		{
			PrefilterItems.HiddenColumns = ColumnVisibility.Where(c => !c.Value).Select(c => c.Key).ToList();
		}

		/// <summary>Counts the results and loads the current page of them.</summary>
		public void LoadQueryResultsView()
		{
			_cancellationTokenSource = new CancellationTokenSource();
			var token = _cancellationTokenSource.Token;

			ResultCount = _spcQueryService.GetSpcQueryResultCount(PrefilterItems);
			if (token.IsCancellationRequested)
			{
				return;
			}

			var results = _spcQueryService.GetSpcQueryResult(PrefilterItems, ResultFilter);
			if (!token.IsCancellationRequested)
			{
				QueryResults = results?.ToList() ?? new List<object>();
			}
		}

		public void ClearSelection()
		{
			SelectedRecords.Clear();
		}
	}
}
