/*
 * Gathers recognised text for the editor. Analyze fills TextElements with the processing data's
 * OCR words and barcode or data code strings, taking each source only when the editor singleton
 * has its service UI, and returns whether anything was found. GetAnalysisResults passes that list
 * to the barcode/data code UI if present, otherwise to the OCR UI, so Analyze has to run first.
 */
using System.Collections.Generic;
using WELRORA.ImageProcessing.ViewModels;
using WELRORA.ImageProcessing.Models;
using HalconDotNet;

namespace WELRORA.ImageProcessing.Services.AnalysisServices
{
    public class ScannedTextAnalysisService : IScannedTextAnalysisService
    {
        public List<string> TextElements { get; } = new List<string>();
        public bool Analyze(ViewModelDrawingItems viewmodeldrawingitems, ImageProcessingData processdata)
        {
            // The list is cleared first, so text never builds up across calls.
            TextElements.Clear();
            if (ImageProcessingEditorSingleton.Instance.OCRServiceUI != null && processdata != null)
            {
                foreach (OCRRegion ocrResult in processdata.OCRRegions)
                {
                    TextElements.Add(ocrResult.Word);
                }
            }
            if (ImageProcessingEditorSingleton.Instance.BarCodeOrDataCodeServiceUI != null && processdata != null)
            {
                foreach (BarCodeDataCodeModel barCodeScannedResult in processdata.ScannedRegions)
                {
                    TextElements.Add(barCodeScannedResult.ScannedResultString);
                }
            }
            return TextElements.Count > 0;
        }

        public string GetAnalysisResults()
        {
            // When both UIs exist, the barcode/data code UI formats the result and the OCR UI is
            // not asked.
            if (ImageProcessingEditorSingleton.Instance.BarCodeOrDataCodeServiceUI != null)
                return ImageProcessingEditorSingleton.Instance.BarCodeOrDataCodeServiceUI?.
                GetAnalysysResults(TextElements);
            if (ImageProcessingEditorSingleton.Instance.OCRServiceUI != null)
                return ImageProcessingEditorSingleton.Instance.OCRServiceUI.
                  GetAnalysysResults(TextElements);
            return string.Empty;
        }
    }
}
