/*
 * Backs the angle wizard for a shape model, mapping a start slider and an extent slider onto
 * either the find angles or the teach angles, depending on the model's FindMode. The constructor
 * sets the slider limits, loads the current angles with notifications switched off, and fills
 * LinesCollection once. Later slider moves write through to the model, raise change events for the
 * slider and the drawn lines, and rebuild LinesCollection with one negated angle per whole-degree
 * step.
 */
using System.Collections.ObjectModel;
using WELRORA.ImageProcessing.Models;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.ImageProcessing.ViewModels
{
    public class ViewModelAngleWizard : SimpleINotifyPropertyChangedImplementation
    {
        private double _angleStartSlider;
        private double _angleExtendSlider;
        private double _maxAngleStart;
        private double _minAngleStart;
        private double _maxAngleExtend;

        public ShapeModel ShapeModel { get; set; }

        /// <summary>
        /// Writes to FindAngleStart in find mode and to TeachAngleStart otherwise. The field is
        /// updated after the model, so both hold the new value before any notification.
        /// </summary>
        public double AngleStartSlider
        {
            get => _angleStartSlider;
            set
            {
                if (_angleStartSlider != value)
                {
                    if (ShapeModel.FindMode)
                    {
                        ShapeModel.FindAngleStart = value;
                    }
                    else
                    {
                        ShapeModel.TeachAngleStart = value;
                    }
                    _angleStartSlider = value;
                    if (_propagatepropertychanged)
                    {
                        OnPropertyChanged(nameof(AngleStartLine));
                        OnPropertyChanged(nameof(AngleExtendLine));
                        OnPropertyChanged(nameof(AngleStartSlider));
                        FillLinesCollection();
                    }
                }

            }
        }

        public double AngleExtendSlider
        {
            get => _angleExtendSlider;
            set
            {
                if (_angleExtendSlider != value)
                {
                    if (ShapeModel.FindMode)
                    {
                        ShapeModel.FindAngleExtend = value;
                        // In find mode the start limit shrinks so the find window ends inside the
                        // teach window. Example: teach start 0, extent 90 and find extent 30 give
                        // a maximum start of 60.
                        MaxAngleStart = (ShapeModel.TeachAngleStart + ShapeModel.TeachAngleExtend) - value;
                    }
                    else
                    {
                        ShapeModel.TeachAngleExtend = value;
                    }
                    _angleExtendSlider = value;
                    if (_propagatepropertychanged)
                    {
                        OnPropertyChanged(nameof(AngleExtendLine));
                        OnPropertyChanged(nameof(AngleExtendSlider));
                        FillLinesCollection();
                    }

                }
            }
        }

        public double MaxAngleStart
        {
            get { return this._maxAngleStart; }
            set
            {
                if (_maxAngleStart != value)
                {
                    _maxAngleStart = value;
                    OnPropertyChanged(nameof(MaxAngleStart));
                }
            }
        }

        public double MinAngleStart
        {
            get { return this._minAngleStart; }
            set
            {
                if (_minAngleStart != value)
                {
                    _minAngleStart = value;
                    OnPropertyChanged(nameof(MinAngleStart));
                }
            }
        }

        public double MaxAngleExtend
        {
            get { return this._maxAngleExtend; }
            set
            {
                if (_maxAngleExtend != value)
                {
                    _maxAngleExtend = value;
                    OnPropertyChanged(nameof(MaxAngleExtend));
                }
            }
        }

        /// <summary>
        /// Cleared only during InitializeAngles. Loading the initial angles then writes the model
        /// and fields without raising slider notifications or rebuilding the lines on each step;
        /// MaxAngleStart still notifies.
        /// </summary>
        private bool _propagatepropertychanged = true;

        /// <summary>
        /// point to draw
        /// </summary>
        public double AngleStartLine
        {
            get
            {
                // Negated start angle: a start of 30 gives -30.
                return (-1d * AngleStartSlider);
            }
        }

        public double AngleExtendLine
        {
            get
            {
                // Negated end angle: start 30 and extent 45 give -75.
                return (-1d * (AngleStartSlider + AngleExtendSlider));
            }
        }
        
        public ObservableCollection<AngleContainer> LinesCollection { get; } = new ObservableCollection<AngleContainer>();

        public ViewModelAngleWizard(ShapeModel shapeModel, bool limitAngles)
        {
            Resources.Culture = UnitAnglePreset.Culture;
            this.ShapeModel = shapeModel;

            if (limitAngles)
            {
                // Limited mode: the start may range from the teach start up to the point where the
                // find window would pass the teach end. Example: teach start -45, extent 90 and
                // find extent 30 give a start range of -45 to 15 and an extent limit of 90.
                MinAngleStart = shapeModel.TeachAngleStart;
                MaxAngleStart = shapeModel.TeachAngleStart + shapeModel.TeachAngleExtend - shapeModel.FindAngleExtend;
                MaxAngleExtend = shapeModel.TeachAngleExtend;
            }
            else
            {
                // Unlimited mode allows a start from 0 to 360 and an extent up to 360.
                MinAngleStart = 0.0d;
                MaxAngleStart = 360d;
                MaxAngleExtend = 360d;
            }
            
            InitializeAngles();
        }

        private void InitializeAngles()
        {
            _propagatepropertychanged = false;
            try
            {
                if (ShapeModel.FindMode)
                {
                    // Find mode sets the extent first, which also recomputes MaxAngleStart before
                    // the start is assigned.
                    AngleExtendSlider = ShapeModel.FindAngleExtend;
                    AngleStartSlider = ShapeModel.FindAngleStart;
                }
                else
                {
                    AngleStartSlider = ShapeModel.TeachAngleStart;
                    AngleExtendSlider = ShapeModel.TeachAngleExtend;
                }
                // With notifications off, the setters never rebuild the lines, so this single fill
                // covers both loaded angles.
                FillLinesCollection();
            }
            finally
            {
                _propagatepropertychanged = true;
            }
        }

        private void FillLinesCollection()
        {
            int increment = 1;
            // Rebuilt from scratch on each call; an extent of 0 leaves it empty.
            LinesCollection.Clear();
            if (AngleExtendSlider != 0d)
            {
                int sign = AngleExtendSlider >0 ? increment :  -1 * increment ;
                // Steps one degree at a time from the start up to and including the end. Example:
                // start 10 and extent 2.5 add -10, -11 and -12, since 13 passes 12.5.
                for (double i = AngleStartSlider; (i <= AngleStartSlider + AngleExtendSlider); i += sign)
                {
                    LinesCollection.Add(new AngleContainer { Angle = (-1d * i) });
                }
            }
        }
    }
}
