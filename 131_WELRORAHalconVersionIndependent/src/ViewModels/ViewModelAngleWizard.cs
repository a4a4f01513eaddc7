/*
 * Viewmodel for a wizard that sets a shape model's start angle and angle range with two sliders.
 * Each slider writes directly into the shape model, to the find or teach angles depending on
 * FindMode, and redraws a fan of lines one degree apart in LinesCollection. The line properties
 * negate the angles for the UI element. While the sliders are loaded from the model, notifications
 * are switched off, so the lines are built once at the end.
 */
using System.Collections.ObjectModel;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.Halcon.VersionIndependent.ViewModels
{
    public class ViewModelAngleWizard : SimpleINotifyPropertyChangedImplementation
    {
        #region data
        #region fields

        private double _angleStartSlider;
        private double _angleExtendSlider;

        #endregion fields

        #region properties

        private bool _propagatepropertychanged = true; // ensures property change of first angle is executed last.

        /// <summary>
        /// Rebuilt from scratch after each slider change, so bound views see a Clear followed by
        /// one Add per line.
        /// </summary>
        public ObservableCollection<AngleContainer> LinesCollection { get; } = new ObservableCollection<AngleContainer>();

        /// <summary>
        /// This is the underlying shapemodel, this is not a copy !
        /// </summary>
        public ShapeModel ShapeModel { get; set; }

        /// <summary>
        /// amount of teach or find angle
        /// </summary>
        public double AngleStartSlider
        {
            get
            {
                return _angleStartSlider;
            }
            set
            {
                // Assigning the same angle again returns early, so it neither writes to the model
                // nor redraws.
                if (_angleStartSlider != value)
                {
                    // FindMode is checked on every set, so changing it later sends later slider
                    // moves to the other pair of angles.
                    if (ShapeModel.FindMode)
                    {
                        this.ShapeModel.FindAngleStart = value;
                    }
                    else
                    {
                        this.ShapeModel.TeachAngleStart = value;
                    }
                    _angleStartSlider = value;
                    if (_propagatepropertychanged)
                    {
                        // AngleExtendLine is raised here too because it includes the start angle.
                        OnPropertyChanged(nameof(AngleStartLine));
                        OnPropertyChanged(nameof(AngleExtendLine));
                        OnPropertyChanged(nameof(AngleStartSlider));
                        this.FillLinesCollection();
                    }
                }
            }
        }

        /// <summary>
        /// total amount of teach or find angle
        /// </summary>
        public double AngleExtendSlider
        {
            get
            {
                return _angleExtendSlider;
            }
            set
            {
                if (_angleExtendSlider != value)
                {
                    if (ShapeModel.FindMode)
                    {
                        this.ShapeModel.FindAngleExtend = value;
                    }
                    else
                    {
                        this.ShapeModel.TeachAngleExtend = value;
                    }
                    _angleExtendSlider = value;
                    if (_propagatepropertychanged)
                    {
                        // Only the end line depends on the range, so AngleStartLine is not raised
                        // here.
                        OnPropertyChanged(nameof(AngleExtendLine));
                        OnPropertyChanged(nameof(AngleExtendSlider));
                        this.FillLinesCollection();
                    }
                }
            }
        }

        /// <summary>
        /// returns start line value for ui element
        /// </summary>
        public double AngleStartLine => -1d * AngleStartSlider;

        /// <summary>
        /// returns end line value for ui element
        /// </summary>
        public double AngleExtendLine => -1d * (AngleStartSlider + AngleExtendSlider);


        #endregion properties
        #endregion data
        #region ctor
        public ViewModelAngleWizard(ShapeModel shapeModel)
        {

            // Sets the culture on the static Resources class, so every resource text looked up
            // after this uses the angle preset's culture.
            Resources.Culture = UnitAnglePreset.Culture;
            this.ShapeModel = shapeModel;
            this.InitializeAngles();
        }
        #endregion ctor
        #region methods

        /// <summary>
        /// fill the angle amounts to start with
        /// </summary>
        private void InitializeAngles()
        {
            // Notifications and redraws are held back while both sliders are loaded; the finally
            // block turns them back on even if a set throws.
            this._propagatepropertychanged = false;
            try
            {
                if (!ShapeModel.FindMode)
                {
                    this.AngleStartSlider = this.ShapeModel.TeachAngleStart;
                    this.AngleExtendSlider = this.ShapeModel.TeachAngleExtend;
                }
                else
                {
                    this.AngleExtendSlider = this.ShapeModel.FindAngleExtend;
                    this.AngleStartSlider = this.ShapeModel.FindAngleStart;
                }
                // A single redraw after both values are set, because the setters skipped it.
                this.FillLinesCollection();
            }
            finally
            {
                this._propagatepropertychanged = true;
            }
        }

        /// <summary>
        /// used to draw the collection of angles in the wizard
        /// </summary>
        private void FillLinesCollection()
        {
            // One degree between neighbouring lines.
            int increment = 1;
            this.LinesCollection.Clear();
            // A zero range draws no lines at all.
            if (this.AngleExtendSlider != 0)
            {
                int direction = this.AngleExtendSlider > 0 ? increment : -1 * increment;
                double current = this.AngleStartSlider;
                // Example: start 10 and extend 3 add 10, 11, 12 and 13; start 10.5 and extend 2
                // add 10.5, 11.5 and 12.5, because the end value itself is included.
                for (; current <= this.AngleStartSlider + this.AngleExtendSlider; current += direction)
                {
                    // Each angle is negated, the same sign convention as AngleStartLine and
                    // AngleExtendLine.
                    this.LinesCollection.Add(new AngleContainer
                    {
                        Angle = -1d * current

                    });
                }
            }
        }
        #endregion methods
    }
}
