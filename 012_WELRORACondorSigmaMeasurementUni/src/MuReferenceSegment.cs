/*
 * Wraps a 16-bit unsigned value as an ItemClass item, created either empty or with BoundValue
 * preset.
 */
using System;
using System.Windows;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaMeasurementUnits
{
  //===========================================================================
  //===========================================================================

  public class MuReferenceSegment : ItemClass<UInt16>
  {
    public MuReferenceSegment()
    {
    }

    public MuReferenceSegment(UInt16 value)
    {
      BoundValue = value;
    }
  }
}
