/*
 * Item holding one ushort in BoundValue; the parameterless constructor leaves it at default.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public class MuReferenceSegment : ItemClass<ushort>
    {
        public MuReferenceSegment()
        { }

        public MuReferenceSegment(ushort value)
        {
            BoundValue = value;
        }
    }
}
