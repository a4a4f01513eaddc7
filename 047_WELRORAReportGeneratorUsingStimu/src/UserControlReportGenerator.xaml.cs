/*
 * Settings panel for the report templates: it lists the files in the generator's Reports folder
 * and is its own DataContext, so the XAML binds to TemplateFiles. A button for each template
 * restores that file from its embedded resource, and another button restores all of them. Both
 * handlers log the operator action first and pass any exception to Utils.HandleException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.ReportGeneratorUsingStimulsoft.Exceptions;

namespace WELRORA.ReportGeneratorUsingStimulsoft
{
    /// <summary>
    /// Interaction logic for UserControlReportGenerator.xaml
    /// </summary>
    public partial class UserControlReportGenerator : UserControlNotifyPropertyChanged
    {

        private readonly ReportGenerator reportGenerator;
        private List<String> _templateFiles;

        public List<String> TemplateFiles
        {
            get { return _templateFiles; }
            set
            {
                // Raises a change notification only when a different list instance is assigned;
                // editing the list in place sends no notification.
                if (_templateFiles != value)
                {
                    _templateFiles = value;
                    OnPropertyChanged("TemplateFiles");
                }
            }
        }

        /// <summary>
        /// Required for design
        /// </summary>
        public UserControlReportGenerator()
        {
            InitializeComponent();
            DataContext = this;
        }

        public UserControlReportGenerator(ReportGenerator reportGenerator)
            : this()
        {
            this.reportGenerator = reportGenerator;
            // Full file paths taken once at construction; the list is not read again after a
            // button restores files.
            this.TemplateFiles = new List<String>(Directory.GetFiles(reportGenerator.reportDir));
        }

        private void btnDefaultReport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnDefaultReport_Click");
            try
            {
                Button button = sender as Button;
                if (button != null)
                {
                    // The button's DataContext is expected to be a template path string; any other
                    // value throws, and the catch below handles it.
                    string templateFile = (string)button.DataContext;
                    reportGenerator.CopyResourceToFile(templateFile);
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnSetReportTemplatesToDefault_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnSetReportTemplatesToDefault_Click");
            try
            {
                reportGenerator.OverwriteDefaultReportFiles();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

    }
}
