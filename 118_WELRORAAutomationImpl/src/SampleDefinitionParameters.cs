/*
 * Holds the sample-definition settings of an automation command: the definition number, whether a
 * picture run and automatic grading follow closing, and a GradingRunSettings object. Setters raise
 * change notifications only on a real change. ReadXml and WriteXml convert these values to and
 * from an element named after the runtime type, and the nested grading settings use their own
 * reader and writer. Equals gives value equality on the number and the two flags.
 */
using System;
using System.Xml;
using WELRORA.CondorSigma;

namespace WELRORA.AutomationImpl {
  public class SampleDefinitionParameters : BaseAutomationCommandParameters, IAutomationCommandParameters, ISampleDefinitionParameters, IEquatable<SampleDefinitionParameters> {
    private int _sampleDefinitionNr;
    private bool _performAutoGradingWhenClosed;
    private bool _performPictureRunWhenClosed;
    public int SampleDefinitionNr {
      get {
        return this._sampleDefinitionNr;
      }
      set {
        if (this._sampleDefinitionNr != value) {
          this._sampleDefinitionNr = value;
          this.OnPropertyChanged("SampleDefinitionNr");
        }
      }
    }

    public bool PerformAutoGradingWhenClosed {
      get {
        return this._performAutoGradingWhenClosed;
      }
      set {
        if (this._performAutoGradingWhenClosed != value) {
          this._performAutoGradingWhenClosed = value;
          this.OnPropertyChanged("PerformAutoGradingWhenClosed");
        }
      }
    }

    public bool PerformPictureRunWhenClosed {
      get {
        return this._performPictureRunWhenClosed;
      }
      set {
        if (this._performPictureRunWhenClosed != value) {
          this._performPictureRunWhenClosed = value;
          this.OnPropertyChanged("PerformPictureRunWhenClosed");
        }
      }
    }

    /// <summary>
    /// Auto-property with no notification; the constructor fills it, so it is not null unless a
    /// caller replaces it.
    /// </summary>
    public GradingRunSettings GradingRunForAutomation {
      get;
      set;
    }
        
    /// <summary>
    /// Creates the grading settings up front because ReadXml calls ReadXml on this object without
    /// creating one first.
    /// </summary>
    public SampleDefinitionParameters() {
        this.GradingRunForAutomation = new GradingRunSettings(true);
      }

      /// <summary>
      /// Reads node by node until the end element named GenericRootElementName from the base class;
      /// element names not listed below are ignored.
      /// </summary>
      public override void ReadXml(System.Xml.XmlReader reader) {
      while (reader.Read()) {
        switch (reader.NodeType) {
          case XmlNodeType.Element:
            switch(reader.Name)
            {
              case "SampleDefinitionNr":
                this.SampleDefinitionNr = int.Parse(reader.ReadElementString());
                break;
              // Both barcode elements go through bool.Parse, so text that is not a boolean still
              // throws even though the results are not stored.
              case "AutomaticBarcodeScan":
                bool.Parse(reader.ReadElementString());
                break;
              case "ExternalBarcodeScanner":
                bool.Parse(reader.ReadElementString());
                break;
              case "PerformPictureRunWhenClosed":
                this.PerformPictureRunWhenClosed = bool.Parse(reader.ReadElementString());
                break;
              case "PerformAutoGradingWhenClosed":
                this.PerformAutoGradingWhenClosed = bool.Parse(reader.ReadElementString());
                break;
              // The nested reader takes its content from the same reader, so the loop continues
              // after the grading block.
              case "GradingRunForAutomation":
                this.GradingRunForAutomation.ReadXml(reader);
                break;
            }

           break;
          case XmlNodeType.EndElement:
            if(reader.Name == this.GenericRootElementName)
            {
              return;
            }
            break;
          default:
            break;
        }
      }
    }

    /// <summary>
    /// The barcode values are not written, so only the number, the two flags and the grading block
    /// survive a round trip.
    /// </summary>
    public override void WriteXml(XmlWriter writer)
    {
      writer.WriteStartElement((this.GetType().Name));
      writer.WriteElementString("SampleDefinitionNr", this.SampleDefinitionNr.ToString());
      writer.WriteElementString("PerformPictureRunWhenClosed", this.PerformPictureRunWhenClosed.ToString());
      writer.WriteElementString("PerformAutoGradingWhenClosed", this.PerformAutoGradingWhenClosed.ToString());

      // The wrapper element is written here, and the settings object writes its own content inside
      // it.
      if (this.GradingRunForAutomation != null) {
        writer.WriteStartElement("GradingRunForAutomation");
        this.GradingRunForAutomation.WriteXml(writer);
        writer.WriteEndElement();
      }

      writer.WriteEndElement();
    }

    /// <summary>
    /// Grading settings are not compared, so two instances with the same number and flags count as
    /// equal; other is dereferenced directly and must not be null.
    /// </summary>
    public bool Equals(SampleDefinitionParameters other) {
      if (this.SampleDefinitionNr != other.SampleDefinitionNr) {
        return false;
      }
      if (this.PerformPictureRunWhenClosed != other.PerformPictureRunWhenClosed) {
        return false;
      }
      if (this.PerformAutoGradingWhenClosed != other.PerformAutoGradingWhenClosed) {
        return false;
      }
      return true;
    }
  }
}
