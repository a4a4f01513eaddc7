/*
 * Holds the settings of one linear axis (spindle scale, acceleration limits, homing currents, a
 * force-to-current table, reference segments and temperature correction) and live readings such as
 * the homing opto flag and the raw encoder values. Most setters raise a change notification, and
 * the UI elements returned by the GetUiElement methods are built around this instance. Reading XML
 * goes one element at a time through ReadXMLElement. There a collection's wrapper element clears
 * its list and each child element then appends one entry, so the defaults set by the constructors
 * are replaced rather than merged. WriteXml writes that same wrapper-then-children layout, and
 * Equals and GetHashCode extend the base class with the fields this class persists.
 * InitializeWaitHandles must run before WaitReadyHomingOpto is used, and Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CoreCondorSigma {
    /// <summary>
    ///     This class holds configuration and measurement values for one axis.
    /// </summary>
    ///     Note: The custom XML-reader used by this class keeps properties from previous versions as
    ///           is. The new values replace anything old values on read, but do not override with defaults.
    [Serializable]
    public class AxisLinear : BaseAxisLinear, ISupportsReadingTemperature, ISupportsReadingHumidity, IHasReferenceSegments, IHasTechnosoftMotorDriver, IXmlSerializable, IEquatable<AxisLinear> {
        internal static readonly double DefaultMaxSpeedWhileTesting = 0.005;

        /// <summary>
        /// Currents for the first and last rows of the default force-to-current table built in
        /// InitializePropertiesUniqueToThisDerivedClass.
        /// </summary>
        private static readonly double IdleCurrentOneDriver = 3.0;
        private static readonly double MaxCurrentOneDriver = 8.5;

        // volatile position values
        internal Int32 posCount;
        /// <summary>
        /// Raw inputs of the most recent CalcPosition call. They are overwritten on every call and
        /// are not written to XML.
        /// </summary>
        internal Int16 posSin, posCos;

        private Boolean _disposed;

        /// <summary>
        /// Set only by InitializeWaitHandles, as a ManualResetEvent that starts unsignaled and
        /// stays signaled until it is reset. It is null before that call and again after Dispose.
        /// </summary>
        public EventWaitHandle WaitReadyHomingOpto { get; private set; }

        public override Boolean HomingStateCachedInDsp { get { return true; } }
        public Boolean IsReferencing { get; set; }

        private Boolean _homingOpto;
        /// <summary>
        /// Like the other notifying properties here, the setter raises OnPropertyChanged only when
        /// the value actually changes, so writing the same value again raises nothing.
        /// </summary>
        public Boolean HomingOpto {
            get { return _homingOpto; }
            set {
                if (_homingOpto != value) {
                    _homingOpto = value;
                    OnPropertyChanged("HomingOpto");
                }
            }
        }

        private String _motorDriverFirmwareVersion;
        public String MotorDriverFirmareVersion {
            get { return _motorDriverFirmwareVersion; }
            set {
                if (_motorDriverFirmwareVersion != value) {
                    _motorDriverFirmwareVersion = value;
                    OnPropertyChanged("MotorDriverFirmareVersion");
                }
            }
        }

        private String _motorDriverVersionConfiguration;
        public String MotorDriverVersionConfiguration {
            get { return _motorDriverVersionConfiguration; }
            set {
                if (_motorDriverVersionConfiguration != value) {
                    _motorDriverVersionConfiguration = value;
                    OnPropertyChanged("MotorDriverVersionConfiguration");
                }
            }
        }

        // oder: gemessene Strecke / 3600 Striche.
        private Double _meterPerSpindleRevolution;
        public Double MeterPerSpindleRevolution {
            get { return _meterPerSpindleRevolution; }
            set {
                if (_meterPerSpindleRevolution != value) {
                    _meterPerSpindleRevolution = value;
                    OnPropertyChanged("MeterPerSpindleRevolution");
                }
            }
        }

        /// <summary>
        /// Plain auto-properties: assigning them raises no change notification, unlike the
        /// properties around them.
        /// </summary>
        public Double MaxAcceleration { get; set; } = 0.7;
        public Double MaxDeceleration { get; set; } = 0.2;

        /// <summary>
        ///     Low current (typically 3A) used by slider for homing.
        /// </summary>
        private Double _homingLowCurrent = 3.0;
        public Double HomingLowCurrent {
            get { return _homingLowCurrent; }
            set {
                if (_homingLowCurrent != value) {
                    _homingLowCurrent = value;
                    OnPropertyChanged("HomingLowCurrent");
                }
            }
        }

        /// <summary>
        ///     High current (typically 6A) used by slider for homing.
        /// </summary>
        private Double _homingHighCurrent = 6.0;
        public Double HomingHighCurrent {
            get { return _homingHighCurrent; }
            set {
                if (_homingHighCurrent != value) {
                    _homingHighCurrent = value;
                    OnPropertyChanged("HomingHighCurrent");
                }
            }
        }

        /// <summary>
        ///     Low repetition current at maximum force for this axis. (Default 1 Ampere)
        /// </summary>
        /// This quiet current (see EasyMotion maxstandstillcurrent) is attainted a certain
        /// standstill time after the slider has stopped moving (see EasyMotion timeoutdelay).
        private Double _standbyCurrent;
        /// <summary>
        /// Also the fallback result of GetAdvisedCurrent when MotorCurrentList is null or empty.
        /// </summary>
        public Double StandbyCurrent {
            get { return _standbyCurrent; }
            set {
                if (_standbyCurrent != value) {
                    _standbyCurrent = value;
                    OnPropertyChanged("StandbyCurrent");
                }
            }
        }

        /// <summary>
        /// Table read by GetAdvisedCurrent, which expects entries in ascending Force order. It
        /// starts with three default rows, which reading XML clears when it meets the
        /// MotorCurrentList element.
        /// </summary>
        private ObservableCollection<MotorCurrentEntry> _motorCurrentList;
        public ObservableCollection<MotorCurrentEntry> MotorCurrentList {
            get { return _motorCurrentList; }
            set {
                if (_motorCurrentList != value) {
                    _motorCurrentList = value;
                    OnPropertyChanged("MotorCurrentList");
                }
            }
        }

        /// <summary>
        /// position of the reference segments and their width as used by setreferencesegment in the rev29 API
        /// </summary>
        private DispatchedObservableCollection<ReferenceSegment> _referenceSegments;
        /// <summary>
        /// Filled from XML, by AddReferenceSegment or by AddReferenceSegmentRange. The XML wrapper
        /// element and a segment index of 0 both clear it first.
        /// </summary>
        public DispatchedObservableCollection<ReferenceSegment> ReferenceSegments {
            get { return _referenceSegments; }
            set {
                if (_referenceSegments != value) {
                    _referenceSegments = value;
                    OnPropertyChanged("ReferenceSegments");
                }
            }
        }

        private Boolean _usePreferredHomingPosition;
        public Boolean UsePreferredHomingPosition {
            get { return _usePreferredHomingPosition; }
            set {
                if( _usePreferredHomingPosition != value ) {
                    _usePreferredHomingPosition = value;
                    OnPropertyChanged( "UsePreferredHomingPosition" );
                }
            }
        }
        public UInt32 PreferredHomingPositionIndex { get; set; }

        public Boolean InverseHomingDirection { get; set; }

        public TemperatureCorrectionParameters TemperatureCorrectionParameters { get; set; } = new TemperatureCorrectionParameters();

        // default constructor (used by XmlSerializer)
        public AxisLinear() {
            // Defaults must exist before XML is read, because ReadXMLElement adds to
            // ReferenceSegments and MotorCurrentList without creating them.
            InitializePropertiesUniqueToThisDerivedClass();
        }

        // copy constructor (used by derived classes)
        public AxisLinear( BaseAxisLinear r )
              : base( r ) {
            // Only the base state comes from r. The fields of this class get their defaults here,
            // even when r is itself an AxisLinear.
            InitializePropertiesUniqueToThisDerivedClass();
        }

        private void InitializePropertiesUniqueToThisDerivedClass() {
            ReferenceSegments   = new DispatchedObservableCollection<ReferenceSegment>();
            StandbyCurrent      = 1.0;
            // Default table: 3.0 A at force 0, 4.0 A at 1000 and 8.5 A at 2000.
            MotorCurrentList    = new ObservableCollection<MotorCurrentEntry>() { new MotorCurrentEntry() { Force = 0, Current = IdleCurrentOneDriver }, new MotorCurrentEntry() { Force = 1000, Current = 4.0 }, new MotorCurrentEntry() { Force = 2000, Current = MaxCurrentOneDriver } };
        }

        /// <summary>
        /// Starts from the first row's current, then walks from the second row on and takes each
        /// row's current until it reaches a row whose Force is at least expectedForce. The first
        /// row is therefore the floor whatever its Force. With the default table, 500 gives 3.0
        /// (the 1000 row stops the walk), exactly 1000 also gives 3.0 because the test is &gt;=,
        /// 1500 gives 4.0 and 2500 gives 8.5.
        /// </summary>
        public Double GetAdvisedCurrent( Double expectedForce ) {
            Double current;
            if( MotorCurrentList != null && MotorCurrentList.Count > 0 )
                current = MotorCurrentList[0].Current;
            else
                current = StandbyCurrent;
            for( Int32 i = 1; MotorCurrentList != null && i < MotorCurrentList.Count; ++i ) {
                MotorCurrentEntry mce = MotorCurrentList[i];
                if( mce.Force >= expectedForce )
                    break;
                current = mce.Current;
            }
            return current;
        }

        /// <summary>
        /// conversion factor between encoder counts and distance of the optical encoder
        /// </summary>
        const Double _postionToSpindlerevolutionFac = 7.055555555555556e-05;

        /// <summary>
        /// Adds a phase fraction to the whole count. Atan2 gives an angle in [-π, π], and (1 +
        /// arc/π)/2 maps it to [0, 1]. With count 100, sin 0 and a positive cos this gives 100.5,
        /// and with a negative cos it gives 101, before scaling by the conversion factor.
        /// </summary>
        internal Double CalcPosition( Int32 count, Int16 sin, Int16 cos ) {
            posCount = count;
            posSin = sin;
            posCos = cos;
            Double arc = Math.Atan2( sin, cos );
            return (_postionToSpindlerevolutionFac * (count + (1F + arc / Math.PI) / 2)) - 0;
        }

        public override UIElement GetUiElementManualControl(Motherboard motherBoard)
        {
            return new UserControlManualControlLinearAxis(this, motherBoard);
        }

        public override UIElement GetUiElementEditProperies( IUserRightsEvaluator userRightsEvaluator ) {
            return new UserControlEditAxisLinearProperties( this, userRightsEvaluator );
        }

        public override UIElement GetUiElementTemperatureCorrection( CoreCondorSigma coreCondorSigma ) {
            return new Axes.UserControlTemperatureCorrectionLinearAxis( this, (Motherboard)coreCondorSigma );
        }

        public void ClearReferenceSegments()
        {
            // The clear is queued through QueueInvoke instead of running inline, so the collection
            // may still be unchanged when this method returns. An exception inside goes to
            // Utils.HandleException instead of reaching the caller.
            WpfControlExtensions.QueueInvoke(() =>
            {
                try
                {
                    ReferenceSegments.Clear();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            });
        }

        public void AddReferenceSegmentRange(IList<ReferenceSegment> refSegmentList)
        {
            // Calls AddRange directly instead of through QueueInvoke, and clears nothing first.
            ReferenceSegments.AddRange(refSegmentList);
        }

        public void AddReferenceSegment(UInt32 index, double width, double position, bool blackToWhiteTransition, bool angleFlag)
        {
            WpfControlExtensions.QueueInvoke(() =>
            {
                try
                {
                    // Index 0 starts a new set: the old segments are dropped, so a fresh sequence
                    // 0, 1, 2 replaces the list instead of extending it.
                    if (index == 0)
                    {
                        ReferenceSegments.Clear();
                    }

                    ReferenceSegments.Add(new ReferenceSegment
                    {
                        Index = index,
                        Width = width,
                        Position = position,
                        BlackToWhiteTransition = blackToWhiteTransition,
                        AngleFlag = angleFlag
                    });
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            });
        }

        public override void InitializeWaitHandles() {
            base.InitializeWaitHandles();
            // The base handles are created first. This one starts unsignaled.
            WaitReadyHomingOpto = new ManualResetEvent( false );
        }

        #region XML Serialization
        /// <summary>
        /// Handles one element by name and returns true; names it does not know go to the base. A
        /// ReferenceSegments or MotorCurrentList element only clears its list, and each later
        /// ReferenceSegment or MotorCurrentEntry element appends one entry. The constructor
        /// defaults are therefore replaced only when the wrapper comes before its children, as
        /// WriteXml writes them. Without the wrapper, entries are appended to the defaults.
        /// </summary>
        protected override Boolean ReadXMLElement( String elementName, XmlReader reader ) {
            switch( elementName ) {
                case "MotorType":
                    // Parsed and discarded: nothing is stored, but a name that is not a MotorType
                    // member makes Enum.Parse throw.
                    _ = (MotorType)Enum.Parse( typeof( MotorType ), reader.ReadString() );
                    break;
                case "MeterPerSpindleRevolution":
                    // Numbers are parsed with the invariant culture to match the invariant "R"
                    // round-trip format used in WriteXml, so a file reads the same under any
                    // locale.
                    MeterPerSpindleRevolution = Double.Parse( reader.ReadString(), CultureInfo.InvariantCulture );
                    break;
                case "MaxAcceleration":
                    MaxAcceleration = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;
                case "MaxDeceleration":
                    MaxDeceleration = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;
                case "ReferenceSegment":
                    ReferenceSegments.Add( LocalXmlUtils.Read<ReferenceSegment>( reader ) );
                    break;
                case "ReferenceSegments":
                    ReferenceSegments.Clear();
                    break;
                case "MotorCurrentEntry":
                    MotorCurrentList.Add( LocalXmlUtils.Read<MotorCurrentEntry>( reader ) );
                    break;
                case "MotorCurrentList":
                    MotorCurrentList.Clear();
                    break;
                case "TemperatureCorrectionParameters":
                    // A new instance is created before ReadXml, so values from the previous object
                    // are not carried over.
                    TemperatureCorrectionParameters = new TemperatureCorrectionParameters();
                    TemperatureCorrectionParameters.ReadXml(reader);
                    break;
                case "InverseHomingDirection":
                    InverseHomingDirection = Boolean.Parse( reader.ReadString() );
                    break;
                case "UsePreferredHomingPosition":
                    UsePreferredHomingPosition = Boolean.Parse( reader.ReadString() );
                    break;
                case "HomingLowCurrent":
                    HomingLowCurrent = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;
                case "HomingHighCurrent":
                    HomingHighCurrent = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;
                case "PreferredHomingPositionIndex":
                    PreferredHomingPositionIndex = UInt32.Parse( reader.ReadString(), NumberStyles.Integer, CultureInfo.InvariantCulture );
                    break;
                default:
                    return base.ReadXMLElement( elementName, reader );
            }
            return true;
        }

        /// <summary>
        /// Writes the base elements, then the scalars, then each collection as a wrapper element
        /// followed by one child per entry. ReadXMLElement depends on that order to clear a list
        /// before refilling it. A null collection or null TemperatureCorrectionParameters writes no
        /// element, so reading the file back keeps the constructor default for it.
        /// </summary>
        public override void WriteXml( XmlWriter writer ) {
            base.WriteXml( writer );

            writer.WriteElementString("MeterPerSpindleRevolution", MeterPerSpindleRevolution.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("MaxAcceleration", MaxAcceleration.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("MaxDeceleration", MaxDeceleration.ToString("R", CultureInfo.InvariantCulture));
            // Booleans are written as "True" or "False", which Boolean.Parse reads back.
            writer.WriteElementString("InverseHomingDirection", InverseHomingDirection.ToString() );
            writer.WriteElementString("UsePreferredHomingPosition", UsePreferredHomingPosition.ToString() );
            writer.WriteElementString("HomingLowCurrent", HomingLowCurrent.ToString("R", CultureInfo.InvariantCulture) );
            writer.WriteElementString("HomingHighCurrent", HomingHighCurrent.ToString("R", CultureInfo.InvariantCulture) );
            writer.WriteElementString("PreferredHomingPositionIndex", PreferredHomingPositionIndex.ToString() );

            if( ReferenceSegments != null ) {
                writer.WriteStartElement( "ReferenceSegments" );
                foreach( ReferenceSegment e in ReferenceSegments ) {
                    XmlUtils.XmlWriteWithTypeInfo( writer, "ReferenceSegment", e );
                }
                writer.WriteEndElement();
            }

            if (MotorCurrentList != null) {
                writer.WriteStartElement("MotorCurrentList");
                foreach (var entry in MotorCurrentList) {
                    XmlUtils.XmlWriteWithTypeInfo(writer, "MotorCurrentEntry", entry);
                }

                writer.WriteEndElement();
            }

            if( TemperatureCorrectionParameters != null ) {
                writer.WriteStartElement( "TemperatureCorrectionParameters" );
                TemperatureCorrectionParameters.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
        #endregion XML Serialization

        /// <summary>
        /// Compares the base state first, then each persisted field of this class. Doubles are
        /// compared exactly, so values that differ only in the last bit count as different. Lists
        /// are compared through Utils.CompareLists.
        /// </summary>
        public Boolean Equals( AxisLinear other ) {
            if (!base.Equals(other)) {
                return false;
            }
            if ( MeterPerSpindleRevolution != other.MeterPerSpindleRevolution ) {
                return false;
            }

            if (MaxAcceleration != other.MaxAcceleration) {
                return false;
            }

            if (MaxDeceleration != other.MaxDeceleration) {
                return false;
            }

            if( !Utils.CompareLists( ReferenceSegments, other.ReferenceSegments ) ) {
                return false;
            }

            if (!Utils.CompareLists(MotorCurrentList, other.MotorCurrentList)) {
                return false;
            }

            if (!Utils.Equals(TemperatureCorrectionParameters, other.TemperatureCorrectionParameters)) {
                return false;
            }
            if( InverseHomingDirection != other.InverseHomingDirection ) {
                return false;
            }
            if (UsePreferredHomingPosition != other.UsePreferredHomingPosition) {
                return false;
            }
            if (HomingLowCurrent != other.HomingLowCurrent ) {
                return false;
            }
            if (HomingHighCurrent != other.HomingHighCurrent) {
                return false;
            }
            if (PreferredHomingPositionIndex != other.PreferredHomingPositionIndex) {
                return false;
            }

            return true;
        }

        public override Boolean Equals( Object other ) {
            // Null or an unrelated type fails the is test, so the cast below cannot throw.
            if (!(other is AxisLinear)) {
                return false;
            }
            return Equals((AxisLinear)other);
        }

        /// <summary>
        /// The collections add only their element counts, so equal contents give equal hashes.
        /// A null collection adds nothing to the hash.
        /// </summary>
        public override Int32 GetHashCode() {
            // XORs the base hash with the scalar fields that Equals also compares.
            Int32 result = base.GetHashCode() ^
                MeterPerSpindleRevolution.GetHashCode() ^ MaxAcceleration.GetHashCode() ^ MaxDeceleration.GetHashCode() ^ InverseHomingDirection.GetHashCode()
                ^ UsePreferredHomingPosition.GetHashCode() ^ HomingLowCurrent.GetHashCode() ^ HomingHighCurrent.GetHashCode() 
                ^ PreferredHomingPositionIndex.GetHashCode() ;
            if( ReferenceSegments != null ) {
                result ^= ReferenceSegments.Count;
            }
            if( MotorCurrentList != null ) {
                result ^= MotorCurrentList.Count;
            }
            return result;
        }

        public override String ToString() {
            StringBuilder result = new StringBuilder();
            result.Append( base.ToString() );
            result.Append( ", " );
            // Only MeterPerSpindleRevolution is appended, in invariant culture, after the base
            // text.
            result.Append( MeterPerSpindleRevolution.ToString( CultureInfo.InvariantCulture ) );
            return result.ToString();
        }

        public override void SanityCheck() {
            base.SanityCheck();
            // For Z the setting is overwritten instead of reported, so a Z axis always ends up
            // moving the head.
            if (AxisId == MotionAxes.Z) {
                MovesHead = true;
            }
        }

        protected override void Dispose(Boolean disposing) {
            // WaitReadyHomingOpto is disposed and set to null before the base releases its own
            // resources. Once a disposing call has run, _disposed makes later calls do nothing.
            if (!_disposed) {
                if (disposing) {
                    if (WaitReadyHomingOpto != null) {
                        WaitReadyHomingOpto.Dispose();
                        WaitReadyHomingOpto = null;
                    }
                    _disposed = true;
                    base.Dispose(disposing);
                }
            }
        }
    }
}
