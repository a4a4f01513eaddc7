/*
 * WPF control that exposes work-area limits and a maximum rotation speed as bindable properties
 * with change notification. Setting any of the three to a new value raises PropertyChanged for
 * that property and then switches DisplayLimits on. Within this class DisplayLimits is only ever
 * set to true.
 */
namespace WELRORA.SigmaInterfaces
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;

    using WELRORA.UtilsManaged;

    /// <summary>
    /// Interaction logic for UserControlCleanToolProcedureParameters.xaml
    /// </summary>
    public partial class UserControlCleanToolProcedureParameters : UserControl, INotifyPropertyChanged
    {
        private double _workAreaMin;
        private double _workAreaMax;
        private double _rotationSpeedMax;

        private bool _displayLimits;

        public double WorkAreaMin
        {
            get { return this._workAreaMin; }
            set
            {
                // The comparison is an exact double equality, and an unchanged value returns early
                // without any notification. For example, setting 0 on a fresh control does
                // nothing, because the fields start at 0.
                if (this._workAreaMin == value) return;
                this._workAreaMin = value;
                this.OnPropertyChanged();
                this.DisplayLimits = true;
            }
        }

        public double WorkAreaMax
        {
            get { return this._workAreaMax; }
            set
            {
                if (this._workAreaMax == value) return;
                this._workAreaMax = value;
                this.OnPropertyChanged();
                this.DisplayLimits = true;
            }
        }

        public double RotationSpeedMax
        {
            get { return this._rotationSpeedMax; }
            set
            {
                if (this._rotationSpeedMax == value) return;
                this._rotationSpeedMax = value;
                this.OnPropertyChanged();
                this.DisplayLimits = true;
            }
        }

        public bool DisplayLimits
        {
            get { return this._displayLimits; }
            set
            {
                // Once DisplayLimits is true, later limit changes stop here, so it notifies only
                // on its first change.
                if (this._displayLimits == value) return;
                this._displayLimits = value;
                this.OnPropertyChanged();
            }
        }

        public UserControlCleanToolProcedureParameters()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter reports itself
        /// without a string literal.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
