/*
 * Drives the measurement canvas: it loads the image and any shapes stored in its metadata, keeps
 * one ObservableCollection of shapes for the view, and turns mouse gestures into shape edits. A
 * gesture starts in MouseDown or a handle method (ResizeShapeFromX1Y1, ResizeShapeFromX2Y2,
 * Rotate, MoveShape), which records an anchor, the shape and an operation; MouseMove applies that
 * operation, and MouseUp finishes selection and ends the gesture. Zoom methods rescale from the
 * size reported by SizeChanged, and Save writes the pixel size and shapes into the image file's
 * metadata.
 */
namespace ImageMeasurementTool.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using SD = System.Drawing;
    using ImageMeasurementTool.Shapes.Axis;
    using ImageMeasurementTool.Shapes;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;
    using Image = ImageMeasurementTool.Shapes.Image;

    public class ViewModelImageMeasurementTool : SimpleINotifyPropertyChangedImplementation
    {
        #region Class members

        /// <summary>
        /// Zoom bounds for ZoomIn and ZoomOut; SetZoomLevel and SetZoomNativeSize do not apply
        /// them.
        /// </summary>
        private static readonly decimal _maxZoomFactor = 32;
        private static readonly decimal _minZoomFactor = 0.25m;

        private string _filename;

        /// <summary>
        /// Anchor of the current gesture: the fixed corner for resizing, the far corner for
        /// rotation, or the press point for moving.
        /// </summary>
        private double _mouseDownX;
        private double _mouseDownY;
        private double _originalMoveX1;
        private double _originalMoveY1;

        /// <summary>
        /// Non-null while a gesture is in progress; MouseDown is ignored until MouseUp or a tool
        /// change clears it.
        /// </summary>
        private Shape _shapeBeingEdited;
        private EditOperation _editOperation;

        /// <summary>
        /// Available canvas size from SizeChanged; zero until it is first called.
        /// </summary>
        private double baseCanvasWidth;
        private double baseCanvasHeight;
        private double _canvasScale;
        private double _imageWidth;
        private double _imageHeight;
        private double _zoomedWidth;
        private double _zoomedHeight;
        private decimal _zoomFactor = 1;

        private DrawingTool _selectedTool;
        private Cursor _cursor;

        #endregion

        #region Properties

        public Dimensions Dimensions { get; private set; } = new Dimensions();

        /// <summary>
        /// Physical size of one pixel, taken from metadata or ApplySettings; 0 when neither gave a
        /// value.
        /// </summary>
        public double PixelSize { get; private set; }

        public double CanvasScale
        {
            get { return _canvasScale; }
            set
            {
                _canvasScale = value;
                OnPropertyChanged(nameof(CanvasScale));
            }
        }

        public decimal ZoomFactor
        {
            get { return _zoomFactor; }
            set
            {
                _zoomFactor = value;
                OnPropertyChanged(nameof(ZoomFactor));
            }
        }

        public double ImageWidth
        {
            get { return _imageWidth; }
            set
            {
                _imageWidth = value;
                OnPropertyChanged(nameof(ImageWidth));
            }
        }

        public double ImageHeight
        {
            get { return _imageHeight; }
            set
            {
                _imageHeight = value;
                OnPropertyChanged(nameof(ImageHeight));
            }
        }

        public double ZoomedWidth
        {
            get { return _zoomedWidth; }
            set
            {
                _zoomedWidth = value;
                OnPropertyChanged(nameof(ZoomedWidth));
            }
        }

        public double ZoomedHeight
        {
            get { return _zoomedHeight; }
            set
            {
                _zoomedHeight = value;
                OnPropertyChanged(nameof(ZoomedHeight));
            }
        }

        public DrawingTool SelectedTool
        {
            get { return _selectedTool; }
            set
            {
                // Switching tools abandons any gesture and selection before the new tool takes
                // effect.
                RemoveSelectionRectangle();
                _shapeBeingEdited = null;
                ClearSelection();
                _selectedTool = value;
                OnPropertyChanged(nameof(SelectedTool));
                Cursor = value == DrawingTool.Selection ? Cursors.Arrow : Cursors.Cross;
            }
        }

        public Cursor Cursor
        {
            get { return _cursor; }
            set
            {
                _cursor = value;
                OnPropertyChanged(nameof(Cursor));
            }
        }

        private ObservableCollection<Shape> _shapes = new ObservableCollection<Shape>();
        public ObservableCollection<Shape> Shapes
        {
            get { return _shapes; }
            set
            {
                _shapes = value;
                OnPropertyChanged(nameof(Shapes));
            }
        }

        #endregion

        #region Lifecycle

        public ViewModelImageMeasurementTool(string filename)
        {
            // The image must be loaded first: the axes take its size and the parsed pixel size,
            // and are inserted after the image at index 1.
            LoadImage(filename);

            AddAxis(Orientation.Horizontal);
            AddAxis(Orientation.Vertical);
        }

        public void ApplySettings(double pixelSize)
        {
            PixelSize = pixelSize;

            // Axes and markers are removed and rebuilt with the new pixel size; ToList snapshots
            // them first because the collection cannot be changed while it is enumerated.
            var axesAndMarkers = Shapes.Where(s => s is Axis || s is AxisMarker).ToList();
            foreach ( var shape in axesAndMarkers )
            {
                Shapes.Remove(shape);
            }
            AddAxis(Orientation.Horizontal);
            AddAxis(Orientation.Vertical);

            foreach ( var shape in Shapes )
            {
                shape.PixelSize = PixelSize;
            }
            SetZoomlevel();
        }

        public void SizeChanged(double width, double height)
        {
            baseCanvasWidth = width;
            baseCanvasHeight = height;
            SetZoomlevel();
        }

        #endregion

        #region Reaction on mouse input

        /// <summary>
        /// Image bounds must be set before the shape is resized, since TrySetCoordinates refuses
        /// every change while they are 0.
        /// </summary>
        private Shape AddShape(Shape s)
        {
            s.PixelSize = PixelSize;
            s.ImageWidth = ImageWidth;
            s.ImageHeight = ImageHeight;
            Shapes.Add(s);
            return s;
        }

        private void RemoveSelectionRectangle()
        {
            var selectionRectangle = Shapes.OfType<SelectionRectangle>().FirstOrDefault();
            if ( selectionRectangle != null )
            {
                Shapes.Remove(selectionRectangle);
            }
        }

        /// <summary>
        /// Resizing from the X1,Y1 handle keeps the opposite corner fixed: its rotated screen
        /// position becomes the anchor that MouseMove passes to Resize along with the pointer.
        /// </summary>
        public void ResizeShapeFromX1Y1(Shape shape)
        {
            _mouseDownX = shape.MarginX2Y2Rotated.Left;
            _mouseDownY = shape.MarginX2Y2Rotated.Top;
            _shapeBeingEdited = shape;
            _editOperation = EditOperation.Resize;
        }

        public void ResizeShapeFromX2Y2(Shape shape)
        {
            _mouseDownX = shape.X1;
            _mouseDownY = shape.Y1;
            _shapeBeingEdited = shape;
            _editOperation = EditOperation.Resize;
        }

        /// <summary>
        /// MouseMove passes the pointer's offset from X2,Y2 to Shape.Rotate.
        /// </summary>
        public void Rotate(Shape shape)
        {
            _mouseDownX = shape.X2;
            _mouseDownY = shape.Y2;
            _shapeBeingEdited = shape;
            _editOperation = EditOperation.Rotate;
        }

        /// <summary>
        /// Only a selected shape can be dragged; its original X1,Y1 and the press point are kept so
        /// each move applies the total pointer offset, e.g. a press at (50,50) on a shape at
        /// (10,20) with the pointer at (60,45) moves it to (20,15).
        /// </summary>
        public void MoveShape(Shape shape, double x, double y)
        {
            if ( shape.Selected )
            {
                _mouseDownX = x;
                _mouseDownY = y;
                _originalMoveX1 = shape.X1;
                _originalMoveY1 = shape.Y1;
                _shapeBeingEdited = shape;
                _editOperation = EditOperation.Move;
            }
        }

        public void MouseDown(double x, double y)
        {
            if ( _shapeBeingEdited != null )
            {
                return;
            }

            // Each press clears the previous selection and creates a shape of the current tool
            // with zero size at the press point; drawing tools create it already selected.
            _mouseDownX = x;
            _mouseDownY = y;
            RemoveSelectionRectangle();
            ClearSelection();

            switch ( SelectedTool )
            {
                case DrawingTool.Selection:
                    _shapeBeingEdited = AddShape(new SelectionRectangle());
                    break;
                case DrawingTool.Line:
                    _shapeBeingEdited = AddShape(new Line { Selected = true });
                    break;
                case DrawingTool.Rectangle:
                    _shapeBeingEdited = AddShape(new Rectangle { Selected = true });
                    break;
                case DrawingTool.Ellipse:
                    _shapeBeingEdited = AddShape(new Ellipse { Selected = true });
                    break;
            }

            _shapeBeingEdited.Resize(x, y, x, y);
            _editOperation = EditOperation.Resize;
        }

        public void MouseMove(double x, double y)
        {
            if ( _shapeBeingEdited == null )
            {
                return;
            }

            switch ( _editOperation )
            {
                case EditOperation.Resize:
                    // The anchor stays fixed; Rectangle and its subclasses normalise the corners,
                    // so a drag in any direction works, while Line keeps the points as given.
                    _shapeBeingEdited.Resize(_mouseDownX, _mouseDownY, x, y);
                    break;
                case EditOperation.Move:
                    _shapeBeingEdited.Move(
                        _originalMoveX1 - _mouseDownX + x,
                        _originalMoveY1 - _mouseDownY + y);
                    break;
                case EditOperation.Rotate:
                    _shapeBeingEdited.Rotate(x - _mouseDownX, y - _mouseDownY);
                    break;
            }
        }

        public void MouseUp(Shape selectedShape, double x, double y)
        {
            // With the selection tool, a press and release at the same point selects the shape
            // passed in; a drag selects every shape enclosed by the selection rectangle, and
            // unselectable shapes, including the selection rectangle itself, are held back by the
            // Selected setter.
            if ( SelectedTool == DrawingTool.Selection )
            {
                if ( _mouseDownX == x && _mouseDownY == y )
                {
                    if ( selectedShape != null )
                    {
                        selectedShape.Selected = true;
                    }
                }
                else
                {
                    if ( _shapeBeingEdited is SelectionRectangle )
                    {
                        foreach ( var shape in Shapes.Where(s => s.EnclosedBy(_shapeBeingEdited.X1, _shapeBeingEdited.Y1, _shapeBeingEdited.X2, _shapeBeingEdited.Y2)) )
                        {
                            shape.Selected = true;
                        }
                    }
                }
            }

            // This runs for every tool, so the gesture always ends here.
            RemoveSelectionRectangle();
            _shapeBeingEdited = null;
        }

        /// <summary>
        /// Doubles up to the maximum, e.g. 1 → 2 → … → 32; ZoomOut halves down to 0.25.
        /// </summary>
        public void ZoomIn()
        {
            if ( ZoomFactor < _maxZoomFactor)
            {
                ZoomFactor = Math.Min(ZoomFactor * 2, _maxZoomFactor);
                SetZoomlevel();
            }
        }

        public void ZoomOut()
        {
            ZoomFactor = Math.Max(ZoomFactor / 2, _minZoomFactor);
            SetZoomlevel();
        }

        public void SetZoomLevel(decimal zoomFactor)
        {
            ZoomFactor = zoomFactor;
            SetZoomlevel();
        }

        public void SetZoomNativeSize()
        {
            // Zoom at which one image pixel maps to one canvas unit, e.g. a 2000×1000 image in a
            // 1000×800 canvas gives max(2, 1.25) = 2.
            ZoomFactor = (decimal)Math.Max(ImageWidth / baseCanvasWidth, ImageHeight / baseCanvasHeight);
            SetZoomlevel();
        }

        /// <summary>
        /// Fits the image into the base canvas with its aspect ratio kept, then multiplies by the
        /// zoom; continuing the example, ratio 2 gives min(1000, 1600)·2 = 2000 by min(800, 500)·2
        /// = 1000, so CanvasScale is 1. Skipped until the image size is known.
        /// </summary>
        private void SetZoomlevel()
        {
            if ( ImageWidth > 0 && ImageHeight > 0 )
            {
                var ratio = ImageWidth / ImageHeight;
                ZoomedWidth = Math.Min(baseCanvasWidth, baseCanvasHeight * ratio) * (double)ZoomFactor;
                ZoomedHeight = Math.Min(baseCanvasHeight, baseCanvasWidth / ratio) * (double)ZoomFactor;

                CanvasScale = ZoomedWidth / ImageWidth;
                Dimensions.SetScale(CanvasScale);
            }
        }

        public void ClearSelection()
        {
            foreach ( var shape in Shapes )
            {
                shape.Selected = false;
            }
        }

        public void DeleteSelection()
        {
            // ToList copies the selection first, since removing from the collection while
            // enumerating it would throw.
            foreach ( var shape in Shapes.Where(s => s.Selected).ToList() )
            {
                Shapes.Remove(shape);
            }
        }

        #endregion

        #region Serialization

        public void Save()
        {
            var serializableShapeList = new SerializableShapeList(Shapes);
            // Existing metadata is kept and only the two tool keys are overwritten; the pixel size
            // uses the invariant culture so that ParseMetadata reads it back the same way.
            IDictionary<string, string> metadata = UtilsBitmaps.GetBitmapMetadata(_filename);
            metadata["WELRORA-PixelSize"] = PixelSize.ToString(CultureInfo.InvariantCulture);
            metadata["WELRORA-MeasurementToolShapes"] = serializableShapeList.Serialize();
            SD.Bitmap orig = null;

            // The file is copied into a detached bitmap and the loaded one is disposed, so the
            // file is no longer held open when it is rewritten at the same path.
            using( SD.Bitmap img = new SD.Bitmap(_filename) )
            {
                orig = new SD.Bitmap(img);
            }
            UtilsBitmaps.SaveBitmapWithMetadata(orig, _filename, metadata);
        }

        #endregion

        #region Import of images

        private void LoadImage(string filename)
        {
            // Clearing first and adding the image at index 0 gives the order AddAxis relies on
            // when inserting at index 1.
            _filename = filename;
            Shapes.Clear();
            var image = new Image(filename);
            ImageWidth = image.Width;
            ImageHeight = image.Height;
            Shapes.Add(image);
            ParseMetadata();
        }

        public IDictionary<string, string> GetMetadata()
        {
            return UtilsBitmaps.GetBitmapMetadata(_filename);
        }

        private void ParseMetadata()
        {
            var metadata = UtilsBitmaps.GetBitmapMetadata(_filename);

            // The pixel size falls back to 0 when the key is missing or is not a number in the
            // invariant format.
            PixelSize = 0;
            if ( metadata.ContainsKey("WELRORA-PixelSize") && double.TryParse(metadata["WELRORA-PixelSize"], NumberStyles.Float, CultureInfo.InvariantCulture, out var pixelSize) )
            {
                PixelSize = pixelSize;
            }

            if ( metadata.ContainsKey("WELRORA-MeasurementToolShapes") )
            {
                var serializableShapeList = SerializableShapeList.Deserialize(metadata["WELRORA-MeasurementToolShapes"]);
                // Restored shapes get the same pixel size and image bounds that AddShape would
                // give, so later edits are bounds-checked.
                foreach ( var shape in serializableShapeList.Shapes )
                {
                    shape.PixelSize = PixelSize;
                    shape.ImageWidth = ImageWidth;
                    shape.ImageHeight = ImageHeight;
                    Shapes.Add(shape);
                }
            }
        }

        #endregion

        #region Axes

        private void AddAxis(Orientation orientation)
        {
            // Each Insert at index 1 pushes earlier items down, so the result is the image, then
            // the markers in reverse order, then the axis; the second call places its items before
            // the first axis's items.
            var axis = new Axis(orientation, ImageWidth, ImageHeight, PixelSize);
            Shapes.Insert(1, axis);

            foreach ( var marker in axis.Markers )
            {
                Shapes.Insert(1, marker);
            }
        }
        #endregion
    }
}
