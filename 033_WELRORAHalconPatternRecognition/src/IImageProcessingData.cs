/*
 * Describes the processing state that an analysis and the drawing service share: an input region,
 * reduced and unreduced processed images, remembered regions, measurement data, and shape-matching
 * results that are written through one method and read back through another.
 */
using HalconDotNet;
using WELRORA.Halcon.VersionIndependent;
using System;

namespace WELRORA.Halcon.PatternRecognition
{
    public interface IImageProcessingData : IIndependentImageProcessingData, IDisposable
    {
        HObject InputRegion { get; }
        HObject ReducedProcessedImage { get; }
        HObject UnreducedProcessedImage { get; }
        System.Collections.Generic.List<RememberedRegion> RememberedRegions { get; }
        System.Collections.Generic.List<MeasurementData> MeasurementData { get; }
        bool IsRegionEmpty(HObject region);
        /// <summary>
        /// The five tuples run in parallel with one entry per match, and the drawing service reads
        /// rows, columns and scores at the same index.
        /// </summary>
        void SetShapeModelResults(HTuple rows, HTuple cols, HTuple angles, HTuple scores, HTuple scales);
        void GetShapeModelResults(out HTuple rows, out HTuple cols, out HTuple angles, out HTuple scores, out HTuple scales);
    }
}
