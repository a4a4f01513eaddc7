/*
 * Automation step holding two switches, heat and air. On execution it sends both to the tester's
 * heated cleaner, or writes a trace line when the tester has no heated cleaner.
 */
using System.Diagnostics;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;


namespace AutomationModel
{
  /// <summary>
  /// An automation entry indicating to control the heated cleaner.
  /// </summary>
  [System.Serializable]
  public class HeatedCleanerEntry : AutomationEntry
  {
    [XmlIgnore]
    public override string TypeName => Resources.HeatedCleaner;

    private bool _applyHeat;
    public bool ApplyHeat
    {
      get
      {
        return _applyHeat;
      }
      set
      {
        if (_applyHeat != value)
        {
          _applyHeat = value;
          OnPropertyChanged("ApplyHeat");
        }
      }
    }

    private bool _blow;
    public bool Blow
    {
      get
      {
        return _blow;
      }
      set
      {
        if (_blow != value)
        {
          _blow = value;
          OnPropertyChanged("Blow");
        }
      }
    }
    public HeatedCleanerEntry()
    {
      this.CommandType = 36;
    }

    public override void Execute(bool safeZHeightDummy)
    {
      // The tester must implement IServicesForAutomation, because this explicit cast throws
      // otherwise.
      IHeatedCleaner heatedCleaner = ((IServicesForAutomation)GetTester()).HeatedCleaner;
      if (heatedCleaner != null)
      {
        // Both switches are sent on every run, false values included, with the heater first and
        // then the air.
        heatedCleaner.ApplyHeater(this.ApplyHeat);
        heatedCleaner.ApplyAir(this.Blow);
      }
      else
      {
        Trace.WriteLine(string.Format("{0} = null", "heatedCleaner"));
      }
    }
    public override UIElement GetEditControl()
    {
      return new UserControlEditHeatedCleanerParameters { DataContext = this };
    }

    public override string ToString()
    {
      // The command number is printed instead of a type name, for example "36 entry, ApplyHeat:
      // True, Blow: False".
      return string.Format("{0} entry, {1}: {2}, {3}: {4}", CommandType, "ApplyHeat", ApplyHeat, "Blow", Blow);
    }
  }
}
