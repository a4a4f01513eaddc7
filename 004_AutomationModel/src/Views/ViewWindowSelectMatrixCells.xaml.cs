/*
 * Lets the operator choose cells on a matrix canvas held by a ViewModelSelectMatrixCells, with row
 * and column number headers built in code from the view model's labels. Two zoom factors scale the
 * canvas relative to the visible viewport. SetZoomLevel reapplies them on resize, on viewport
 * change and on each zoom click, and keeps the header scroll viewers aligned with the canvas.
 * Selection changes go to the view model: reset, randomise over the slot count or over a number
 * the operator enters, and set the slot count. OK marks ClosedWithOk and saves the selection
 * before closing; Cancel closes without doing either.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using AutomationModel.ViewModels;
using System.Linq;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowSelectMatrixCells.xaml.
    /// </summary>
    public partial class ViewWindowSelectMatrixCells : Window
    {
        #region instance fields

        private readonly ViewModelSelectMatrixCells _viewmodel;
        /// <summary>
        /// Horizontal and vertical zoom multipliers, where 1 means the canvas fits the viewport
        /// exactly. Zoom in doubles a factor and zoom out halves it with a floor of 1, so the
        /// values stay powers of two, e.g. 1, 2, 4.
        /// </summary>
        private decimal zoomFactorH = decimal.One;   
        private decimal zoomFactorV = decimal.One;

        #endregion instance fields

        #region constructor

        /// <summary>
        /// _viewmodel must be assigned before SetRowNumbers and SetColumnNumbers, which read its
        /// label lists. The headers are built once here and are not rebuilt if those lists change
        /// later.
        /// </summary>
        public ViewWindowSelectMatrixCells(ViewModelSelectMatrixCells viewmodel)
        {
            this.InitializeComponent();
            this.DataContext = viewmodel;
            this._viewmodel = viewmodel;
            this.SetRowNumbers();
            this.SetColumnNumbers();
        }

        #endregion constructor

        #region event handlers

        /// <summary>
        /// A viewport smaller than the canvas margins gives a negative size, e.g. viewport 0 with
        /// margins 5 and 5 gives -10. WPF rejects that with an ArgumentException, which is logged
        /// as expected rather than as a failure.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                this.SetZoomLevel();
            }
            catch (ArgumentException exc)
            {
                exc.HandleExpectedException(false);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// The header viewers follow the canvas offsets on every scroll event, outside the try.
        /// </summary>
        private void SelectionCanvasScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.RowNumberScrollViewer.ScrollToVerticalOffset(this.SelectionCanvasScrollViewer.VerticalOffset);
            this.ColumnNumberScrollViewer.ScrollToHorizontalOffset(this.SelectionCanvasScrollViewer.HorizontalOffset);

            try
            {
                // Pure scrolling reports no viewport change. Zoom is recomputed only when the
                // viewport grows or shrinks by at least one pixel, for instance when a scroll bar
                // appears.
                if (Math.Abs(e.ViewportWidthChange) >= 1 || Math.Abs(e.ViewportHeightChange) >= 1)
                {
                    this.SetZoomLevel();
                }
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void ButtonZoomInH_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonZoomInH_Click));
            try
            {
                // There is no upper limit: each click doubles the factor, 1 to 2 to 4, and so
                // doubles the canvas width.
                this.zoomFactorH = this.zoomFactorH * 2;
                this.SetZoomLevel();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void ButtonZoomOutH_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonZoomOutH_Click));
            try
            {
                // Halves the factor with a floor of 1: 2 becomes 1, and 1 stays 1 because 0.5 is
                // raised back to 1.
                this.zoomFactorH = Math.Max(1, this.zoomFactorH / 2);
                this.SetZoomLevel();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void ButtonZoomInV_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonZoomInV_Click));
            try
            {
                this.zoomFactorV = this.zoomFactorV * 2;
                this.SetZoomLevel();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void ButtonZoomOutV_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonZoomOutV_Click));
            try
            {
                // Applies the same floor of 1 as the horizontal zoom out.
                this.zoomFactorV = Math.Max(1, this.zoomFactorV / 2);
                this.SetZoomLevel();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void ButtonResetSelection_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonResetSelection_Click));
            try
            {
                this._viewmodel.ResetSelectionInStorage();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void ButtonRandomise_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonRandomise_Click));
            try
            {
                var count = 0;

                // A positive slot count is used directly. With zero or less the operator is asked
                // for a number, and cancelling that dialog (null or false result) leaves the
                // selection unchanged.
                if (this._viewmodel.NumberOfSlots > 0)
                {
                    count = this._viewmodel.NumberOfSlots;
                }
                else
                {
                    var viewmodelEnterNumberToRandomise = new ViewModelViewWindowChooseNumberRandomise();
                    var viewEnterNumberToRandomise = new ViewWindowChooseNumberRandomise(viewmodelEnterNumberToRandomise);
                    if (UtilsParentWindowTracking.WrapAroundShowDialogWindow(viewEnterNumberToRandomise).GetValueOrDefault())
                    {
                        count = viewmodelEnterNumberToRandomise.Number;
                    }
                    else
                    {
                        return;
                    }
                }

                this._viewmodel.Randomise(count);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void ButtonSetNrOfLeadframeSlots_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonSetNrOfLeadframeSlots_Click));
            try
            {
                var viewmodelEnterNumberToRandomise = new ViewModelViewWindowChooseNumberRandomise();
                // The dialog opens with a title and the current slot count. Only a true result
                // writes the entered number back, so later Randomise clicks use it without asking.
                var viewEnterNumberToRandomise = new ViewWindowChooseNumberRandomise(viewmodelEnterNumberToRandomise, "Set number of slots", this._viewmodel.NumberOfSlots);
                if (UtilsParentWindowTracking.WrapAroundShowDialogWindow(viewEnterNumberToRandomise).GetValueOrDefault())
                {
                    this._viewmodel.NumberOfSlots = viewmodelEnterNumberToRandomise.Number;
                }
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonCancel_Click));
            try
            {
                // Closes without saving, leaving ClosedWithOk as it was.
                this.Close();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonOK_Click));
            try
            {
                // ClosedWithOk is set before saving. If saving throws, the exception is reported
                // and the window stays open with the flag already set.
                this._viewmodel.ClosedWithOk = true;
                this._viewmodel.SaveSelectionInStorage();

                this.Close();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        #endregion event handlers

        #region Helper methods

        private void SetRowNumbers()
        {
            // Each label adds one row definition and one child, so Children.Count before the add
            // equals the new row index; e.g. the third label lands in row 2. This relies on the
            // container starting empty. New RowDefinitions are star-sized, so the labels share the
            // height evenly.
            foreach (var rowNumber in this._viewmodel.RowNumbers)
            {
                this.RowNumberContainer.RowDefinitions.Add(new RowDefinition());

                var grid = new Grid();
                grid.Children.Add(new TextBlock { Foreground = Brushes.White, Text = rowNumber });
                Grid.SetRow(grid, this.RowNumberContainer.Children.Count);
                this.RowNumberContainer.Children.Add(grid);
            }
        }

        private void SetColumnNumbers()
        {
            foreach (var columnNumber in this._viewmodel.ColumnNumbers)
            {
                // Mirrors SetRowNumbers for columns, placing each label by its index and sharing
                // the width evenly.
                this.ColumnNumberContainer.ColumnDefinitions.Add(new ColumnDefinition());

                var grid = new Grid();
                grid.Children.Add(new TextBlock { Foreground = Brushes.White, Text = columnNumber });
                Grid.SetColumn(grid, this.ColumnNumberContainer.Children.Count);
                this.ColumnNumberContainer.Children.Add(grid);
            }
        }

        private void SetZoomLevel()
        {
            // hide scrollbar if not needed
            this.SelectionCanvasScrollViewer.HorizontalScrollBarVisibility = this.zoomFactorH == decimal.One ? ScrollBarVisibility.Hidden : ScrollBarVisibility.Visible;
            this.SelectionCanvasScrollViewer.VerticalScrollBarVisibility = this.zoomFactorV == decimal.One ? ScrollBarVisibility.Hidden : ScrollBarVisibility.Visible;

            // prevent double scroll bar (because unhiding the above scrollbar can happen a little later)
            this.RowNumberScrollViewer.HorizontalScrollBarVisibility = this.SelectionCanvasScrollViewer.HorizontalScrollBarVisibility;
            this.ColumnNumberScrollViewer.VerticalScrollBarVisibility = this.SelectionCanvasScrollViewer.VerticalScrollBarVisibility;
            // Realigns the header viewers with the canvas offsets, the same as ScrollChanged does.
            this.RowNumberScrollViewer.ScrollToVerticalOffset(this.SelectionCanvasScrollViewer.VerticalOffset);
            this.ColumnNumberScrollViewer.ScrollToHorizontalOffset(this.SelectionCanvasScrollViewer.HorizontalOffset);

            // Zoom out is only possible above 1, which matches the floor applied in the click
            // handlers.
            this.ButtonZoomOutH.IsEnabled = this.zoomFactorH > decimal.One;
            this.ButtonZoomOutV.IsEnabled = this.zoomFactorV > decimal.One;

            // Canvas size is the viewport minus the canvas margins, times the zoom factor. For
            // example, viewport 800, margins 10 and 10, and factor 2 give a width of 1560. Decimal
            // arithmetic keeps the power-of-two factors exact.
            var viewerWidth = this.SelectionCanvasScrollViewer.ViewportWidth - this.SelectionCanvas.Margin.Left - this.SelectionCanvas.Margin.Right;
            var viewerHeight = this.SelectionCanvasScrollViewer.ViewportHeight - this.SelectionCanvas.Margin.Top - this.SelectionCanvas.Margin.Bottom;
            this.SelectionCanvas.Width = (double)((decimal)viewerWidth * this.zoomFactorH);
            this.SelectionCanvas.Height = (double)((decimal)viewerHeight * this.zoomFactorV);
            // The header containers follow the canvas size, 4 pixels smaller, so their star rows
            // and columns stretch across about the same span as the canvas.
            this.RowNumberContainer.Height = this.SelectionCanvas.Height - 4;
            this.ColumnNumberContainer.Width = this.SelectionCanvas.Width - 4;
        }

        #endregion Helper methods
    }
}
