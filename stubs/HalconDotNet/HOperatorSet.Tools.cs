// Stand-in for Halcon's HalconDotNet.HOperatorSet, part 3: system, window/drawing-object, shape-model,
// bar-code/data-code, deep-OCR and dictionary operators. They need the Halcon engine (and its licence),
// which this stand-in does not hold: each throws HOperatorException, GetSystem("version") included, so
// the program's Halcon availability/licence checks report Halcon as missing.
namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        public static void GetSystem(HTuple query, out HTuple information) => throw E();
        public static void SetSystem(HTuple systemParameter, HTuple value) => throw E();

        public static void ClearWindow(HTuple windowHandle) => throw E();
        public static void DispObj(HObject objectVal, HTuple windowHandle) => throw E();
        public static void DispLine(HTuple windowHandle, HTuple row1, HTuple column1, HTuple row2, HTuple column2) => throw E();
        public static void DumpWindowImage(out HObject image, HTuple windowHandle) => throw E();
        public static void SetColor(HTuple windowHandle, HTuple color) => throw E();
        public static void SetDraw(HTuple windowHandle, HTuple mode) => throw E();
        public static void SetFont(HTuple windowHandle, HTuple font) => throw E();
        public static void SetTposition(HTuple windowHandle, HTuple row, HTuple column) => throw E();
        public static void WriteString(HTuple windowHandle, HTuple stringVal) => throw E();
        public static void CreateDrawingObjectRectangle2(HTuple row, HTuple column, HTuple phi, HTuple length1, HTuple length2, out HTuple drawID) => throw E();
        public static void CreateDrawingObjectEllipse(HTuple row, HTuple column, HTuple phi, HTuple radius1, HTuple radius2, out HTuple drawID) => throw E();
        public static void AttachDrawingObjectToWindow(HTuple windowHandle, HTuple drawID) => throw E();
        public static void DetachDrawingObjectFromWindow(HTuple windowHandle, HTuple drawID) => throw E();
        public static void SetDrawingObjectParams(HTuple drawID, HTuple genParamName, HTuple genParamValue) => throw E();
        public static void GetDrawingObjectIconic(out HObject objectVal, HTuple drawID) => throw E();

        public static void CreateScaledShapeModel(HObject template, HTuple numLevels, HTuple angleStart, HTuple angleExtent, HTuple angleStep, HTuple scaleMin,
            HTuple scaleMax, HTuple scaleStep, HTuple optimization, HTuple metric, HTuple contrast, HTuple minContrast, out HTuple modelID) => throw E();
        public static void FindShapeModel(HObject image, HTuple modelID, HTuple angleStart, HTuple angleExtent, HTuple minScore, HTuple numMatches, HTuple maxOverlap,
            HTuple subPixel, HTuple numLevels, HTuple greediness, out HTuple row, out HTuple column, out HTuple angle, out HTuple score) => throw E();
        public static void GetShapeModelContours(out HObject modelContours, HTuple modelID, HTuple level) => throw E();
        public static void GetShapeModelParams(HTuple modelID, out HTuple numLevels, out HTuple angleStart, out HTuple angleExtent, out HTuple angleStep,
            out HTuple scaleMin, out HTuple scaleMax, out HTuple scaleStep, out HTuple metric, out HTuple minContrast) => throw E();

        public static void CreateBarCodeModel(HTuple genParamName, HTuple genParamValue, out HTuple barCodeHandle) => throw E();
        public static void FindBarCode(HObject image, out HObject symbolRegions, HTuple barCodeHandle, HTuple codeType, out HTuple decodedDataStrings) => throw E();
        public static void CreateDataCode2dModel(HTuple symbolType, HTuple genParamName, HTuple genParamValue, out HTuple dataCodeHandle) => throw E();
        public static void SetDataCode2dParam(HTuple dataCodeHandle, HTuple genParamName, HTuple genParamValue) => throw E();
        public static void FindDataCode2d(HObject image, out HObject symbolXLDs, HTuple dataCodeHandle, HTuple genParamName, HTuple genParamValue,
            out HTuple resultHandles, out HTuple decodedDataStrings) => throw E();
        public static void QueryAvailableDlDevices(HTuple genParamName, HTuple genParamValue, out HTuple dlDeviceHandles) => throw E();
        public static void CreateDeepOcr(HTuple genParamName, HTuple genParamValue, out HTuple deepOcrHandle) => throw E();
        public static void SetDeepOcrParam(HTuple deepOcrHandle, HTuple genParamName, HTuple genParamValue) => throw E();
        public static void ApplyDeepOcr(HObject image, HTuple deepOcrHandle, HTuple mode, out HTuple deepOcrResult) => throw E();
        public static void GetDictTuple(HTuple dictHandle, HTuple key, out HTuple tuple) => throw E();
    }
}
