namespace ImageMeasurementTool.ViewModels
{
    using WELRORA.UtilsManaged45;

    /// <summary>
    /// Sizes of what is drawn over the image, in image pixels, so that lines, handles and labels
    /// keep their size on screen whatever the zoom: the screen size divided by the canvas scale.
    /// </summary>
    public class Dimensions : SimpleINotifyPropertyChangedImplementation
    {
        private const double HandleSizeOnScreen = 10;

        private double _scale = 1;

        public double StrokeThickness => Settings.Default.StrokeThickness / _scale;

        public double TextSize => Settings.Default.TextSize / _scale;

        public double HandleSize => HandleSizeOnScreen / _scale;

        public void SetScale(double scale)
        {
            if (scale <= 0)
            {
                return;
            }

            _scale = scale;
            OnPropertyChanged(nameof(StrokeThickness));
            OnPropertyChanged(nameof(TextSize));
            OnPropertyChanged(nameof(HandleSize));
        }
    }
}
