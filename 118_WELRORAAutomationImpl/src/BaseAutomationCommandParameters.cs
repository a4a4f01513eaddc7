/*
 * Defines the shared base for automation command parameter objects. It maps command-type names and
 * enum values to concrete parameter classes, and it rebuilds a parameter object from an XML byte
 * array. FromByteArrayToAutomationCommandParameter gets an empty instance from
 * FromCommandTypeToAutomationCommandParameter, then lets that instance's ReadXml fill it from an
 * XmlReader. ParseCommandTypes turns a name into an enum value; the shown derived ReadXml
 * implementations use it for their CommandType element. Derived classes must supply ReadXml and
 * may override WriteXml, whose base version writes nothing.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.AutomationImpl
{
    public abstract class BaseAutomationCommandParameters : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
    {
        /// <summary>
        /// Name of the end element that stops the shown derived ReadXml loops; end elements with
        /// any other name do not stop the read.
        /// </summary>
        public const string GenericRootElementName = "AutomationCommandParameters";

        private ENAutomationCommandTypes _CommandType;
        /// <summary>
        /// Plain setter that raises no change notification, unlike the derived properties; the
        /// shown derived constructors set it to their own command type.
        /// </summary>
        public ENAutomationCommandTypes CommandType
        {   
            get { return _CommandType; }
            set { _CommandType = value; }
        }

        /// <summary>
        /// Turns a stored name into the enum. The name TestWireRecognition is mapped by hand to
        /// TestImageProcessing, and every other string goes to Enum.Parse. Enum.Parse is
        /// case-sensitive and throws on an unknown name, so "Move" yields Move while "move" throws
        /// ArgumentException.
        /// </summary>
        public static ENAutomationCommandTypes ParseCommandTypes(string commandTypeString)
        {
            if (commandTypeString == "TestWireRecognition")
            {
                return ENAutomationCommandTypes.TestImageProcessing;
            }

            return (ENAutomationCommandTypes)System.Enum.Parse(
    typeof(ENAutomationCommandTypes), commandTypeString);
        }

        /// <summary>
        /// Returns a fresh, default-filled parameter object for the type. It returns null when the
        /// command has no parameter class here: NewSample, CloseSample, FiducialReference,
        /// UseFiducialReference, Pattern, and any value not listed in the switch.
        /// </summary>
        public static IAutomationCommandParameters FromCommandTypeToAutomationCommandParameter(ENAutomationCommandTypes commandType)
        {
            IAutomationCommandParameters ret = null;
            switch (commandType)
            {
                case ENAutomationCommandTypes.Move:
                    ret = new MoveCommandParameters();
                    break;
                case ENAutomationCommandTypes.LowerLimit:
                    ret = new LowerLimitCommandParameters();
                    break;
                case ENAutomationCommandTypes.Test:
                    ret = new TestCommandParameters();
                    break;
                case ENAutomationCommandTypes.NewSample:
                    ret = null;
                    break;
                case ENAutomationCommandTypes.CloseSample:
                    ret = null;
                    break;
                case ENAutomationCommandTypes.DetectSurface:
                    ret = new DetectSurfaceCommandParameters();
                    break;
                case ENAutomationCommandTypes.Sensor:
                    ret = new SensorCommandParameters();
                    break;
                case ENAutomationCommandTypes.Vacuum:
                    ret = new VacuumCommandParameters();
                    break;
                case ENAutomationCommandTypes.Output:
                    ret = new GeneralPurposeOutPutCommandParameters();
                    break;
                case ENAutomationCommandTypes.Wait:
                    ret = new WaitParameters();
                    break;
                case ENAutomationCommandTypes.CloseTweezer:
                    ret = new CloseTweezerParameters();
                    break;
                case ENAutomationCommandTypes.SetSampleDefinition:
                    ret = new SampleDefinitionParameters();
                    break;
                case ENAutomationCommandTypes.ControlLightSources:
                    ret = new ControlLightSourceParameters();
                    break;
                case ENAutomationCommandTypes.Comment:
                    ret = new CommentParameters();
                    break;
                case ENAutomationCommandTypes.CameraSettings:
                    ret = new CameraParameters();
                    break;
                case ENAutomationCommandTypes.FiducialReference:
                    ret = null;
                    break;
                case ENAutomationCommandTypes.UseFiducialReference:
                    ret = null;
                    break;
                case ENAutomationCommandTypes.Pattern:
                    ret = null;//pattern has to be handled in the command line string!!
                    break;
                case ENAutomationCommandTypes.AutoHook:
                    ret = new AutoHookCommandParameters();
                    break;
                case ENAutomationCommandTypes.TestImageProcessing:
                    ret = new TestImageProcessing();
                    break;
                case ENAutomationCommandTypes.Offset:
                    ret = new OffsetCommandParameters();
                    break;
                case ENAutomationCommandTypes.MoveWithOffset:
                    ret = new MoveWithOffsetCommandParameters();
                    break;
                case ENAutomationCommandTypes.RepeatPattern:
                    ret = new RepeatPatternCommandParameters();
                    break;
                case ENAutomationCommandTypes.DefineMatrix:
                    ret = new DefineMatrixParameters();
                    break;
                case ENAutomationCommandTypes.MatrixElement:
                    ret = new MatrixElementCommandParameters();
                    break;
                case ENAutomationCommandTypes.RotationTable:
                    ret = new RotationTableParameters();
                    break;
            }

            return ret;
        }


        /// <summary>
        /// Returns null for a null array and for command types that have no parameter class, so
        /// callers must handle null in both cases; no XML is parsed then.
        /// </summary>
        public static IAutomationCommandParameters FromByteArrayToAutomationCommandParameter(ENAutomationCommandTypes commandType, byte[] encodeByteArray)
        {
            if (encodeByteArray == null)
            {
                return null;
            }

            IAutomationCommandParameters ret = FromCommandTypeToAutomationCommandParameter(commandType);
            if (ret == null)
            {
                return null;
            }
            // Utils.ByteArrayToString turns the bytes into text, which is read as XML. Both
            // readers are disposed once ReadXml returns or throws, and exceptions from ReadXml
            // reach the caller.
            using (StringReader reader = new StringReader(Utils.ByteArrayToString(encodeByteArray)))
            {
                using (XmlReader xmlReader = XmlReader.Create(reader))
                {
                    ret.ReadXml(xmlReader);
                    return ret;
                }
            }
        }

        #region serializable

        /// <summary>
        /// No schema is supplied; returning null is the usual IXmlSerializable answer.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Each subclass reads its own elements; the shown implementations scan forward until the
        /// root end element or the end of input.
        /// </summary>
        public abstract void ReadXml(XmlReader reader);

        /// <summary>
        /// Writes nothing by default, so a subclass that does not override it adds no content to
        /// the serialized output.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
        }
        #endregion
    }
}
