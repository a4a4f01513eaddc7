using System;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

using static System.Globalization.CultureInfo;
using static WELRORA.UtilsManaged.SiUnitsBase;


namespace WELRORA.SigmaOptions
{
  /// <summary>
  /// Options related to hardware, like for example the maximum allowed force/torque.
  /// </summary>
  public sealed class FunctionalityHwImpl : SimpleINotifyPropertyChangedImplementation, IXmlSerializable,
                                            IEquatable<FunctionalityHwImpl>
  {
    /// <summary>
    /// Name of XML root element when serializing this instance
    /// </summary>
    public const string RootElementName = "FunctionalityHw";

    private string _serialNumber;
    private bool _mediumForcePackage;
    private bool _highForcePackage;

    private bool _mediumSpeedPackage;
    private bool _highSpeedPackage;

    private bool _accuracyTuningPackage;

    /// <summary>
    /// Bit set packing the package flags for XML: 0x01 medium force, 0x02 medium speed, 0x04 high
    /// speed, 0x08 accuracy tuning, 0x10 high force. It is only synced with the flags by
    /// ReadBackingStore after ReadXml and by WriteBackingStore before WriteXml, so between those
    /// calls it can differ from the properties.
    /// </summary>
    private uint _backingStore;

    /// <summary>
    /// The maximum speed provided by the external motion platform + Sigma 7 gantry.
    /// </summary>
    public double MaxSpeedExternalMotionPlatform => 0.95 /* [m/s] */;

    /// <summary>
    /// Serial number to which these options are bound to
    /// </summary>
    public string SerialNumber
    {
      get => _serialNumber;

      set
      {
        if (_serialNumber != value)
        {
          _serialNumber = value;
          OnPropertyChanged();
        }
      }
    }

    /// <summary>
    /// For medium force package
    /// </summary>
    public bool MediumForcePackage
    {
      set
      {
        if (_mediumForcePackage != value)
        {
          _mediumForcePackage = value;
          OnPropertyChanged();
        }
      }

      get => _mediumForcePackage;
    }

    /// <summary>
    /// For high force package
    /// </summary>
    public bool HighForcePackage
    {
      set
      {
        if (_highForcePackage != value)
        {
          _highForcePackage = value;
          OnPropertyChanged();
        }
      }

      get => _highForcePackage;
    }

    /// <summary>
    /// For medium speed package
    /// </summary>
    public bool MediumSpeedPackage
    {
      set
      {
        if (_mediumSpeedPackage != value)
        {
          _mediumSpeedPackage = value;
          OnPropertyChanged();
        }
      }

      get => _mediumSpeedPackage;
    }

    /// <summary>
    /// For high speed package
    /// </summary>
    public bool HighSpeedPackage
    {
      set
      {
        if (_highSpeedPackage != value)
        {
          _highSpeedPackage = value;
          OnPropertyChanged();
        }
      }

      get => _highSpeedPackage;
    }

    /// <summary>
    /// For building accurate dynamic mechanical models
    /// </summary>
    public bool AccuracyTuningPackage
    {
      set
      {
        if (_accuracyTuningPackage != value)
        {
          _accuracyTuningPackage = value;
          OnPropertyChanged();
        }
      }

      get => _accuracyTuningPackage;
    }

    /// <summary>
    /// The maximum allowed force/torque [N] over all axes
    /// </summary>
    public double MaxForceAllAxes
    {
      get
      {
        // High force is checked first, so when both force packages are set the 1000 kgf limit
        // wins. With no force package the limit falls back to 100 kgf.
        if (HighForcePackage)
        {
          return FromKiloGramForce(1000.0);
        }

        if (MediumForcePackage)
        {
          return FromKiloGramForce(200.0);
        }

        return FromKiloGramForce(100.0);
      }
    }

    /// <summary>
    /// The maximum speed [m/s] over all axes
    /// </summary>
    public double MaxSpeedAllAxes
    {
      get
      {
        // The high force package also decides the speed, ahead of the speed packages. With it set,
        // the speed is always the external platform limit of 0.95 m/s, whatever speed flags are
        // set.
        if (HighForcePackage)
        {
          return
            MaxSpeedExternalMotionPlatform; // The Sigma 7 gantry can deliver much higher speed, but we are limited by the external motion platform. See F1-39007.
        }

        if (HighSpeedPackage)
        {
          return 0.05; // According to the quote we should say 0.04 [m/s]
        }

        if (MediumSpeedPackage)
        {
          return 0.02;
        }

        return 0.01;
      }
    }

    /// <summary>
    /// Is high accuracy asked for?
    /// </summary>
    public bool HiAccuracy
    {
      get => AccuracyTuningPackage;
    }

    public uint BackingStore
    {
      set
      {
        if (_backingStore != value)
        {
          _backingStore = value;
          OnPropertyChanged();
        }
      }

      get => _backingStore;
    }

    /// <summary>
    /// Default constructor, i.e. all options are turned off
    /// </summary>
    public FunctionalityHwImpl()
    {
    }

    /// <summary>
    /// Get an UIElement for Functionality
    /// </summary>
    /// <param name="edit"></param>
    /// <returns></returns>
    public UIElement GetUIElementFunctionalityHw(bool edit)
    {
      return new UserControlFunctionalityHw(edit) {DataContext = this};
    }

    private void ReadBackingStore()
    {
      // The bit order differs from the declaration order: high force is 0x10, not 0x02. Keep these
      // masks identical to WriteBackingStore, or saved files will load with different packages.
      MediumForcePackage = (BackingStore & 0x01) == 0x01;
      HighForcePackage = (BackingStore & 0x10) == 0x10;
      MediumSpeedPackage = (BackingStore & 0x02) == 0x02;
      HighSpeedPackage = (BackingStore & 0x04) == 0x04;
      AccuracyTuningPackage = (BackingStore & 0x08) == 0x08;
    }

    private void WriteBackingStore()
    {
      // Starts from zero, so any bit with no flag behind it is dropped on save.
      uint backingStore = 0;

      if (MediumForcePackage)
      {
        backingStore |= 0x01;
      }

      if (HighForcePackage)
      {
        backingStore |= 0x10;
      }

      if (MediumSpeedPackage)
      {
        backingStore |= 0x02;
      }

      if (HighSpeedPackage)
      {
        backingStore |= 0x04;
      }

      if (AccuracyTuningPackage)
      {
        backingStore |= 0x08;
      }

      BackingStore = backingStore;
    }

    /// <summary>
    /// Generates a FunctionalityHwImpl-instance with all options disabled
    /// </summary>
    /// <returns>The generated FunctionalityHwImpl-instance</returns>
    public static FunctionalityHwImpl CreateDefaultNoOptions()
    {
      var options = new FunctionalityHwImpl();
      // Use method to make testing easier
      options.MkNoOptions();
      return options;
    }

    /// <summary>
    /// Generates a FunctionalityHwImpl-instance with all options enabled
    /// </summary>
    /// <returns>The generated FunctionalityHwImpl-instance</returns>
    public static FunctionalityHwImpl CreateDefaultAllOptions()
    {
      var options = new FunctionalityHwImpl();
      // Use method to make testing easier
      options.MkAllOptions();
      return options;
    }

    /// <summary>
    /// Not every flag is set here. Medium force plus high speed without high force gives 200 kgf
    /// and 0.05 m/s, not the platform speed.
    /// </summary>
    internal void MkAllOptions()
    {
      MediumForcePackage = true;
      HighForcePackage = false;
      MediumSpeedPackage = false;
      HighSpeedPackage = true;
      AccuracyTuningPackage = true;
    }

    internal void MkNoOptions()
    {
      MediumForcePackage = false;
      HighForcePackage = false;
      MediumSpeedPackage = false;
      HighSpeedPackage = false;
      AccuracyTuningPackage = false;
    }

    #region IXmlSerializable Members

    public XmlSchema GetSchema() => null;

    public void ReadXml(XmlReader reader)
    {
      // Reads until the first end element, which is taken to close this object. Unknown elements
      // are skipped, and a missing BackingStore leaves the current value in place.
      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
          {
            switch (reader.Name)
            {
              case "SerialNumber":
                SerialNumber = reader.ReadString();
                break;
              case "BackingStore":
                // Parses with the current culture and throws on a value that is empty, not numeric
                // or out of range.
                BackingStore = uint.Parse(reader.ReadString());
                break;
            }

            break;
          }
          case XmlNodeType.EndElement:
          {
            reader.ReadEndElement();
            // Must come after BackingStore is read, because the flag properties are derived from
            // it only here.
            ReadBackingStore();

            return;
          }
        }
      }
    }

    public void WriteXml(XmlWriter writer)
    {
      // An object with no serial number cannot be saved, because the options would not be bound to
      // any instrument.
      if (string.IsNullOrEmpty(SerialNumber))
      {
        throw new OptionsException($"A '{GetType().Name}' should have a serial number");
      }

      // Refreshes BackingStore from the flags so the file reflects the current properties. This
      // raises PropertyChanged as a side effect.
      WriteBackingStore();

      writer.WriteElementString("SerialNumber", SerialNumber);
      writer.WriteElementString("BackingStore", BackingStore.ToString());
    }

    #endregion

    #region IEquatable Members

    /// <summary>
    /// Compares the derived limits rather than the raw flags. Two flag sets that give the same
    /// force, speed and accuracy count as equal, such as high force with or without medium force. A
    /// null argument throws.
    /// </summary>
    public bool Equals(FunctionalityHwImpl other)
    {
      if (SerialNumber != other.SerialNumber)
      {
        return false;
      }

      if (MaxForceAllAxes != other.MaxForceAllAxes)
      {
        return false;
      }

      if (MaxSpeedAllAxes != other.MaxSpeedAllAxes)
      {
        return false;
      }

      if (HiAccuracy != other.HiAccuracy)
      {
        return false;
      }

      return true;
    }

    public override bool Equals(object other)
    {
      if (!(other is FunctionalityHwImpl))
      {
        return false;
      }

      return Equals((FunctionalityHwImpl) other);
    }

    public override int GetHashCode()
    {
      // ReSharper disable once NonReadonlyMemberInGetHashCode
      var hash = 0;

      if (SerialNumber != null)
      {
        hash ^= SerialNumber.GetHashCode();
      }

      // Hashes the same derived values that Equals compares, so equal objects get equal hashes.
      hash ^= MaxForceAllAxes.GetHashCode();
      hash ^= MaxSpeedAllAxes.GetHashCode();
      hash ^= HiAccuracy.GetHashCode();

      return hash;
    }

    #endregion

    #region ToString Members

    public override string ToString()
    {
      var sb = new StringBuilder();

      const string formatString = "{0,-16}: '{1}'";

      const string formatString2 = "{0,-16}: {1}";

      sb.AppendLine(string.Format(formatString, "SerialNumber", SerialNumber));
      sb.AppendLine(string.Format(InvariantCulture, "{0,-16}: {1} [N]", "MaxForceAllAxes", MaxForceAllAxes));
      sb.AppendLine(string.Format(InvariantCulture, "{0,-16}: {1} [m/s]", "MaxSpeedAllAxes", MaxSpeedAllAxes));
      sb.AppendLine(string.Format(formatString2, "HiAccuracy", HiAccuracy));

      return sb.ToString();
    }
    #endregion
  }
}
