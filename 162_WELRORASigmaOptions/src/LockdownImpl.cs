/*
 * Models an evaluation period bound to a serial number. A due date decides whether the lockdown
 * applies and whether it has expired, and six boolean flags select how the user is reminded or
 * restricted. A DueDate of DateTime.MaxValue means no lockdown; any other date makes it effective.
 * Setting DueDate recomputes LockdownMessage, which ShowMessageBox later displays. For XML,
 * WriteXml packs the six flags into the BackingStore bit mask, and ReadXml unpacks them only after
 * the whole element is read.
 */
using System;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

using static System.Math;
using static System.TimeSpan;


namespace WELRORA.SigmaOptions
{
  /// <summary>
  /// Option for implementing a test and evaluation period.
  /// </summary>
  public sealed class LockdownImpl : SimpleINotifyPropertyChangedImplementation, ILockdown, IXmlSerializable,
                                     IEquatable<LockdownImpl>
  {
    /// <summary>
    /// Name of XML root element when serializing this instance
    /// </summary>
    public const string RootElementName = "Lockdown";

    private string _serialNumber;

    /// <summary>
    /// Starts at DateTime.MinValue, so a new instance counts as effective and expired until DueDate
    /// is assigned.
    /// </summary>
    private DateTime _dueDate;

    private bool _indicateDueDateInTitle;

    private bool _indicateDueDateWithPopupEachTimePCStarts;

    private bool _nagAddError;

    private bool _nagWithPopupEachMeasurement;

    private bool _nagWithMarksOnReports;

    private bool _inhibitTesting;

    /// <summary>
    /// Packed form of the six flags, using bits 0x01 to 0x20 as laid out in ReadBackingStore and
    /// WriteBackingStore. It is refreshed by those two methods and by DeepCopy, not by the flag
    /// setters.
    /// </summary>
    private uint BackingStore;

    private string _lockdownMessage;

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

    public DateTime DueDate
    {
      set
      {
        if (_dueDate != value)
        {
          _dueDate = value;
          OnPropertyChanged();
          // LockdownEffective is derived from DueDate, so its change is announced here as well.
          OnPropertyChanged(nameof(LockdownEffective));

          // The message is computed only when the due date changes, so its day count reflects the
          // clock at that moment and not at display time.
          UpdateLockdownMessage();
        }
      }

      get => _dueDate;
    }

    public bool LockdownEffective
    {
      get
      {
        // DateTime.MaxValue marks an unlimited licence; every other value, including the default
        // DateTime.MinValue, enables the lockdown.
        if (DueDate == DateTime.MaxValue)
        {
          return false;
        }

        return true;
      }
    }

    public bool HasExpired
    {
      get
      {
        if (!LockdownEffective)
        {
          return false;
        }

        // A clock reported as set back counts as expired at once, even before the due date.
        if (Utils.TimeHasBeenSetBack())
        {
          return true;
        }

        // TimeSpan.Days truncates toward zero, so at least one whole day must remain. Example: due
        // in 36 hours gives Days 1 and not expired, and due in 20 hours gives Days 0 and expired.
        // A past due date gives zero or a negative count and is also expired.
        if ((DueDate - DateTime.Now).Days > 0)
        {
          return false;
        }

        return true;
      }
    }

    public bool IndicateDueDateInTitle
    {
      set
      {
        if (_indicateDueDateInTitle != value)
        {
          _indicateDueDateInTitle = value;
          OnPropertyChanged();
        }
      }

      get => _indicateDueDateInTitle;
    }

    public bool IndicateDueDateWithPopupEachTimePCStarts
    {
      set
      {
        if (_indicateDueDateWithPopupEachTimePCStarts != value)
        {
          _indicateDueDateWithPopupEachTimePCStarts = value;
          OnPropertyChanged();
        }
      }

      get => _indicateDueDateWithPopupEachTimePCStarts;
    }

    public bool NagAddError
    {
      set
      {
        if (_nagAddError != value)
        {
          _nagAddError = value;
          OnPropertyChanged();
        }
      }

      get => _nagAddError;
    }

    public bool NagWithPopupEachMeasurement
    {
      set
      {
        if (_nagWithPopupEachMeasurement != value)
        {
          _nagWithPopupEachMeasurement = value;
          OnPropertyChanged();
        }
      }

      get => _nagWithPopupEachMeasurement;
    }

    public bool NagWithMarksOnReports
    {
      set
      {
        if (_nagWithMarksOnReports != value)
        {
          _nagWithMarksOnReports = value;
          OnPropertyChanged();
        }
      }

      get => _nagWithMarksOnReports;
    }

    public bool InhibitTesting
    {
      set
      {
        if (_inhibitTesting != value)
        {
          _inhibitTesting = value;
          OnPropertyChanged();
        }
      }

      get => _inhibitTesting;
    }

    public string LockdownMessage
    {
      set
      {
        if (_lockdownMessage != value)
        {
          _lockdownMessage = value;
          OnPropertyChanged();
        }
      }

      get => _lockdownMessage;
    }

    public void DeepCopy(LockdownImpl other)
    {
      if (SerialNumber == null)
      {
        SerialNumber = other.SerialNumber;
      }

      // Copies the due date, which recomputes the message, and copies the packed mask. The serial
      // number is taken over only when this instance has none.
      DueDate = other.DueDate;
      BackingStore = other.BackingStore;
    }

    /// <summary>
    /// Get an UIElement for Lockdown
    /// </summary>
    /// <param name="edit"></param>
    /// <returns></returns>
    public UIElement GetUIElementFunctionality(bool edit)
    {
      return new UserControlLockdown(edit) {DataContext = this};
    }

    private void UpdateLockdownMessage()
    {
      if (!LockdownEffective)
      {
        LockdownMessage = null;
        return;
      }

      // Days is truncated toward zero here as well. Example: a due date 3.5 days ago gives -3,
      // printed as 3 through Abs in the expired message, and a due date in 10.5 days gives 10.
      var timeSpan = DueDate - DateTime.Now;

      if (HasExpired)
      {
        LockdownMessage = string.Format(Resources.F1_Evaluation_period_has_ended_x_days_ago, Abs(timeSpan.Days));
        return;
      }

      LockdownMessage = string.Format(Resources.F1_Evaluation_period_ends_in_x_days, timeSpan.Days);
    }

    /// <summary>
    /// Shows the current LockdownMessage when the lockdown applies, and with onlyIfExpired set it
    /// stays silent until HasExpired is true. Nothing is shown when the message is null, which is
    /// the case while DueDate still holds its initial value.
    /// </summary>
    public void ShowMessageBox(Window owner, bool onlyIfExpired)
    {
      if (LockdownEffective)
      {
        if (onlyIfExpired)
        {
          if (!HasExpired)
          {
            return;
          }
        }

        if (LockdownMessage != null)
        {
          Utils.MessageBoxImpl.MessageBoxShow(owner, LockdownMessage, MessageBoxButton.OK, MessageBoxImage.Exclamation,
                                              MessageBoxResult.OK);
        }
      }
    }

    private void ReadBackingStore()
    {
      // Bit layout: 0x01 title, 0x02 popup at PC start, 0x04 add error, 0x08 popup each
      // measurement, 0x10 marks on reports and 0x20 inhibit testing. Higher bits are ignored.
      IndicateDueDateInTitle = (BackingStore & 0x01) == 0x01;
      IndicateDueDateWithPopupEachTimePCStarts = (BackingStore & 0x02) == 0x02;
      NagAddError = (BackingStore & 0x04) == 0x04;
      NagWithPopupEachMeasurement = (BackingStore & 0x08) == 0x08;
      NagWithMarksOnReports = (BackingStore & 0x10) == 0x10;
      InhibitTesting = (BackingStore & 0x20) == 0x20;
    }

    private void WriteBackingStore()
    {
      // Builds the mask from zero, so bits not listed here are dropped. Example: CreateDefaultLite
      // gives 0x01|0x04|0x08|0x10|0x20 = 0x3D (61), CreateFullyLimited gives 0x3F (63) and
      // CreateUnlimited gives 0.
      uint backingStore = 0;

      if (IndicateDueDateInTitle)
      {
        backingStore |= 0x01;
      }

      if (IndicateDueDateWithPopupEachTimePCStarts)
      {
        backingStore |= 0x02;
      }

      if (NagAddError)
      {
        backingStore |= 0x04;
      }

      if (NagWithPopupEachMeasurement)
      {
        backingStore |= 0x08;
      }

      if (NagWithMarksOnReports)
      {
        backingStore |= 0x10;
      }

      if (InhibitTesting)
      {
        backingStore |= 0x20;
      }

      BackingStore = backingStore;
    }

    /// <summary>
    /// Generates a LockdownImpl-instance with everything turned on + evaluation period will end in about 2 month
    /// </summary>
    /// <returns>The generated LockdownImpl-instance</returns>
    public static LockdownImpl CreateFullyLimited()
    {
      // DueDate is assigned first in the initializer, so UpdateLockdownMessage runs and the
      // message is filled. The flags are plain property sets that do not touch BackingStore.
      return new LockdownImpl()
               {
                 DueDate = Utils.GetDateInMonthsFromNow(2),
                 IndicateDueDateInTitle = true,
                 IndicateDueDateWithPopupEachTimePCStarts = true,
                 NagAddError = true,
                 NagWithPopupEachMeasurement = true,
                 NagWithMarksOnReports = true,
                 InhibitTesting = true
               };
    }

    /// <summary>
    /// Generates a LockdownImpl-instance with everything turned on
    /// </summary>
    /// <returns>The generated LockdownImpl-instance</returns>
    public static LockdownImpl CreateDefaultLite()
    {
      // Same as CreateFullyLimited, except that no popup is shown each time the PC starts.
      return new LockdownImpl()
               {
                 DueDate = Utils.GetDateInMonthsFromNow(2),
                 IndicateDueDateInTitle = true,
                 IndicateDueDateWithPopupEachTimePCStarts = false,
                 NagAddError = true,
                 NagWithPopupEachMeasurement = true,
                 NagWithMarksOnReports = true,
                 InhibitTesting = true
               };
    }

    /// <summary>
    /// Generates a LockdownImpl-instance with nothing turned on
    /// </summary>
    /// <returns>The generated LockdownImpl-instance</returns>
    public static LockdownImpl CreateUnlimited()
    {
      // DateTime.MaxValue differs from the initial MinValue, so the setter runs and clears
      // LockdownMessage to null, leaving LockdownEffective false.
      return new LockdownImpl()
               {
                 DueDate = DateTime.MaxValue,
                 IndicateDueDateInTitle = false,
                 IndicateDueDateWithPopupEachTimePCStarts = false,
                 NagAddError = false,
                 NagWithPopupEachMeasurement = false,
                 NagWithMarksOnReports = false,
                 InhibitTesting = false
               };
    }

    #region IXmlSerializable Members

    public XmlSchema GetSchema() => null;

    public void ReadXml(XmlReader reader)
    {
      // Reads nodes until the first end tag the loop reaches. Element names other than the three
      // below set nothing, missing ones leave current values, and a malformed date or number
      // throws from its parse call.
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
              case "DueDate":
                // Parsing the "o" string with RoundtripKind restores the DateTimeKind written by
                // WriteXml, and assigning through the property also recomputes LockdownMessage.
                DueDate = DateTime.Parse(reader.ReadString(), null, System.Globalization.DateTimeStyles.RoundtripKind);
                break;
              case "BackingStore":
                BackingStore = uint.Parse(reader.ReadString());
                break;
            }

            break;
          }
          case XmlNodeType.EndElement:
          {
            reader.ReadEndElement();

            // Flags are unpacked only after the closing tag, so BackingStore may appear anywhere
            // among the children. If it was missing, the current mask, zero on a new instance,
            // decides every flag.
            ReadBackingStore();

            return;
          }
        }
      }
    }

    public void WriteXml(XmlWriter writer)
    {
      if (string.IsNullOrEmpty(SerialNumber))
      {
        throw new OptionsException($"A '{GetType().Name}' should have a serial number");
      }

      // Packing must come first, because the flag setters do not update BackingStore and only this
      // call brings the written mask in line with the flags.
      WriteBackingStore();

      writer.WriteElementString("SerialNumber", SerialNumber);
      writer.WriteElementString("DueDate", DueDate.ToString("o"));
      writer.WriteElementString("BackingStore", BackingStore.ToString());
    }

    #endregion

    #region IEquatable Members

    /// <summary>
    /// Compares the serial number, the due date, each flag and also the packed mask.
    /// </summary>
    public bool Equals(LockdownImpl other)
    {
      if (SerialNumber != other.SerialNumber)
      {
        return false;
      }

      if (DueDate != other.DueDate)
      {
        return false;
      }

      if (IndicateDueDateInTitle != other.IndicateDueDateInTitle)
      {
        return false;
      }

      if (IndicateDueDateWithPopupEachTimePCStarts != other.IndicateDueDateWithPopupEachTimePCStarts)
      {
        return false;
      }

      if (NagAddError != other.NagAddError)
      {
        return false;
      }

      if (NagWithPopupEachMeasurement != other.NagWithPopupEachMeasurement)
      {
        return false;
      }

      if (NagWithMarksOnReports != other.NagWithMarksOnReports)
      {
        return false;
      }

      if (InhibitTesting != other.InhibitTesting)
      {
        return false;
      }

      if (BackingStore != other.BackingStore)
      {
        return false;
      }

      return true;
    }

    public override bool Equals(object other)
    {
      if (!(other is LockdownImpl))
      {
        return false;
      }

      return Equals((LockdownImpl) other);
    }

    public override int GetHashCode()
    {
      // ReSharper disable once NonReadonlyMemberInGetHashCode
      var hash = DueDate.GetHashCode();

      // A null serial number contributes nothing to the hash.
      if (SerialNumber != null)
      {
        hash ^= SerialNumber.GetHashCode();
      }

      hash ^= DueDate.GetHashCode();
      hash ^= IndicateDueDateInTitle.GetHashCode();
      hash ^= IndicateDueDateWithPopupEachTimePCStarts.GetHashCode();
      hash ^= NagAddError.GetHashCode();
      hash ^= NagWithPopupEachMeasurement.GetHashCode();
      hash ^= NagWithMarksOnReports.GetHashCode();
      hash ^= InhibitTesting.GetHashCode();
      hash ^= BackingStore.GetHashCode();

      return hash;
    }

    #endregion

    #region ToString Members

    public override string ToString()
    {
      var sb = new StringBuilder();

      // Builds one line of name = value pairs separated by semicolons, with the due date formatted
      // through Utils.FormatDateTime.
      sb.Append("SerialNumber = '" + SerialNumber + "';");

      sb.Append("DueDate = " + Utils.FormatDateTime(DueDate) + ";");
      sb.Append(string.Format("{0} = {1};", "IndicateDueDateInTitle", IndicateDueDateInTitle));
      sb.Append(string.Format("{0} = {1};", "IndicateDueDateWithPopupEachTimePCStarts",
                              IndicateDueDateWithPopupEachTimePCStarts));
      sb.Append(string.Format("{0} = {1};", "NagAddError", NagAddError));
      sb.Append(string.Format("{0} = {1};", "NagWithPopupEachMeasurement", NagWithPopupEachMeasurement));
      sb.Append(string.Format("{0} = {1}", "InhibitTesting", InhibitTesting));

      return sb.ToString();
    }
    #endregion
  }
}
