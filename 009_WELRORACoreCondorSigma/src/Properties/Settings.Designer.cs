//------------------------------------------------------------------------------
// Settings of the tester core (user scope, saved in user.config). Only the entries the code
// reads are here; useSimulator lets the tester fall back to the simulator pipe "simDsp" when no
// USB device is found.
//------------------------------------------------------------------------------

namespace WELRORA.CoreCondorSigma.Properties {

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool useSimulator {
            get {
                return ((bool)(this["useSimulator"]));
            }
            set {
                this["useSimulator"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool useSerialPort {
            get {
                return ((bool)(this["useSerialPort"]));
            }
            set {
                this["useSerialPort"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("COM3")]
        public string SerialPortControl {
            get {
                return ((string)(this["SerialPortControl"]));
            }
            set {
                this["SerialPortControl"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("COM4")]
        public string SerialPortBulk {
            get {
                return ((string)(this["SerialPortBulk"]));
            }
            set {
                this["SerialPortBulk"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int ProtocolVersion {
            get {
                return ((int)(this["ProtocolVersion"]));
            }
            set {
                this["ProtocolVersion"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public double MaxSampleFrequency {
            get {
                return ((double)(this["MaxSampleFrequency"]));
            }
            set {
                this["MaxSampleFrequency"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public double SampleFrequencyScreenUpdate {
            get {
                return ((double)(this["SampleFrequencyScreenUpdate"]));
            }
            set {
                this["SampleFrequencyScreenUpdate"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("104857600")]
        public int maxBytesReservedForSampleData {
            get {
                return ((int)(this["maxBytesReservedForSampleData"]));
            }
            set {
                this["maxBytesReservedForSampleData"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double TimeoutFactorLinearMovements {
            get {
                return ((double)(this["TimeoutFactorLinearMovements"]));
            }
            set {
                this["TimeoutFactorLinearMovements"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ActivateLEDS {
            get {
                return ((bool)(this["ActivateLEDS"]));
            }
            set {
                this["ActivateLEDS"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MinimizeMessageBoxes {
            get {
                return ((bool)(this["MinimizeMessageBoxes"]));
            }
            set {
                this["MinimizeMessageBoxes"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MoveMultipleAxesSimultanously {
            get {
                return ((bool)(this["MoveMultipleAxesSimultanously"]));
            }
            set {
                this["MoveMultipleAxesSimultanously"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FactoryMode {
            get {
                return ((bool)(this["FactoryMode"]));
            }
            set {
                this["FactoryMode"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastLocationDspFirmwareImage {
            get {
                return ((string)(this["LastLocationDspFirmwareImage"]));
            }
            set {
                this["LastLocationDspFirmwareImage"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TestHexagonWithoutHeadAttachedSignal {
            get {
                return ((bool)(this["TestHexagonWithoutHeadAttachedSignal"]));
            }
            set {
                this["TestHexagonWithoutHeadAttachedSignal"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ProgramAll3ImagesWhenRunningFromBootloaderLocation {
            get {
                return ((bool)(this["ProgramAll3ImagesWhenRunningFromBootloaderLocation"]));
            }
            set {
                this["ProgramAll3ImagesWhenRunningFromBootloaderLocation"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ApplyAirValveAfterEachMeasurement {
            get {
                return ((bool)(this["ApplyAirValveAfterEachMeasurement"]));
            }
            set {
                this["ApplyAirValveAfterEachMeasurement"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double DurationAirValveAfterEachMeasurement {
            get {
                return ((double)(this["DurationAirValveAfterEachMeasurement"]));
            }
            set {
                this["DurationAirValveAfterEachMeasurement"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.001")]
        public double SafeZHeightForRelativeMoves {
            get {
                return ((double)(this["SafeZHeightForRelativeMoves"]));
            }
            set {
                this["SafeZHeightForRelativeMoves"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ReverseXForRelativeMoves {
            get {
                return ((bool)(this["ReverseXForRelativeMoves"]));
            }
            set {
                this["ReverseXForRelativeMoves"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ReverseYForRelativeMoves {
            get {
                return ((bool)(this["ReverseYForRelativeMoves"]));
            }
            set {
                this["ReverseYForRelativeMoves"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double BreakValueExternalTrigger {
            get {
                return ((double)(this["BreakValueExternalTrigger"]));
            }
            set {
                this["BreakValueExternalTrigger"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ResetRelativePositionsBeforeEachTest {
            get {
                return ((bool)(this["ResetRelativePositionsBeforeEachTest"]));
            }
            set {
                this["ResetRelativePositionsBeforeEachTest"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowForce {
            get {
                return ((bool)(this["ShowForce"]));
            }
            set {
                this["ShowForce"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowMemoryUsage {
            get {
                return ((bool)(this["ShowMemoryUsage"]));
            }
            set {
                this["ShowMemoryUsage"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowMemoryUsageAllIndicators {
            get {
                return ((bool)(this["ShowMemoryUsageAllIndicators"]));
            }
            set {
                this["ShowMemoryUsageAllIndicators"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1400")]
        public double PrivateBytesLowerlimitCriticalInMByte {
            get {
                return ((double)(this["PrivateBytesLowerlimitCriticalInMByte"]));
            }
            set {
                this["PrivateBytesLowerlimitCriticalInMByte"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public double PrivateBytesLowerlimitWarningInMByte {
            get {
                return ((double)(this["PrivateBytesLowerlimitWarningInMByte"]));
            }
            set {
                this["PrivateBytesLowerlimitWarningInMByte"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("800")]
        public double PrivateBytesLowerlimitIncreasingInMByte {
            get {
                return ((double)(this["PrivateBytesLowerlimitIncreasingInMByte"]));
            }
            set {
                this["PrivateBytesLowerlimitIncreasingInMByte"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PreferredFiducialRecognitionImplementation {
            get {
                return ((string)(this["PreferredFiducialRecognitionImplementation"]));
            }
            set {
                this["PreferredFiducialRecognitionImplementation"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CameraMovesControlXYSimultanously {
            get {
                return ((bool)(this["CameraMovesControlXYSimultanously"]));
            }
            set {
                this["CameraMovesControlXYSimultanously"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool InitializeOutputsAtPowerDownOrPowerUp {
            get {
                return ((bool)(this["InitializeOutputsAtPowerDownOrPowerUp"]));
            }
            set {
                this["InitializeOutputsAtPowerDownOrPowerUp"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int LeadFrameDefaultSlotNumber {
            get {
                return ((int)(this["LeadFrameDefaultSlotNumber"]));
            }
            set {
                this["LeadFrameDefaultSlotNumber"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int NrOfTests {
            get {
                return ((int)(this["NrOfTests"]));
            }
            set {
                this["NrOfTests"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double TargetPositionXLeadframe {
            get {
                return ((double)(this["TargetPositionXLeadframe"]));
            }
            set {
                this["TargetPositionXLeadframe"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowInputs {
            get {
                return ((bool)(this["ShowInputs"]));
            }
            set {
                this["ShowInputs"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowOutputs {
            get {
                return ((bool)(this["ShowOutputs"]));
            }
            set {
                this["ShowOutputs"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DebugAutoFocus {
            get {
                return ((bool)(this["DebugAutoFocus"]));
            }
            set {
                this["DebugAutoFocus"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableDeepAccessTest {
            get {
                return ((bool)(this["EnableDeepAccessTest"]));
            }
            set {
                this["EnableDeepAccessTest"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PositionDataType {
            get {
                return ((int)(this["PositionDataType"]));
            }
            set {
                this["PositionDataType"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double NoiseInjectionGain {
            get {
                return ((double)(this["NoiseInjectionGain"]));
            }
            set {
                this["NoiseInjectionGain"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LeadframeMagazineMoveInDirectlyAfterBarcodeScan {
            get {
                return ((bool)(this["LeadframeMagazineMoveInDirectlyAfterBarcodeScan"]));
            }
            set {
                this["LeadframeMagazineMoveInDirectlyAfterBarcodeScan"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double LightIntensity {
            get {
                return ((double)(this["LightIntensity"]));
            }
            set {
                this["LightIntensity"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double LightIntensityChannel0 {
            get {
                return ((double)(this["LightIntensityChannel0"]));
            }
            set {
                this["LightIntensityChannel0"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double LightIntensityChannel1 {
            get {
                return ((double)(this["LightIntensityChannel1"]));
            }
            set {
                this["LightIntensityChannel1"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double LightIntensityChannel2 {
            get {
                return ((double)(this["LightIntensityChannel2"]));
            }
            set {
                this["LightIntensityChannel2"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Generic.List<string> NamedReferencePositions {
            get {
                return ((global::System.Collections.Generic.List<string>)(this["NamedReferencePositions"]));
            }
            set {
                this["NamedReferencePositions"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string StageAccuracyLastFiducial {
            get {
                return ((string)(this["StageAccuracyLastFiducial"]));
            }
            set {
                this["StageAccuracyLastFiducial"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string StageAccuracyPathLastXYTableMapRecordedXml {
            get {
                return ((string)(this["StageAccuracyPathLastXYTableMapRecordedXml"]));
            }
            set {
                this["StageAccuracyPathLastXYTableMapRecordedXml"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool StageAccuracyTestAssumeAtCameraPosition {
            get {
                return ((bool)(this["StageAccuracyTestAssumeAtCameraPosition"]));
            }
            set {
                this["StageAccuracyTestAssumeAtCameraPosition"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.001")]
        public double StageAccuracyTestFlyHeight {
            get {
                return ((double)(this["StageAccuracyTestFlyHeight"]));
            }
            set {
                this["StageAccuracyTestFlyHeight"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int StageAccuracyTestNrOfColumns {
            get {
                return ((int)(this["StageAccuracyTestNrOfColumns"]));
            }
            set {
                this["StageAccuracyTestNrOfColumns"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int StageAccuracyTestNrOfRows {
            get {
                return ((int)(this["StageAccuracyTestNrOfRows"]));
            }
            set {
                this["StageAccuracyTestNrOfRows"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.01")]
        public double StageAccuracyTestPitch {
            get {
                return ((double)(this["StageAccuracyTestPitch"]));
            }
            set {
                this["StageAccuracyTestPitch"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool StageAccuracyTestUsePitch {
            get {
                return ((bool)(this["StageAccuracyTestUsePitch"]));
            }
            set {
                this["StageAccuracyTestUsePitch"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::WELRORA.MoveApi.Position StageAccuracyTestPositionLL {
            get {
                return ((global::WELRORA.MoveApi.Position)(this["StageAccuracyTestPositionLL"]));
            }
            set {
                this["StageAccuracyTestPositionLL"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::WELRORA.MoveApi.Position StageAccuracyTestPositionLR {
            get {
                return ((global::WELRORA.MoveApi.Position)(this["StageAccuracyTestPositionLR"]));
            }
            set {
                this["StageAccuracyTestPositionLR"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::WELRORA.MoveApi.Position StageAccuracyTestPositionUL {
            get {
                return ((global::WELRORA.MoveApi.Position)(this["StageAccuracyTestPositionUL"]));
            }
            set {
                this["StageAccuracyTestPositionUL"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeSettings {
            get {
                return ((bool)(this["UpgradeSettings"]));
            }
            set {
                this["UpgradeSettings"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool exp0 {
            get {
                return ((bool)(this["exp0"]));
            }
            set {
                this["exp0"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool exp1 {
            get {
                return ((bool)(this["exp1"]));
            }
            set {
                this["exp1"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool exp2 {
            get {
                return ((bool)(this["exp2"]));
            }
            set {
                this["exp2"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool exp3 {
            get {
                return ((bool)(this["exp3"]));
            }
            set {
                this["exp3"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool exp4 {
            get {
                return ((bool)(this["exp4"]));
            }
            set {
                this["exp4"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool exp5 {
            get {
                return ((bool)(this["exp5"]));
            }
            set {
                this["exp5"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool exp6 {
            get {
                return ((bool)(this["exp6"]));
            }
            set {
                this["exp6"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool exp7 {
            get {
                return ((bool)(this["exp7"]));
            }
            set {
                this["exp7"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool exp8 {
            get {
                return ((bool)(this["exp8"]));
            }
            set {
                this["exp8"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool exp9 {
            get {
                return ((bool)(this["exp9"]));
            }
            set {
                this["exp9"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool exp10 {
            get {
                return ((bool)(this["exp10"]));
            }
            set {
                this["exp10"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool exp11 {
            get {
                return ((bool)(this["exp11"]));
            }
            set {
                this["exp11"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool exp12 {
            get {
                return ((bool)(this["exp12"]));
            }
            set {
                this["exp12"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double targetDistanceX {
            get {
                return ((double)(this["targetDistanceX"]));
            }
            set {
                this["targetDistanceX"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double targetDistanceY {
            get {
                return ((double)(this["targetDistanceY"]));
            }
            set {
                this["targetDistanceY"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double targetDistanceZ {
            get {
                return ((double)(this["targetDistanceZ"]));
            }
            set {
                this["targetDistanceZ"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double targetPositionX {
            get {
                return ((double)(this["targetPositionX"]));
            }
            set {
                this["targetPositionX"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double targetPositionY {
            get {
                return ((double)(this["targetPositionY"]));
            }
            set {
                this["targetPositionY"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double targetPositionZ {
            get {
                return ((double)(this["targetPositionZ"]));
            }
            set {
                this["targetPositionZ"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double targetVelocityX {
            get {
                return ((double)(this["targetVelocityX"]));
            }
            set {
                this["targetVelocityX"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double targetVelocityY {
            get {
                return ((double)(this["targetVelocityY"]));
            }
            set {
                this["targetVelocityY"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double targetVelocityZ {
            get {
                return ((double)(this["targetVelocityZ"]));
            }
            set {
                this["targetVelocityZ"] = value;
            }
        }
    }
}
