using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.SigmaInterfaces;

namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// Data used in image processing.
    /// </summary>
    public sealed class ImageProcessingData : IDisposable
    {
        #region Fields
        /// <summary>
        /// Holds rows of shape model's match locations.
        /// </summary>
        double[] _foundShapeModelRows;
        /// <summary>
        /// Holds columns of shape model's match locations.
        /// </summary>
        double[] _foundShapeModelCols;
        /// <summary>
        /// Holds angles of shape model's match locations.
        /// </summary>
        double[] _foundShapeModelAngles;
        /// <summary>
        /// Holds scores of shape model's match locations.
        /// </summary>
        double[] _foundShapeModelScores;
        /// <summary>
        /// Holds scales of shape model's match locations.
        /// </summary>
        double[] _foundShapeModelScales;
        /// <summary>
        /// Flag indicates if the current region equals (and got added to) the last remeber region.
        /// </summary>
        bool _inputEqualsCurrentRememberedRegion;

        /// <summary>
        /// The image, processed copies and input region are owned here: every setter stores a clone
        /// and disposes the previous value, and Dispose releases them.
        /// </summary>
        HObject _grabbedImage;
        HObject _unreducedProcessedImage;
        HObject _reducedProcessedImage;
        HObject _inputRegion; //Only input regions, the one with the mouse cursors, not derived regions.
        bool _disposed;
        #endregion

        #region Properties
        /// <summary>
        /// Image grabbed through ObjectSpaceCommon.SingletonDisplayObject.Grab( ... )
        /// </summary>
        public HObject GrabbedImage
        {
            get { return _grabbedImage; }
            set
            {
                // The old image is disposed before the new clone is stored; assigning the same
                // object that is already held would dispose it before it is cloned.
                if (_grabbedImage != null)
                {
                    _grabbedImage.Dispose();                    
                }
                // A clone is kept so the caller may dispose its own object; null clears the field
                // after releasing the old image.
                _grabbedImage = value?.Clone();
            }
        }
        /// <summary>
        /// Image that is used to check if the current region is the same and the last region that is remembered.
        /// This happens when auto is used in the ishikawa wizard.
        /// This image is not changed in any wayy during processing.
        /// </summary>
        public HObject UnreducedProcessedImage
        {
            get { return _unreducedProcessedImage; }
            set
            {
                if (_unreducedProcessedImage != null)
                {
                    _unreducedProcessedImage.Dispose();                    
                }
                // Stored as a clone so later reductions of the domain never change this copy,
                // which the input region is reduced against.
                _unreducedProcessedImage = value?.Clone();
            }
        }
        /// <summary>
        /// Image used in processing, is the original image reduced by the InputRegion, used for processing and comparing to rembered regions.
        /// </summary>
        public HObject ReducedProcessedImage
        {
            get { return _reducedProcessedImage; }
            set
            {
                if (_reducedProcessedImage != null)
                {
                    _reducedProcessedImage.Dispose();                    
                }
                // The setter clones again, so a temporary passed in can be disposed by the caller
                // straight afterwards.
                _reducedProcessedImage = value?.Clone();
            }
        }
        /// <summary>
        /// Only input regions, the one with the mouse cursors, not derived regions.
        /// </summary>
        public HObject InputRegion
        {
            get { return _inputRegion; }
            set
            {
                if (_inputRegion != null)
                {
                    _inputRegion.Dispose();                    
                }
                // Stored as a clone; the caller keeps ownership of the region it passed in.
                _inputRegion = value?.Clone();
                //This can throw an error so check if the region's empty first.
                if (!HalconHelperMethods.IsRegionEmptyCheck(_inputRegion) && !HalconHelperMethods.IsRegionEmptyCheck(UnreducedProcessedImage))
                {

                    // Needs UnreducedProcessedImage already set, which is why the constructor
                    // assigns the images before the region. If either is empty,
                    // ReducedProcessedImage keeps its previous value.
                    using (HObject regionReduced = HOperatorSetHelpers.ReduceDomain(UnreducedProcessedImage, _inputRegion))
                    {
                        // The setter clones it, so the temporary from ReduceDomain can be
                        // disposed by the using block.
                        ReducedProcessedImage = regionReduced;
                    }

                }

                //Reset the flag if the region changes, because it could happen that the input region is the same as the last remembered region.
                //And the regions are in fact more than one item back in the list, then it would look like it's the same as the first region.
                _inputEqualsCurrentRememberedRegion = false;
            }
        }
        /// <summary>
        /// Current offsets.
        /// </summary>
        public IImageProsessingTestOffsets TestOffsets { get; set; }
        /// <summary>
        /// A list with measurement data.
        /// </summary>
        public List<MeasurementData> MeasurementData { get; } = new List<MeasurementData>();
        /// <summary>
        /// A list of remembered regions.
        /// </summary>
        public List<RememberedRegion> RememberedRegions { get; } = new List<RememberedRegion>();
        /// <summary>
        /// A list of OCR regions.
        /// </summary>
        public IList<OCRRegion> OCRRegions { get; } = new List<OCRRegion>();
        /// <summary>
        /// A list of barcode models.
        /// </summary>
        public List<BarCodeDataCodeModel> ScannedRegions { get; } = new List<BarCodeDataCodeModel>();
        /// <summary>
        /// Display colours default to the values set in the constructor; region colour here is
        /// white, not the magenta default of SetColorImageProcessingCommand.
        /// </summary>
        public ENColors RegionColor { get; set; }
        public ENColors CircleColor { get; set; }
        public ENColors LineColor { get; set; }
        public ENColors RememberedColor { get; set; }
        #endregion
        #region Routines
        /// <summary>
        /// Creates the image processing data for a grabbed image.
        /// </summary>
        /// <param name="grabbedImage">Image that was grabbed.</param>
        public ImageProcessingData(HObject grabbedImage)
        {
            RegionColor = ENColors.white;
            CircleColor =ENColors.cyan;
            LineColor =ENColors.red;
            RememberedColor =ENColors.blue;

            // An empty image leaves all images and the input region null, so callers must handle
            // null HObjects on this instance.
            if (!HalconHelperMethods.IsRegionEmptyCheck(grabbedImage))
            {
                GrabbedImage = grabbedImage;
                // The unreduced image must be set before InputRegion, because the InputRegion
                // setter reduces it by the new region.
                UnreducedProcessedImage = grabbedImage;
                ReducedProcessedImage = grabbedImage;

                // The initial input region covers the whole image, e.g. a 640 by 480 image gives a
                // rectangle from 0,0 to 640 by 480 in GenRectangle1's argument order.
                HOperatorSetHelpers.GetImageSize(grabbedImage, out double height, out double width);
                using (HObject inputRectangle = HOperatorSetHelpers.GenRectangle1(0, 0, width, height))
                {
                    InputRegion = inputRectangle;
                }
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Empty image, possible dispose error");
            }
        }
        /// <summary>
        /// This is a flag that indicates if the last added remembered region in the remembered regions list equals the 
        /// currently active region in input region, used when going to the next wizard step in auto mode.
        /// </summary>
        /// <returns>True if the region is the same as the last rempered region.</returns>
        internal bool DoesCurrentInputRegionEqualRemeberedRegion()
        {
            return _inputEqualsCurrentRememberedRegion;
        }
        /// <summary>
        /// Method used in remembering the current input region to the list of remembered region.It also sets the flag that the last remembered region
        /// equals the current input region.
        /// </summary>
        internal void AddCurrentInputRegionToRememberedRegions(string label, Guid guID)
        {
            // An empty input region is not remembered, and the equality flag is left unchanged.
            if (HalconHelperMethods.IsRegionEmptyCheck(InputRegion)) { return; }

            RememberedRegions.Add(new RememberedRegion
            {
                Label = label,
                GuID = guID,
                Region = InputRegion.Clone()
            });
            // Stays true only until the next InputRegion assignment, which resets it.
            _inputEqualsCurrentRememberedRegion = true;
        }
        /// <summary>
        /// Gets the currently remembered region.
        /// </summary>
        /// <returns>The currently remembered region.</returns>
        public RememberedRegion GetCurrentlyRememberedRegion()
        {
            if (RememberedRegions == null || RememberedRegions.Count == 0)
            {
                return null;
            }
            // The last added region counts as the current one; null when nothing is remembered.
            return RememberedRegions.LastOrDefault();
        }
        #region Shape model matching results
        /// <summary>
        /// Saves the results of a shape mode match.
        /// </summary>
        /// <param name="rows">Rows of the matches found.</param>
        /// <param name="cols">Cols of the matches found.</param>
        /// <param name="angles">Angles of the matched found.</param>
        /// <param name="scores">Scores of the matches found.</param>
        /// <param name="scales">Scales of the matches found.</param>
        public void SetShapeModelResults(double[] rows, double[] cols, double[] angles, double[] scores, double[] scales)
        {
            // The arrays are stored as given, not copied, so changes by the caller are seen here;
            // all five are expected to be parallel, one entry per match.
            _foundShapeModelRows = rows;
            _foundShapeModelCols = cols;
            _foundShapeModelAngles = angles;
            _foundShapeModelScores = scores;
            _foundShapeModelScales = scales;
        }
        /// <summary>
        /// Gets the results of a shape mode match.
        /// </summary>
        /// <param name="rows">Rows of the matches found.</param>
        /// <param name="cols">Cols of the matches found.</param>
        /// <param name="angles">Angles of the matched found.</param>
        /// <param name="scores">Scores of the matches found.</param>
        /// <param name="scales">Scales of the matches found.</param>
        public void GetShapeModelResults(out double[] rows, out double[] cols, out double[] angles, out double[] scores, out double[] scales)
        {
            // Returns the same array instances that were stored, or null before any results were
            // set.
            rows = _foundShapeModelRows;
            cols = _foundShapeModelCols;
            angles = _foundShapeModelAngles;
            scores = _foundShapeModelScores;
            scales = _foundShapeModelScales;
        }
        #endregion
        #region IDisposable implementation
        public void Dispose()
        {
            Dispose(true); //first param = are we disposing true/false    
        }
        /// <summary>
        /// Only managed disposal happens; there is no finalizer, so disposing is always true. A
        /// second call does nothing because of _disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {

                if (disposing)
                {
                    if (_grabbedImage != null)
                    {
                        _grabbedImage.Dispose();
                        _grabbedImage = null;
                    }
                    if (_unreducedProcessedImage != null)
                    {
                        _unreducedProcessedImage.Dispose();
                        _unreducedProcessedImage = null;
                    }
                    if (_reducedProcessedImage != null)
                    {
                        _reducedProcessedImage.Dispose();
                        _reducedProcessedImage = null;
                    }
                    if (_inputRegion != null)
                    {
                        _inputRegion.Dispose();
                        _inputRegion = null;
                    }
                    // Remembered, OCR and scanned items are disposed and the lists cleared, so the
                    // instance must not be used after Dispose.
                    if (RememberedRegions != null)
                    {
                        foreach (var item in RememberedRegions)
                        {
                            if (item != null)
                            {
                                item.Dispose();
                            }
                        }
                        RememberedRegions.Clear();
                    }
                    if (OCRRegions != null)
                    {
                        foreach (var item in OCRRegions)
                        {
                            if (item != null)
                            {
                                item.Dispose();
                            }
                        }
                        OCRRegions.Clear();
                    }

                    if (ScannedRegions != null)
                    {
                        foreach (var item in ScannedRegions)
                        {
                            if (item != null)
                            {
                                item.Dispose();
                            }
                        }
                        ScannedRegions.Clear();
                    }
                }
                _disposed = true;
            }
        }
        #endregion
        #endregion
    }
}
