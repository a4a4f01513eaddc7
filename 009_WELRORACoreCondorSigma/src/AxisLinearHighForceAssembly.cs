/*
 * Linear axis of the high force assembly that adds no persisted fields of its own. Equality and
 * hashing defer fully to BaseAxisLinear, and the homing state is reported as not cached in the
 * DSP.
 */
using System;
using System.Xml.Serialization;

using WELRORA.Wpf.MVVM;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Holds the axis in the high force assembly. 
    /// </summary>
    [Serializable]
    public class AxisLinearHighForceAssembly : BaseAxisLinear, IXmlSerializable, IEquatable<AxisLinearHighForceAssembly> {
        public override Boolean HomingStateCachedInDsp { get { return false; } }

        // default constructor (used by XmlSerializer)
        public AxisLinearHighForceAssembly()
        { }

        // copy constructor (used by derived classes)
        public AxisLinearHighForceAssembly(BaseAxisLinear r)
            : base(r)
        { }

        #region XML Serialization

        public Boolean Equals(AxisLinearHighForceAssembly other) {
            if (!base.Equals(other)) {
                return false;
            }
            return true;
        }

        public override Boolean Equals(Object other) {
            // Null or an unrelated type fails the is test before the cast.
            if (!(other is AxisLinearHighForceAssembly)) {
                return false;
            }
            return Equals((AxisLinearHighForceAssembly)other);
        }

        public override Int32 GetHashCode() {
            Int32 result = base.GetHashCode() ;
            return result;
        }
        #endregion XML Serialization

        /// <summary>
        /// Changes nothing. It reports accumulated configuration errors when an X or Z axis is set
        /// not to move the head, whereas AxisLinear forces MovesHead for Z.
        /// </summary>
        public override void SanityCheck() {
            base.SanityCheck();
            if( AxisId == MotionAxes.X && !MovesHead ) {
                Utils.ReportError( new CoreCondorSigmaException( "On a high force machine the measurement unit usually moves with x", ApplicationErrors.ConfigurationErrorExternalMotionPlatformHeadShouldBeConfiguredToMoveWithX ) { Accumulate = true } );
            }
            if( AxisId == MotionAxes.Z && !MovesHead ) {
                Utils.ReportError( new CoreCondorSigmaException( "On a Sigma the measurement unit usually moves with z", ApplicationErrors.ConfigurationErrorHeadShouldBeConfiguredToMoveWithZ ) { Accumulate = true } );
            }
        }
    }
}
