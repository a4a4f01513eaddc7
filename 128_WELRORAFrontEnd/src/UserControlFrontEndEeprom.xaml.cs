/*
 * Edits the temperature coefficient lookup table of an ADCFrontEndEeprom in a DataGrid. On Loaded
 * the grid is bound to an observable collection of TempCoefficientWithDesiredValues rows, taken
 * either from the caller's list or converted from the eeprom's own table. The insert and delete
 * menu items change that collection at the selected row, and committed row edits sanitize the
 * edited row. Delete, committed edits and the refresh button then run RefreshSafe, which sorts the
 * rows, recomputes slopes and writes the converted rows back to the eeprom. Until that step runs,
 * grid changes are not in the eeprom; the eeprom is also the DataContext for the XAML bindings.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using UtilsManaged = WELRORA.UtilsManaged;
using UtilsManaged45 = WELRORA.UtilsManaged45;

namespace WELRORA.FrontEnd
{
    /// <summary>
    /// Interaction logic for 
    /// UserControlFrontEndEeprom.xaml
    /// </summary>
    public partial class UserControlFrontEndEeprom
    : UserControl
    {
        /// <summary>
        /// Set only by the parameterized constructor; every handler below reads it, so the
        /// parameterless constructor alone leaves them without a table to work on.
        /// </summary>
        private ADCFrontEndEeprom eeprom;
        private IVRefProvider vRefProvider;
        private IList<TempCoefficientWithDesiredValues> originalTable;
        private ObservableCollection<TempCoefficientWithDesiredValues>
            tempCoefficientLookupTable;

        /// <summary>
        /// Reads the provider on every access, so it requires the parameterized constructor, where
        /// vRefProvider is assigned.
        /// </summary>
        public double VRef
        {
            get
            {
                return this.vRefProvider.VRef;
            }
        }

        /// <summary>
        /// Initializes a new instance of the UserControlFrontEndEeprom class.
        /// </summary>
        ///
        public UserControlFrontEndEeprom()
        {
            InitializeComponent();
        }

        public UserControlFrontEndEeprom(
              ADCFrontEndEeprom eeprom
            , IVRefProvider vRefProvider
            , IList<TempCoefficientWithDesiredValues> tempCoefficients = null
        ) :
              this()
        {
            this.DataContext = eeprom;
            this.eeprom = eeprom;
            this.vRefProvider = vRefProvider;
            // Loaded can fire more than once, for example when the control is taken out of the
            // visual tree and added back, so the handler decides each time where the rows come
            // from.
            this.Loaded += (s, e) =>
              {
                  if (null != tempCoefficients && null != this.tempCoefficientLookupTable)
                  {
                      // Built from the caller's list on an earlier Loaded; the edited rows are
                      // kept as they are.
                  }
                  else if (null == tempCoefficients)
                  {
                      // With no caller list, the rows are rebuilt from the eeprom's current table
                      // on each Loaded.
                      this.tempCoefficientLookupTable = UserControlFrontEndEeprom.FromList(
                          eeprom.TempCoefficientLookupTable);
                      this.originalTable = this.tempCoefficientLookupTable;
                  }
                  else
                  {
                      this.originalTable = tempCoefficients; // same reference, no copying
                      this.tempCoefficientLookupTable =
                          new ObservableCollection<TempCoefficientWithDesiredValues>(
                              this.originalTable
                          );
                  }
                  this.dataGridTemperatureCoefficients
                      .ItemsSource = this.tempCoefficientLookupTable;
              };
        }

        /// <summary>
        /// Wraps the converted rows in an ObservableCollection so inserts and removals show up in
        /// the grid without rebinding.
        /// </summary>
        private static ObservableCollection<TempCoefficientWithDesiredValues> FromList(
            IList<TempCoefficient> tempCoefficients
        )
        {
            return new ObservableCollection<TempCoefficientWithDesiredValues>(
                TempCoefficientWithDesiredValues.Convert(tempCoefficients));
        }
    
        private void miListViewTemperatureCoefficientInsert_Click(object sender, RoutedEventArgs e)
        {
            UtilsManaged45.Utils45.OperatorLogSend(
                this
              , "miListViewTemperatureCoefficientInsert_Click"
            );

            try
            {
                // Inserts before the selected row; with no selection SelectedIndex is -1, Insert
                // throws, and the catch below handles it. No RefreshSafe here, so the new row
                // reaches the eeprom only on a later refresh, commit or delete.
                this.tempCoefficientLookupTable.Insert(
                    this.dataGridTemperatureCoefficients.SelectedIndex,
                    new TempCoefficientWithDesiredValues()
                );
                System.Diagnostics.Trace.WriteLine(string.Format(
                      "tempCoefficientLookupTable: {0}"
                    , this.tempCoefficientLookupTable.ToString()
                ));
                System.Diagnostics.Trace.WriteLine(string.Format(
                      "eeprom.TempCoefficientLookupTable: {0}"
                    , this.eeprom.TempCoefficientLookupTable.ToString()
                ));
            }
            catch (Exception ex)
            {
                UtilsManaged.Utils.HandleException(ex, false);
            }
        }

        private void miListViewTemperatureCoefficientDelete_Click(
              object sender
            , RoutedEventArgs e
        )
        {            
            UtilsManaged45.Utils45.OperatorLogSend(
                this
              , "miListViewTemperatureCoefficientDelete_Click"
            );

            try
            {
                // With no row selected v is null, the next line throws, and the catch below
                // handles it.
                var v = this.dataGridTemperatureCoefficients.SelectedItem 
                    as TempCoefficientWithDesiredValues;
                // Rows with T = 32767 AD counts are the sentinel rows the message describes, and
                // they are never removed here.
                if (32767 == v.TInADCounts)
                {
                    UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(
                        Window.GetWindow(this),
                        "Cannot delete the last entry" + Environment.NewLine
                        + "(the one with the sentinel (T = 32767 [AD Counts])" + Environment.NewLine 
                        + " and the checksum for the temperature table (in column of 'slope factor gain dac'))", false);
                    return;
                }
                this.tempCoefficientLookupTable.RemoveAt(
                    this.dataGridTemperatureCoefficients.SelectedIndex);
                // Re-sorts, recomputes slopes and copies the shortened table into the eeprom.
                this.RefreshSafe();
                System.Diagnostics.Trace.WriteLine(string.Format(
                      "tempCoefficientLookupTable: {0}"
                    , this.tempCoefficientLookupTable.ToString()
                ));
                System.Diagnostics.Trace.WriteLine(string.Format(
                      "eeprom.TempCoefficientLookupTable: {0}"
                    , this.eeprom.TempCoefficientLookupTable.ToString()
                ));
            }
            catch (Exception ex)
            {
                UtilsManaged.Utils.HandleException(ex, false);
            }
        }

        private void dataGridTemperatureCoefficients_RowEditEnding(
              object sender
            , DataGridRowEditEndingEventArgs e
        )
        {
            UtilsManaged45.Utils45.LogFunctionCall(
                  this
                , "dataGridTemperatureCoefficients_RowEditEnding"
            );

            try
            {
                // Cancelled edits change nothing, so only commits are sanitized and refreshed.
                if (DataGridEditAction.Commit == e.EditAction)
                {
                    TempCoefficientWithDesiredValues tc
                        = e.Row.Item as TempCoefficientWithDesiredValues;
                    // At Background priority this runs after the grid has finished the current
                    // commit, so the collection is not re-sorted while the row is still in edit
                    // mode.
                    this.Dispatcher.BeginInvoke(
                        (Action)(() =>
                        {
                            tc.Sanitize();
                            this.RefreshSafe();
                        }),
                        System.Windows.Threading.DispatcherPriority.Background);
                }
            }
            catch (Exception ex)
            {
                UtilsManaged.Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Sorting comes first, so the slopes are computed over rows in temperature order; the
        /// result replaces the eeprom's table as a whole.
        /// </summary>
        private void RefreshSafe()
        {
            try
            {
                TempCoefficientWithDesiredValues.SortInTemperature(
                    this.tempCoefficientLookupTable);
                TempCoefficientWithDesiredValues.CalculateSlopesInADCounts(
                    this.tempCoefficientLookupTable);
                this.eeprom.TempCoefficientLookupTable =
                  TempCoefficientWithDesiredValues.Convert(
                      this.tempCoefficientLookupTable);
            }
            catch (Exception ex)
            {
                UtilsManaged.Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// No try block is needed here, because RefreshSafe handles its own exceptions.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            UtilsManaged45.Utils45.OperatorLogSend(
                this
              , "btnRefresh_Click"
            );

            this.RefreshSafe();
        }
    }
}
