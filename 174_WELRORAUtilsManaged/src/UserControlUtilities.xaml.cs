using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// This logic behind the UserControlUtilities.xaml component.
    /// </summary>
    public partial class UserControlUtilities: INotifyPropertyChanged
    {

        #region Properties

        /// <summary>
        /// The build number of the embedded software
        /// </summary>
        private int _build;
        /// <summary>
        /// The build number of the embedded software
        /// </summary>
        public int Build
        {
            get
            {
                return _build;
            }
            set
            {
                // The equality check keeps PropertyChanged from firing when the value is
                // unchanged. The other setters follow the same rule.
                if (_build != value)
                {
                    _build = value;
                    OnPropertyChanged("Build");
                }
            }
        }


        /// <summary>
        /// The revision number of the embedded software, in this case this is not revision as in 'IsUpdated'!
        /// </summary>
        private int _revision;
        /// <summary>
        /// The revision number of the embedded software, in this case this is not revision as in 'IsUpdated'!
        /// </summary>
        public int Revision
        {
            get
            {
                return _revision;
            }
            set
            {
                if (_revision != value)
                {
                    _revision = value;
                    OnPropertyChanged("Revision");
                }
            }
        }


        /// <summary>
        /// The compilation date of the embedded software
        /// </summary>
        private string _date;
        /// <summary>
        /// The compilation date of the embedded software
        /// </summary>
        public string Date
        {
            get
            {
                return _date;
            }
            set
            {
                if (_date != value)
                {
                    _date = value;
                    OnPropertyChanged("Date");
                }
            }
        }


        /// <summary>
        /// The compilation time of the embedded software
        /// </summary>
        private string _time;
        /// <summary>
        /// The compilation time of the embedded software
        /// </summary>
        public string Time
        {
            get
            {
                return _time;
            }
            set
            {
                if (_time != value)
                {
                    _time = value;
                    OnPropertyChanged("Time");
                }
            }
        }

        #endregion


        #region Constructor

        /// <summary>
        /// Instantiates the UI of the class.
        /// </summary>
        public UserControlUtilities()
        {
            InitializeComponent();
            // The XAML bindings resolve against this control's own properties.
            this.DataContext = this;
        }

        #endregion Constructor


        #region Event Handlers

        /// <summary>
        /// updates the user control when the time gets changed in the userinterface
        /// </summary>
        private void TimeUpdated(object sender, DataTransferEventArgs e)
        {
            // Logs the operator action under the handler name before any work.
            Utils.OperatorLogSend(this, MethodBase.GetCurrentMethod().Name);
            try
            {
                // SourceUpdated fires only when an edit flows from a TextBox into a property.
                // Values set by the update methods therefore do not re-trigger these handlers, and
                // the fields do not update each other in a loop.
                UpdateBuildRevision();
            }
            catch (Exception ex)
            {
                // A parse failure is handed on, leaving Build and Revision unchanged.
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// updates the user control when the date gets changed in the userinterface
        /// </summary>
        private void DateUpdated(object sender, DataTransferEventArgs e)
        {
            Utils.OperatorLogSend(this, MethodBase.GetCurrentMethod().Name);
            try
            {
                UpdateBuildRevision();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// updates the user control when the revision gets changed in the userinterface
        /// </summary>
        private void RevisionUpdated(object sender, DataTransferEventArgs e)
        {
            Utils.OperatorLogSend(this, MethodBase.GetCurrentMethod().Name);
            try
            {
                // Editing build or revision recomputes date and time. Editing date or time
                // recomputes build and revision.
                UpdateDateTime();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// updates the user control when the build gets changed in the userinterface
        /// </summary>
        private void BuildUpdated(object sender, DataTransferEventArgs e)
        {
            Utils.OperatorLogSend(this, MethodBase.GetCurrentMethod().Name);
            try
            {
                UpdateDateTime();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        #endregion Event Handlers



        /// <summary>
        /// This function transforms the shown DateTime in precise Build and Revision information to the embedded software.
        /// </summary>
        private void UpdateBuildRevision()
        {
            //Date converter needs date and time as input.
            DateTime dtStamp;
            // Without a time only the date is parsed, so the stamp falls at midnight.
            if (Time == null)
            {
                // Date must match "yyyy-MM-dd" exactly. Otherwise ParseExact throws
                // FormatException, and a null Date also throws.
                dtStamp = DateTime.ParseExact(Date, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            else
            {
                // An empty Time is not null and leaves a trailing space, which fails the
                // "yyyy-MM-dd HH:mm:ss" pattern.
                dtStamp = DateTime.ParseExact((Date + " "+ Time), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }

            int build, revision;
            Utils.DateTimeToBuildAndRevisionNumber(dtStamp, out build, out revision);

            Build = build;
            Revision = revision;
        }

        /// <summary>
        /// This function updates the Date and Time properties which are used in the UI.
        /// </summary>
        private void UpdateDateTime()
        {
            DateTime timestamp = Utils.BuildAndRevisionToDateTime(Build, Revision);
            // Uses the same patterns as the parser so the shown text can be edited and parsed
            // back.
            Date = timestamp.ToString("yyyy-MM-dd");
            Time = timestamp.ToString("HH:mm:ss");
        }

        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Propagator for the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="name">Name of the property that has been changed.</param>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
