using System;
using System.Collections.Generic;
using HalconDotNet;
using WELRORA.Halcon.VersionIndependent;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Halcon13.PatternRecognition
{
    /// <summary>
    /// Contract for the data of one image-processing step; implementers own the HALCON objects
    /// exposed here and release them in Dispose, so callers should not dispose them.
    /// </summary>
    public interface IImageProcessingData : IIndependentImageProcessingData, IDisposable
    {
        HObject InputRegion { get; }
        HObject ReducedProcessedImage { get; }
        HObject UnreducedProcessedImage { get; }
        /// <summary>
        /// Returned as a mutable list, so callers can add or remove remembered regions directly.
        /// </summary>
        List<RememberedRegion> RememberedRegions { get; }
        List<MeasurementData> MeasurementData { get; }
        IImageProsessingTestOffsets TestOffsets { get; set; }
        /// <summary>
        /// Checks emptiness of any region passed in, not only InputRegion.
        /// </summary>
        bool IsRegionEmpty(HObject region);

        /// <summary>
        /// Сохранение результатов поиска образца
        /// </summary>
        /// <param name="rows">строки</param>
        /// <param name="cols">столбцы</param>
        /// <param name="angles">углы поворота</param>
        /// <param name="scores">Определенные значения (качество определения)</param>
        /// <param name="scales">Определенные масштабы</param>
        void SetShapeModelResults(HTuple rows, HTuple cols, HTuple angles, HTuple scores, HTuple scales);

        /// <summary>
        /// Чтение результатов поиска образца
        /// </summary>
        /// <param name="rows">строки</param>
        /// <param name="cols">столбцы</param>
        /// <param name="angles">углы поворота</param>
        /// <param name="scores">Определенные значения (качество определения)</param>
        /// <param name="scales">Определенные масштабы</param>
        void GetShapeModelResults(out HTuple rows, out HTuple cols, out HTuple angles, out HTuple scores, out HTuple scales);
    }
}
