/*
 * Base geometry for everything drawn over the image: two rounded corner points plus a rotation,
 * with change notifications that also refresh each derived value such as sizes, margins and
 * labels. Move, Rotate and the Rectangle override of Resize funnel into TrySetCoordinates, which
 * computes the rotated bounding box and drops the change unless that box lies inside ImageWidth by
 * ImageHeight. Subclasses supply the measurement text and the label position.
 */
namespace ImageMeasurementTool.Shapes
{
    using System;
    using System.Windows;
    using System.Xml.Serialization;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    public abstract class Shape : SimpleINotifyPropertyChangedImplementation
    {
        #region Members

        private double _x1;
        private double _y1;
        private double _x2;
        private double _y2;
        private double _rotation;

        private bool _selected;

        [XmlIgnore]
        private double _pixelSize;

        #endregion

        #region Properties

        public double X1
        {
            get { return _x1; }
            set
            {
                // Coordinates are rounded to whole pixels on every write (Math.Round, so halves go
                // to the even neighbour); the events that follow cover the properties computed
                // from X1.
                _x1 = Math.Round(value);
                OnPropertyChanged(nameof(X1));
                OnPropertyChanged(nameof(MarginX1Y1));
                OnPropertyChanged(nameof(MarginX2Y2Rotated));
                OnPropertyChanged(nameof(Width));
                OnPropertyChanged(nameof(MeasurementsString));
                OnPropertyChanged(nameof(MeasurementLabelMargin));
            }
        }

        public double Y1
        {
            get { return _y1; }
            set
            {
                _y1 = Math.Round(value);
                OnPropertyChanged(nameof(Y1));
                OnPropertyChanged(nameof(MarginX1Y1));
                OnPropertyChanged(nameof(MarginX2Y2Rotated));
                OnPropertyChanged(nameof(Height));
                OnPropertyChanged(nameof(MeasurementsString));
                OnPropertyChanged(nameof(MeasurementLabelMargin));
            }
        }

        public double X2
        {
            get { return _x2; }
            set
            {
                _x2 = Math.Round(value);
                OnPropertyChanged(nameof(X2));
                OnPropertyChanged(nameof(MarginX2Y2Rotated));
                OnPropertyChanged(nameof(Width));
                OnPropertyChanged(nameof(MeasurementsString));
                OnPropertyChanged(nameof(MeasurementLabelMargin));
            }
        }

        public double Y2
        {
            get { return _y2; }
            set
            {
                _y2 = Math.Round(value);
                OnPropertyChanged(nameof(Y2));
                OnPropertyChanged(nameof(MarginX2Y2Rotated));
                OnPropertyChanged(nameof(Height));
                OnPropertyChanged(nameof(MeasurementsString));
                OnPropertyChanged(nameof(MeasurementLabelMargin));
            }
        }

        public double Rotation
        {
            get { return _rotation; }
            set
            {
                // Rotation is kept unrounded, unlike the corner coordinates.
                _rotation = value;
                OnPropertyChanged(nameof(Rotation));
                OnPropertyChanged(nameof(MarginX2Y2Rotated));
            }
        }

        [XmlIgnore]
        public double Width => X2 - X1;

        [XmlIgnore]
        public double Height => Y2 - Y1;

        [XmlIgnore]
        public Thickness MarginX1Y1 => new Thickness(Math.Max(0, X1), Math.Max(0, Y1), 0, 0);

        /// <summary>
        /// Screen position of the corner opposite X1,Y1 after rotation, clamped to non-negative
        /// values like MarginX1Y1.
        /// </summary>
        [XmlIgnore]
        public Thickness MarginX2Y2Rotated
        {
            get
            {
                var deltaXY = RotateVector(Width, Height, Rotation);
                return new Thickness(Math.Max(0, X1 + deltaXY.X), Math.Max(0, Y1 + deltaXY.Y), 0, 0);
            }
        }

        [XmlIgnore]
        public bool Selected
        {
            get { return _selected; }
            set
            {
                // Shapes built with _mayBeSelected false, such as the image and the selection
                // rectangle, stay unselected whatever is assigned.
                _selected = value && _mayBeSelected;
                OnPropertyChanged(nameof(Selected));
            }
        }

        [XmlIgnore]
        public double PixelSize
        {
            get { return _pixelSize; }
            set
            {
                _pixelSize = value;
                OnPropertyChanged(nameof(PixelSize));
                OnPropertyChanged(nameof(MeasurementsString));
            }
        }

        /// <summary>
        /// Image bounds used by TrySetCoordinates; while they are 0, every change made through it
        /// is refused.
        /// </summary>
        [XmlIgnore]
        public double ImageWidth { get; set; }

        [XmlIgnore]
        public double ImageHeight { get; set; }

        protected bool _mayBeSelected = true;

        [XmlIgnore]
        public abstract string MeasurementsString { get; }

        [XmlIgnore]
        public abstract Thickness MeasurementLabelMargin { get; }

        #endregion

        #region Lifecycle

        public Shape() { }

        #endregion

        #region Editable

        /// <summary>
        /// Checks that the rotated bounding box lies fully inside the given area, edges included;
        /// x1 ≤ x2 and y1 ≤ y2 are assumed, otherwise no shape qualifies.
        /// </summary>
        public bool EnclosedBy(double x1, double y1, double x2, double y2)
        {
            GetScreenBounds(out double left, out double top, out double right, out double bottom);
            return left >= x1 && left <= x2
                && top >= y1 && top <= y2
                && right >= x1 && right <= x2
                && bottom >= y1 && bottom <= y2;
        }

        /// <summary>
        /// Sets the corners directly with no bounds check; Rectangle overrides this with a checked,
        /// rotation-aware version.
        /// </summary>
        public virtual void Resize(double x1, double y1, double x2, double y2)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }

        /// <summary>
        /// Translates the shape so X1,Y1 lands on the given point, keeping size and rotation; the
        /// move is refused if the moved box would leave the image.
        /// </summary>
        public void Move(double x1, double y1)
        {
            TrySetCoordinates(x1, y1, x1 + Width, y1 + Height, Rotation);
        }

        /// <summary>
        /// x,y is the pointer offset from the far corner. The new rotation is the angle of the
        /// original diagonal minus the angle of the diagonal extended by that offset; it replaces
        /// Rotation rather than adding to it, and the corners stay as they are.
        /// </summary>
        public void Rotate(double x, double y)
        {
            var originalXYVector = new Vector(Width, Height);
            var newXYVector = new Vector((X2 - X1) + x, (Y2 - Y1) + y);
            var newRotatation = -newXYVector.ToAngle() + originalXYVector.ToAngle();

            TrySetCoordinates(X1, Y1, X2, Y2, newRotatation);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns a vector with the length of (width, height) at the angle given by angle minus
        /// that vector's own ToAngle value, both components rounded to whole units; a zero vector
        /// gives (0,0) for any angle.
        /// </summary>
        protected static Vector RotateVector(double width, double height, double angle)
        {
            var centerXY = new Vector(width, height);
            var rad = (angle - centerXY.ToAngle()).DegreesToRadians();
            var x = Math.Round(Math.Cos(rad) * centerXY.Length);
            var y = Math.Round(Math.Sin(rad) * centerXY.Length);
            return new Vector(x, y);
        }

        protected void GetScreenBounds(out double left, out double top, out double right, out double bottom)
        {
            GetScreenBounds(X1, Y1, X2, Y2, Rotation, out left, out top, out right, out bottom);
        }

        /// <summary>
        /// Puts each corner's offset from x1,y1 through RotateVector, adds it back to x1,y1 and
        /// returns the axis-aligned box around the four results.
        /// </summary>
        protected static void GetScreenBounds(double x1, double y1, double x2, double y2, double rotation, out double left, out double top, out double right, out double bottom)
        {
            var xDelta = x2 - x1;
            var yDelta = y2 - y1;
            var topLeft = new Vector(x1, y1) + RotateVector(0, 0, rotation);
            var topRight = new Vector(x1, y1) + RotateVector(xDelta, 0, rotation);
            var bottomRight = new Vector(x1, y1) + RotateVector(xDelta, yDelta, rotation);
            var bottomLeft = new Vector(x1, y1) + RotateVector(0, yDelta, rotation);

            left = Math.Min(Math.Min(topLeft.X, topRight.X), Math.Min(bottomRight.X, bottomLeft.X));
            top = Math.Min(Math.Min(topLeft.Y, topRight.Y), Math.Min(bottomRight.Y, bottomLeft.Y));
            right = Math.Max(Math.Max(topLeft.X, topRight.X), Math.Max(bottomRight.X, bottomLeft.X));
            bottom = Math.Max(Math.Max(topLeft.Y, topRight.Y), Math.Max(bottomRight.Y, bottomLeft.Y));
        }

        /// <summary>
        /// All-or-nothing update: the bounds are tested with the proposed values, and only if left
        /// and top are ≥ 0 and right and bottom are below the image size are all five values
        /// written; otherwise the shape keeps its old state with no notice. E.g. in a
        /// 100-pixel-wide image any box whose right bound reaches 100 is refused, since the test is
        /// strict.
        /// </summary>
        protected void TrySetCoordinates(double x1, double y1, double x2, double y2, double rotation)
        {
            GetScreenBounds(x1, y1, x2, y2, rotation, out double left, out double top, out double right, out double bottom);

            if ( left >= 0 && right < ImageWidth && top >= 0 && bottom < ImageHeight )
            {
                X1 = x1;
                Y1 = y1;
                X2 = x2;
                Y2 = y2;
                Rotation = rotation;
            }
        }
        #endregion
    }
}
