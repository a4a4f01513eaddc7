/*
 * Selects which cells of a named matrix an automation run visits, and keeps per-run random pools
 * of row and column indexes in the run storage. Row and Column are 1-based; 0 means the whole row
 * or column, -1 means one index drawn from the run storage, and -2 opens a cell selection dialog.
 * GetLocationsToTest turns these codes into zero-based locations and caches them in Locations
 * until ResetLocations or a forced update. The matched MatrixEntry is looked up by Name on first
 * read of Description or OffsetMatrixEnabled, and its changes are relayed to this entry's
 * bindings.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.ComponentModel;
using WELRORA.UtilsManaged;
using AutomationModel.ViewModels;
using AutomationModel.Views;
using SigmaInterfaces;
using WELRORA.CondorSigma;

namespace AutomationModel {
	[Serializable]
	public class MatrixElementEntry : AutomationEntry {
		int _column = 1;
		int _row = 1;
		
		/// <summary>
		/// Cached result of GetLocationsToTest; null means no locations have been computed yet.
		/// </summary>
		[XmlIgnore]
		public List<ViewModelSelectMatrixCells.Location> Locations = null;

		/// <summary>
		/// Matrix found by Name, filled in lazily by SetMatrix.
		/// </summary>
		private MatrixEntry _matrix;

		private string _Name;
		private bool _offsetMatrix;

		[XmlIgnore]
		public override string TypeName {
			get { return Resources.Matrix_element; }
		}

		[XmlIgnore]
		public string Description {
			get {
				if(_matrix == null)
					SetMatrix();
				return _matrix?.Description;
			}
		}

		/// <summary>
		/// False when no matrix with this Name is found.
		/// </summary>
		[XmlIgnore]
		public bool OffsetMatrixEnabled {
			get {
				if(_matrix == null)
					SetMatrix();

				return _matrix?.OffsetMatrix ?? false;
			}
		}

        /// <summary>
        /// Both coordinates set to 0 selects every cell of the matrix.
        /// </summary>
        [XmlIgnore]
        public bool ExecuteAll {
            get {
                return Column == 0 && Row == 0;
            }
        }


		public string Name {
			get { return _Name; }
			set {
				_Name = value;
				OnPropertyChanged("Name");	
			}
		}
	   
		public int Column {
			get { return _column; }
			set {
				if(_column != value) {
					_column = value;
					OnPropertyChanged("Column");	
				}
			}
		}
	   
		virtual public int Row {
			get { return _row; }
			set {
				if(_row != value) {
					_row = value;
					OnPropertyChanged("Row");	
				}
			}
		}


		public bool OffsetMatrix {
			get { return _offsetMatrix; }
			set {
				if(_offsetMatrix != value) {
					_offsetMatrix = value;
					OnPropertyChanged("OffsetMatrix");
				}
			}
		}

		public MatrixElementEntry() {
			CommandType = (int)AutomationEntryCommandType.MatrixElement;
		}

		public override void Execute(bool safeZHeight = true) {
		}

		public override UIElement GetEditControl() {
			return new UserControlEditMatrixElementCommandParameter(this);
		}

		/// <summary>
		/// Get a string representation of this automation entry including all parameters
		/// </summary>
		/// <returns>string representation of this automation entry including all parameters</returns>
		public override string ToString() {
			// MatrixElementNrToString converts the numeric codes for display, using the invariant
			// culture.
			var nrConverter = new MatrixElementNrToString();
			object column = nrConverter.Convert(Column, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture);
			object row = nrConverter.Convert(Row, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture);

			return string.Format("Matrix element entry, Name: {0}, X: {1}, Y: {2}", Name,column,row);
		}

		/// <summary>
		/// Without computed locations only this entry counts; otherwise the matrix's own entry
		/// count is scaled by the number of selected locations and one is added for this entry.
		/// </summary>
		public override int CountEntries() {
			if(Locations != null)
				return 1 + Locations.Count * GetMatrix(Name)?.CountEntries() ?? 0;
			else 
				return 1;
		}

		/// <summary>
		/// Clears the cache and sets the matrix's active cell back to 0, 0; it does nothing when no
		/// locations were cached.
		/// </summary>
		public void ResetLocations(){
			if(Locations != null){
				Locations = null;
				var matrix = (MatrixEntry)Parent.GetMatrix(Name);
				if(matrix != null)
					matrix.SetCurrentActiveCell(0, 0);
			}
		}

		/// <summary>
		/// Drops stored random indexes that no longer fit the matrix, for example row 7 after the
		/// matrix shrank to 5 rows.
		/// </summary>
		internal void VerifyMatrixStorage(MatrixStorage matrixStorage, MatrixEntry entry) {
			matrixStorage?.RandomizedRows?.RemoveAll(r => r >= entry.NrRows || r < 0);
			matrixStorage?.RandomizedCols?.RemoveAll(c => c >= entry.NrColumns || c < 0);
		}

		// If matrixStorage is empty, fill it with every index in Nr(X)(Y) rows
		internal void SyncRowStorage(MatrixStorage matrixStorage, MatrixEntry entry) {
			List<int> rows = matrixStorage.RandomizedRows;
			if(rows.Count == 0) {
				for(int i = 0; i < entry.NrRows; i++)
					rows.Add(i);
			}
		}

		/// <summary>
		/// Same as SyncRowStorage, filling 0 to NrColumns - 1 when the column pool is empty.
		/// </summary>
		internal void SyncColStorage(MatrixStorage matrixStorage, MatrixEntry entry) {
			List<int> cols = matrixStorage.RandomizedCols;
			if(cols.Count == 0) {
				for(int i = 0; i < entry.NrColumns; i++)
					cols.Add(i);
			}
		}

		/// <summary>
		/// Passes the OffsetMatrix choice to the matrix on every call, cached or not.
		/// </summary>
		public List<ViewModelSelectMatrixCells.Location> GetLocationsToTest(MatrixEntry entry, bool forceUpdate) {
			entry.SelectOffsetMatrix = OffsetMatrix;
			if(Locations != null && Locations.Count >= 0 && !forceUpdate) {
				return Locations;
			}

			// Storage is found per matrix by Name; when none exists a new one with empty pools is
			// created and added to the run storage, creating its list if needed.
			MatrixStorage matrixStorage = GetRunStorage()?.GetStorageForMatrix(Name);
            
			if(matrixStorage == null) {
				matrixStorage = new MatrixStorage { MatrixName = Name, RandomizedCols = new List<int>(), RandomizedRows = new List<int>() };
				RunStorage runStorage = GetRunStorage();
				if(runStorage != null) {
					if(runStorage.MatrixStorage == null)
						runStorage.MatrixStorage = new List<MatrixStorage>();
					runStorage?.MatrixStorage.Add(matrixStorage);
				}
			} else {
				// Verifying before syncing matters: stale indexes are removed first, so a pool
				// emptied by that step is then refilled with the full index range.
				VerifyMatrixStorage(matrixStorage, entry);
			}

			SyncColStorage(matrixStorage, entry);
			SyncRowStorage(matrixStorage, entry);

			List<ViewModelSelectMatrixCells.Location> locations = new List<ViewModelSelectMatrixCells.Location>();
			if(ExecuteAll) {
				for(int i = 0; i < entry.NrColumns; i++) {
					for(int j = 0; j < entry.NrRows; j++) {
						locations.Add(new ViewModelSelectMatrixCells.Location(i, j));
					}
				}
			} else {
				// Example: Row -1 and Column 3; if the row pool yields 4, currentrow becomes 5 and
				// the location added is (2, 4), as pool values are zero-based and the codes
				// 1-based.
				int currentrow = Row;
				int currentcol = Column;
				if(Row == -1 && Column == -1) {
					locations.Add(new ViewModelSelectMatrixCells.Location(
						matrixStorage.ShuffleColStorage(),
						matrixStorage.ShuffleRowStorage()));
				}
				else {
					if(Row == -1) {
						var shuffledrowindex = matrixStorage.ShuffleRowStorage();
						currentrow = shuffledrowindex + 1;
					} else if(Column == -1) {
						var shuffledcolindex = matrixStorage.ShuffleColStorage();
						currentcol = shuffledcolindex + 1;
					}

					// A column code of 0 walks every column in the chosen row, for example Column
					// 0 and Row 2 on a 3-column matrix gives (0,1), (1,1), (2,1).
					if(currentcol == 0) {
						for(int i = 0; i < entry.NrColumns; i++) {
							locations.Add(new ViewModelSelectMatrixCells.Location(i, currentrow - 1));
						}
					} else if(currentrow == 0) {
						for(int j = 0; j < entry.NrRows; j++) {
							locations.Add(new ViewModelSelectMatrixCells.Location(currentcol - 1, j));
						}
					} else if(currentrow != -2 && currentcol != -2) {
						locations.Add(new ViewModelSelectMatrixCells.Location(currentcol - 1, currentrow - 1));
					}

					// The dialog runs through WpfControlExtensions.Invoke and replaces the
					// computed list with the user's selection; if it throws, the exception goes to
					// Utils.HandleException and the earlier list is kept.
					if(Row == -2 || Column == -2) {
						WpfControlExtensions.Invoke(() => {
							try {
								var view = new ViewModelSelectMatrixCells(entry, currentrow, currentcol);
								var w = new ViewWindowSelectMatrixCells(view);
								w.ShowDialog();
								locations = view.SelectedLocations;

							} catch(Exception e) {
								Utils.HandleException(e);
							}
						});


					}
				}
			}

            Locations = locations;
            return locations;
		}

        /// <summary>
        /// The handler is attached only when a matrix is found; a failed lookup is retried on the
        /// next read of Description or OffsetMatrixEnabled.
        /// </summary>
        private void SetMatrix() {
			_matrix = GetMatrix(Name);
			if(_matrix == null)
				return;
			_matrix.PropertyChanged += (s, e) => {
				if(e.PropertyName == "Description") {
					OnPropertyChanged("Description");
				}
				if(e.PropertyName == "OffsetMatrix") {
					// Turning off the matrix's offset option also turns it off here, so this entry
					// never keeps an offset the matrix no longer offers.
					if(!_matrix.OffsetMatrix && OffsetMatrix) {
						OffsetMatrix = false;
					}

					OnPropertyChanged("OffsetMatrixEnabled");
				}

			};
		}
	}
}
