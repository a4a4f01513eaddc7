/*
 * Holds editable display settings (text size and stroke thickness, each clamped) and converts
 * between pixel size and the image's field-of-view width; Save persists only the two display
 * values to Settings.Default.
 */
namespace ImageMeasurementTool.ViewModels
{  
    using System;
    using WELRORA.UtilsManaged45;
    
    public class ViewModelSettings : SimpleINotifyPropertyChangedImplementation
    {
        #region Members

        private double _imageWidth;

        private double _textSize;
        private double _strokeThickness;
        private double _foVWidth;

        #endregion

        #region Properties

        public double TextSize
        {
            get { return _textSize; }
            set
            {
                _textSize = Math.Max(Math.Min(value, 30), 6);
                OnPropertyChanged(nameof(TextSize));
            }
        }

        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set
            {
                _strokeThickness = Math.Max(Math.Min(value, 30), 1);
                OnPropertyChanged(nameof(StrokeThickness));
            }
        }

        public double FoVWidth
        {
            get { return _foVWidth; }
            set
            {
                // Negative widths become 0, which gives a pixel size of 0.
                _foVWidth = Math.Max(value, 0);
                OnPropertyChanged(nameof(FoVWidth));
            }
        }

        /// <summary>
        /// Inverse of the constructor: pixel size 0.5 with image width 2000 gives FoVWidth 1000,
        /// and changing FoVWidth to 1500 gives 0.75.
        /// </summary>
        public double PixelSize => _foVWidth / _imageWidth;

        #endregion

        #region Lifecycle

        public ViewModelSettings(double pixelSize, double imageWidth)
        {
            // _imageWidth stays fixed after construction, so PixelSize always divides by the width
            // given here.
            _imageWidth = imageWidth;
            TextSize = Settings.Default.TextSize;
            StrokeThickness = Settings.Default.StrokeThickness;
            FoVWidth = pixelSize * imageWidth;
        }

        public void Save()
        {
            Settings.Default.TextSize = TextSize;
            Settings.Default.StrokeThickness = StrokeThickness;
            Settings.Default.Save();
        }

        #endregion

    }
}
