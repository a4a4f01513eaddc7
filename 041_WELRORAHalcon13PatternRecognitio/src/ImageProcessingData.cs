// The Halcon 13 processing data of one program run (missing from 041; written after 033's
// ImageProcessingData, with the test offsets that 041's IImageProcessingData makes public).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using HalconDotNet;
using WELRORA.Halcon.VersionIndependent;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon13.PatternRecognition
{
    /// <summary>
    /// Holds the images, regions and shape-model results of one run; each HObject it holds is its
    /// own copy, freed by the next set or by Dispose.
    /// </summary>
    public sealed class ImageProcessingData : IImageProcessingData
    {
        /// <summary>
        /// The tuples are stored as given, not copied, and Dispose does not touch them.
        /// </summary>
        private HTuple _rows, _cols, _angles, _scores, _scales;
        private HObject _grabbedImage, _unreducedProcessedImage, _reducedProcessedImage, _inputRegion;
        /// <summary>
        /// Makes a second Dispose do nothing.
        /// </summary>
        private bool _disposed;

        /// <summary>Each setter frees the old handle and keeps its own copy of the value.</summary>
        private static void Replace(ref HObject field, HObject value)
        {
            field?.Dispose();
            // The copy is what lets callers free their own object right after setting it, as is
            // done below with the ReduceDomain output and the rectangle.
            field = value == null ? null : new HObject(value);
        }

        public HObject GrabbedImage { get => _grabbedImage; set => Replace(ref _grabbedImage, value); }
        public HObject UnreducedProcessedImage { get => _unreducedProcessedImage; set => Replace(ref _unreducedProcessedImage, value); }
        public HObject ReducedProcessedImage { get => _reducedProcessedImage; set => Replace(ref _reducedProcessedImage, value); }

        /// <summary>A new region with area also reduces the processed image's domain to it.</summary>
        public HObject InputRegion
        {
            get => _inputRegion;
            set
            {
                Replace(ref _inputRegion, value);
                // The unreduced image goes through the same emptiness test, so a null image, or
                // one that tests as empty, leaves the reduced image as it was.
                if (_inputRegion != null && !IsRegionEmpty(_inputRegion) && !IsRegionEmpty(UnreducedProcessedImage))
                {
                    HOperatorSet.ReduceDomain(UnreducedProcessedImage, _inputRegion, out HObject reduced);
                    ReducedProcessedImage = reduced;
                    // The property took its own copy, so this output handle is freed here.
                    reduced?.Dispose();
                }
            }
        }

        public IImageProsessingTestOffsets TestOffsets { get; set; }
        public List<RememberedRegion> RememberedRegions { get; } = new List<RememberedRegion>();
        public List<MeasurementData> MeasurementData { get; } = new List<MeasurementData>();
        public ENColors RegionColor { get; set; } = ENColors.red;
        public ENColors CircleColor { get; set; } = ENColors.yellow;
        public ENColors LineColor { get; set; } = ENColors.green;

        /// <summary>The whole image is the first input region; an empty image leaves every handle null.</summary>
        public ImageProcessingData(HObject grabbedImage)
        {
            // Everything below is skipped, so later code must cope with null images and a null
            // region.
            if (IsRegionEmpty(grabbedImage)) { Trace.WriteLine("Empty image, possible dispose error"); return; }
            GrabbedImage = grabbedImage;
            // All three images start as separate copies of the grabbed one; setting InputRegion
            // below then replaces the reduced image.
            UnreducedProcessedImage = grabbedImage;
            ReducedProcessedImage = grabbedImage;
            HOperatorSet.GetImageSize(grabbedImage, out HTuple width, out HTuple height);
            // Corners are (row, column) = (0, 0) and (height, width); a 640×480 image gives (0, 0)
            // to (480, 640), which covers the whole image.
            HOperatorSet.GenRectangle1(out HObject rectangle, 0, 0, height, width);
            InputRegion = rectangle;
            rectangle?.Dispose();
        }

        public void SetShapeModelResults(HTuple rows, HTuple cols, HTuple angles, HTuple scores, HTuple scales)
        {
            // Until this is called, all five results are null; GetShapeModelResults hands back
            // these same references.
            _rows = rows; _cols = cols; _angles = angles; _scores = scores; _scales = scales;
        }

        public void GetShapeModelResults(out HTuple rows, out HTuple cols, out HTuple angles, out HTuple scores, out HTuple scales)
        {
            rows = _rows; cols = _cols; angles = _angles; scores = _scores; scales = _scales;
        }

        public bool IsRegionEmpty(HObject region) => IsRegionEmptyCheck(region);

        /// <summary>Empty when null, when the area query fails, or when the summed area is not above zero.</summary>
        public static bool IsRegionEmptyCheck(HObject region)
        {
            if (region == null) { return true; }
            HTuple area;
            try
            {
                // Only the last output of DiameterRegion is kept; for a region array it holds one
                // value per region, and the sum below adds them, so values 0 and 3 give 3 and the
                // array counts as not empty.
                HOperatorSet.DiameterRegion(region, out _, out _, out _, out _, out area);
            }
            catch (HOperatorException ex)
            {
                // The failure is logged, not thrown, and the region counts as empty, so the
                // constructor and the InputRegion setter carry on.
                Utils.HandleExpectedException(ex, false, false);
                return true;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
                return true;
            }
            return area == null || area.TupleLength() == 0 || area.TupleSum() <= 0;
        }

        /// <summary>
        /// The last remembered region is the current one; with none, this returns the default
        /// instead of throwing.
        /// </summary>
        public RememberedRegion GetCurrentlyRememberedRegion() => RememberedRegions.LastOrDefault();

        public void Dispose()
        {
            if (_disposed) { return; }
            Replace(ref _grabbedImage, null);
            Replace(ref _unreducedProcessedImage, null);
            Replace(ref _reducedProcessedImage, null);
            Replace(ref _inputRegion, null);
            // Only Region values that are HObjects are freed before the list is cleared.
            foreach (RememberedRegion remembered in RememberedRegions) { (remembered.Region as HObject)?.Dispose(); }
            RememberedRegions.Clear();
            _disposed = true;
        }
    }
}
