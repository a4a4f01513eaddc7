namespace WELRORA.NuGet.InfrastructureModels
{
    /// <summary>
    /// Ids of the application services. A service's id in the configuration is the text of its
    /// value. The code names several services in more than one way; those names are aliases of one
    /// value, so every name of a service finds the same configuration entry.
    /// </summary>
    public enum ServiceIds
    {
        AutoAdjustableWorkholder,
        AutoGrader,
        BarcodeScannerLeadframeLoader,
        BarcodeScannerLoadport,
        ImageProcessor,
        LightCurtain,
        Loadport,
        MapVariablesToFieldNames,
        OCR,
        SecsGem,
        TableMap,
        TouchdownPositionSensor,
        MockBarcodeScanner,
        MockCamera,
        MockLeadframeWorkholder,
        MockLightCurtain,
        MockLeadframeLoader,
        MockPtiRequestRecipeName,
        MockStacklight,
        MockSmemaInlineMachine,
        MockDigitalIo,
        BarCodeOrDataCode,
        ToolInspector,
        AutoClamper,

        WorkholderForLeadframesAutoAdjustable = AutoAdjustableWorkholder,
        AutoGrading = AutoGrader,
        AutogradingService = AutoGrader,
        AutogradingServiceId = AutoGrader,
        BarcodeScannerLeadFrameLoader = BarcodeScannerLeadframeLoader,
        ImageProcessing = ImageProcessor,
        ImageProcessingEditor = ImageProcessor,
        OhtHost = LightCurtain,
        LoadPort = Loadport,
        MapVariableNamesToFieldNames = MapVariablesToFieldNames,
        OcrService = OCR,
        SecsGemUsingFabLink = SecsGem,
        SecsGemImplUsingFabLinkService = SecsGem,
        TouchDownSensor = TouchdownPositionSensor,
        BarcodeMockScannerFull = MockBarcodeScanner,
        Camera = MockCamera,
        MockCameraService = MockCamera,
        LeadframeLoaderId = MockLeadframeLoader,
        MockSmemaSimpleInlineMachine = MockSmemaInlineMachine,
        DataCodeService = BarCodeOrDataCode,
        ToolInspection = ToolInspector,
    }
}
