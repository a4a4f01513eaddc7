using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using WELRORA.ReportGeneratorUtilsStimulsoft;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// Base of the graph view models: the graph engine of the data provider settings and the chart
    /// commands every graph offers (reset zoom, print or edit the chart on the graph report, save
    /// it as an image). A command's parameter is the chart the user acts on; without one the graph
    /// builds its own view.
    /// </summary>
    public abstract class ViewModelBaseGraph : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// File name of the chart picture in the report folder that the graph report layout shows.
        /// </summary>
        private const string GraphPictureName = "graph.png";

        protected IGraphEngine _graphEngine = SPCModel.GetSPCDataProviderSettings()?.GraphEngine;

        public ICommand ZoomResetChartCommand { get; private set; }
        public ICommand PrintChartOnReportCommand { get; private set; }
        public ICommand EditChartOnReportCommand { get; private set; }
        public ICommand SaveChartAsImageCommand { get; private set; }

        public virtual void InitCommands()
        {
            string name = GetType().Name;
            ZoomResetChartCommand = new DelegateCommand(x => _graphEngine?.ResetZoomForChart(x), $"{name}.ZoomResetChart");
            PrintChartOnReportCommand = new DelegateCommand(x => ChartOnReport(x, false), $"{name}.PrintChartOnReport");
            EditChartOnReportCommand = new DelegateCommand(x => ChartOnReport(x, true), $"{name}.EditChartOnReport");
            SaveChartAsImageCommand = new DelegateCommand(SaveChartAsImage, $"{name}.SaveChartAsImage");
        }

        /// <summary>
        /// Title of the graph on the report and default name of its image file.
        /// </summary>
        protected abstract string GetGraphName();

        /// <summary>
        /// A new view of this graph, made by the graph engine.
        /// </summary>
        protected abstract UIElement GetViewForViewModel();

        private object ChartOf(object parameter)
        {
            return parameter ?? GetViewForViewModel();
        }

        private void ChartOnReport(object parameter, bool editMode)
        {
            IApplicationDirectories directories = SPCModel.GetApplicationDirectories();
            if (_graphEngine == null || directories == null)
            {
                return;
            }
            try
            {
                _graphEngine.SaveChart(ChartOf(parameter), Path.Combine(directories.ReportDir, GraphPictureName));
                GraphReport.Show(UtilsParentWindowTracking.GetCurrentParent(), directories, GetGraphName(), editMode);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void SaveChartAsImage(object parameter)
        {
            if (_graphEngine == null)
            {
                return;
            }
            var dialog = new SaveFileDialog
            {
                FileName = GetGraphName() + ".png",
                Filter = "PNG (*.png)|*.png"
            };
            if (dialog.ShowDialog(UtilsParentWindowTracking.GetCurrentParent()) == true)
            {
                try
                {
                    _graphEngine.SaveChart(ChartOf(parameter), dialog.FileName);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }
    }
}
