using System.Collections.ObjectModel;
using WELRORA.CameraService.UI.Models;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.CameraService.UI.ViewModels
{
    /// <summary>
    /// The view model of user control UserControlFiducial.
    /// </summary>
    public class ViewModelFiducial : BindableBase
    {
        private double _centerX;
        private double _centerY;
        private double _width;
        private double _height;
        private double _angle;
        private bool _isRecognized;
        private ObservableCollection<FiducialSegment> _fiducialSegments;

        /// <summary>
        /// Determines whether the fiducial was recognized.
        /// </summary>
        public bool IsRecognized
        {
            get => _isRecognized;
            set => SetProperty(ref _isRecognized, value);
        }

        /// <summary>
        /// The segments of the fiducial rectangle.
        /// </summary>
        public ObservableCollection<FiducialSegment> FiducialSegments
        {
            get => _fiducialSegments;
            private set => SetProperty(ref _fiducialSegments, value);
        }

        /// <summary>
        /// Constructor of ViewModelFiducial.
        /// </summary>
        /// <param name="isRecognized">Determines whether the fiducial was recognized.</param>
        public ViewModelFiducial(bool isRecognized)
        {
            FiducialSegments = new ObservableCollection<FiducialSegment>();

            IsRecognized = isRecognized;
        }

        /// <summary>
        /// Update all values to paint the fiducial.
        /// </summary>
        /// <param name="x">The center X coordinate of the fiducial in millimeters.</param>
        /// <param name="y">The center Y coordinate of the fiducial in millimeters.</param>
        /// <param name="width">The width of the fiducial in millimeters.</param>
        /// <param name="height">The height of the fiducial in millimeters.</param>
        /// <param name="angle">The rotation angle of the fiducial in degrees.</param>
        public void UpdateFiducialPosition(double x, double y, double width, double height, double angle)
        {
            _centerX = x;
            _centerY = y;
            _width = width;
            _height = height;
            _angle = angle;

            UpdateFiducialSegments();
        }

        private void UpdateFiducialSegments()
        {
            // The list is rebuilt from scratch on each update; the view sees one Reset and then
            // ten additions.
            FiducialSegments.Clear();

            // Y grows upwards here: bottom is the center minus half the height. With center 10 and
            // height 4, bottom is 8 and top 12.
            double left = _centerX - 0.5 * _width;
            double right = _centerX + 0.5 * _width;
            double bottom = _centerY - 0.5 * _height;
            double top = _centerY + 0.5 * _height;

            // frame
            FiducialSegments.Add(GetRotatedFiducialSegment(left, bottom, right, bottom));
            FiducialSegments.Add(GetRotatedFiducialSegment(left, top, right, top));
            FiducialSegments.Add(GetRotatedFiducialSegment(left, bottom, left, top));
            FiducialSegments.Add(GetRotatedFiducialSegment(right, bottom, right, top));

            // horizontal center cross
            FiducialSegments.Add(GetRotatedFiducialSegment(left, _centerY - 1, right, _centerY - 1));
            FiducialSegments.Add(GetRotatedFiducialSegment(left, _centerY, right, _centerY, true));
            FiducialSegments.Add(GetRotatedFiducialSegment(left, _centerY + 1, right, _centerY + 1));

            // vertical center cross
            FiducialSegments.Add(GetRotatedFiducialSegment(_centerX - 1, bottom, _centerX - 1, top));
            FiducialSegments.Add(GetRotatedFiducialSegment(_centerX, bottom, _centerX, top, true));
            FiducialSegments.Add(GetRotatedFiducialSegment(_centerX + 1, bottom, _centerX + 1, top));
        }

        private FiducialSegment GetRotatedFiducialSegment(double x1, double y1, double x2, double y2, bool isCenterCross = false)
        {
            // A rotation about the fiducial center; at 90 degrees cos is 0 and sin is 1, so an
            // offset (1, 0) becomes (0, 1).
            double angleRad = _angle * (System.Math.PI / 180);
            double aAngleRad = System.Math.Cos(angleRad);
            double bAngleRad = System.Math.Sin(angleRad);

            var fiducialSegment = new FiducialSegment
            {
                X1 = aAngleRad * (x1 - _centerX) - bAngleRad * (y1 - _centerY) + _centerX,
                Y1 = bAngleRad * (x1 - _centerX) + aAngleRad * (y1 - _centerY) + _centerY,
                X2 = aAngleRad * (x2 - _centerX) - bAngleRad * (y2 - _centerY) + _centerX,
                Y2 = bAngleRad * (x2 - _centerX) + aAngleRad * (y2 - _centerY) + _centerY,
                IsCenterCrossSegment = isCenterCross,
                IsRecognized = IsRecognized
            };

            return fiducialSegment;
        }
    }
}
