/*
 * Shows each analyzed camera frame with a rectangle-and-crosshair overlay at the recognized
 * fiducial, and exposes whether the last frame was recognized. Frames arrive through the sink's
 * FiducialAnalyzed event, which is subscribed only while the control is loaded. Each frame updates
 * the flag, and if no earlier redraw is pending, it queues one that copies the bitmap, positions
 * the overlay lines and shows the image. Overlay coordinates are computed in bitmap pixels and
 * divided by a scale factor so they match the displayed image size.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Threading;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.ControlLibrary;
using Point = System.Windows.Point;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlMonitorFiducialRecognitionProgress.xaml
    /// </summary>
    public partial class UserControlMonitorFiducialRecognitionProgress : UserControlNotifyPropertyChanged
    {
        /// <summary>
        /// Last queued UI update; while it is still pending, new frames are skipped rather than
        /// queued, so at most one redraw waits on the dispatcher.
        /// </summary>
        private DispatcherOperation dispatcherOperation = null;

        #region FiducialRecognized

        private bool _fiducialRecognized;
        /// <summary>
        /// True when the most recent analyzed frame had a recognition certainty above zero;
        /// PropertyChanged fires only on an actual change.
        /// </summary>
        public bool FiducialRecognized
        {
            get
            {
                return this._fiducialRecognized;
            }

            set
            {
                if (this._fiducialRecognized != value)
                {
                    this._fiducialRecognized = value;
                    OnPropertyChanged(nameof(FiducialRecognized));
                }
            }
        }

        #endregion FiducialRecognized

        public UserControlMonitorFiducialRecognitionProgress()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handler is attached on Loaded and detached on Unloaded, so it is active only while
        /// the control is in the visual tree. A null sink leaves the control without updates.
        /// </summary>
        public UserControlMonitorFiducialRecognitionProgress(IFiducialSink fiducialSink)
            : this()
        {
            Loaded += (s, e) =>
            {
                if (fiducialSink != null)
                    fiducialSink.FiducialAnalyzed += fiducialSink_NewFiducialAnalyzed;
            };
            Unloaded += (s, e) =>
            {
                if (fiducialSink != null)
                    fiducialSink.FiducialAnalyzed -= fiducialSink_NewFiducialAnalyzed;
            };
        }

        private double DetermineScaleFactors(int bitmapWidth, int bitmapHeight)
        {
            var image = imCameraImage;
            var imageWidth = image.Width;
            var imageHeight = image.Height;
            return DetermineScaleFactors(image.Width, image.Height, bitmapWidth, bitmapHeight);
        }

        /// <summary>
        /// Returns the larger of the two bitmap-to-image ratios, or 1.0 if any dimension is zero.
        /// Example: a 1280 x 1024 bitmap shown at 640 x 480 gives 2.0 and about 2.133, so 2.133 is
        /// returned.
        /// </summary>
        private static double DetermineScaleFactors(double imageWidth, double imageHeight, int bitmapWidth, int bitmapHeight)
        {
            if (imageWidth != 0 && imageHeight != 0 && bitmapWidth != 0 && bitmapHeight != 0)
            {
                var xScaleFac = bitmapWidth / imageWidth;
                var yScaleFac = bitmapHeight / imageHeight;

                return xScaleFac > yScaleFac ? xScaleFac : yScaleFac;
            }

            return 1.0;
        }

        private void fiducialSink_NewFiducialAnalyzed(object sender, NewFiducialAnalyzedEventArgs e)
        {
            // Set for every frame, before the throttle check, so the flag stays current even when
            // the image is not redrawn.
            if (e.RecognitionCertainty > 0.0)
                FiducialRecognized = true;
            else
                FiducialRecognized = false;

            if (dispatcherOperation != null && dispatcherOperation.Status != DispatcherOperationStatus.Completed)
                return;

            // The queued work uses its own copy and disposes it in finally, so the event's bitmap
            // is not used after this handler returns.
            Bitmap bitmapClone = e.Bitmap.CloneBitmap();

            dispatcherOperation = this.QueueInvoke(() =>
            {
                try
                {
                    DrawFiducial(bitmapClone, e);
                    imCameraImage.Source = bitmapClone.ConvertBitmapToBitmapSource();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
                finally
                {
                    bitmapClone.Dispose();
                }
            });
        }

        /// <summary>
        /// Positions the six overlay lines, four rectangle edges and two crosshair lines, from the
        /// fiducial location, angle and size. The bitmap supplies only its dimensions for scaling
        /// and is not drawn on.
        /// </summary>
        private void DrawFiducial(Bitmap bitmap, NewFiducialAnalyzedEventArgs e)
        {
            Point ptULH;
            Point ptURH;
            Point ptLLH;
            Point ptLRH;
            Point ptLU;
            Point ptLD;
            Point ptCU;
            Point ptCD;

            // If no geometry can be computed, the lines keep their previous positions.
            if (!ImageUtils.FiducialLocationToRectangleWithCrosshair(e.FiducialLocationXInPixels, e.FiducialLocationYInPixels, e.FiducialAngle, e.Width, e.Height,
                out ptULH, out ptURH, out ptLLH, out ptLRH,
                out ptLU, out ptLD, out ptCU, out ptCD))
                return;

            var scaleFactor = DetermineScaleFactors(bitmap.Width, bitmap.Height);

            // Converts bitmap pixel coordinates to displayed-image coordinates; with factor 2.0, a
            // corner at (640, 480) becomes (320, 240).
            ptULH.X /= scaleFactor;
            ptURH.X /= scaleFactor;
            ptLLH.X /= scaleFactor;
            ptLRH.X /= scaleFactor;
            ptLU.X /= scaleFactor;
            ptLD.X /= scaleFactor;
            ptCU.X /= scaleFactor;
            ptCD.X /= scaleFactor;

            ptULH.Y /= scaleFactor;
            ptURH.Y /= scaleFactor;
            ptLLH.Y /= scaleFactor;
            ptLRH.Y /= scaleFactor;
            ptLU.Y /= scaleFactor;
            ptLD.Y /= scaleFactor;
            ptCU.Y /= scaleFactor;
            ptCD.Y /= scaleFactor;

            rf_rect_uh_line.StartPoint = ptULH;
            rf_rect_uh_line.EndPoint = ptURH;

            rf_rect_lh_line.StartPoint = ptLLH;
            rf_rect_lh_line.EndPoint = ptLRH;

            rf_rect_lv_line.StartPoint = ptULH;
            rf_rect_lv_line.EndPoint = ptLLH;

            rf_rect_rv_line.StartPoint = ptURH;
            rf_rect_rv_line.EndPoint = ptLRH;

            rf_h_line.StartPoint = ptLU;
            rf_h_line.EndPoint = ptLD;

            rf_v_line.StartPoint = ptCU;
            rf_v_line.EndPoint = ptCD;
        }
    }
}
