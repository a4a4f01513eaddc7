/*
 * Plain data holder pairing a Defect with a description, flags telling whether a usable and an
 * absolute position exist, and absolute and relative points.
 */
using System.Windows;

namespace WELRORA.WaferMapImportKlarf
  {
  public class DefectDisplayClass
    {
    public Defect Defect { get; set; }

    public string Description { get; set; }

    public bool MeaningFullPositionAvailable { get; set; }

    public bool AbsolutePositionsGiven { get; set; }

    public Point AbsolutePosition { get; set; }
 
    public Point RelativePosition { get; set; }
   
    }
  }
