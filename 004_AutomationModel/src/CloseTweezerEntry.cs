namespace AutomationModel
{
  using System.Windows;
  using AutomationModel.Services;
  using WELRORA.CondorSigma;
  using WELRORA.UtilsManaged;

  /// <summary>
  /// An automation entry indicating to close the tweezer to force or distance control
  /// </summary>
  [System.Serializable]
  public class CloseTweezerEntry : AutomationEntry
  {
    [System.Xml.Serialization.XmlIgnore]
    public override string TypeName => Resources.Close_tweezer;

    [System.Xml.Serialization.XmlIgnore]
    public bool SupportEditAction
    {
      get { return true; }
    }

    /// <summary>
    /// Sets force control or distance control
    /// </summary>
    private bool _forceControl = true;

    /// <summary>
    /// Gets a boolean value indicating whether the tweezer is operating with force control or distance control.
    /// </summary>
    /// <value>
    /// True, if operating with force control, false otherwise.
    /// </value>
    public bool ForceControl
    {
      get
      {
        return _forceControl;
      }

      set
      {
        if (value != this._forceControl)
        {
          this._forceControl = value;
          this.OnPropertyChanged("ForceControl");
        }
      }
    }

    private double _closingForce = 30;
    /// <summary>
    /// Gets or sets the force value used for force controlled closing.
    /// </summary>
    /// <value>
    /// The value (in mN).
    /// </value>
    public double ClosingForce
    {
      get
      {
        return _closingForce;
      }

      set
      {
        if (value != _closingForce)
        {
          _closingForce = value;
          OnPropertyChanged("ClosingForce");
        }
      }
    }

    private double _closingDistance;
    /// <summary>
    /// Gets or sets the distance value used for distance controlled closing.
    /// </summary>
    /// <value>
    /// The value (in mil).
    /// </value>
    public double ClosingDistance
    {
      get
      {
        return _closingDistance;
      }

      set
      {
        if (value != _closingDistance)
        {
          _closingDistance = value;
          OnPropertyChanged("ClosingDistance");
        }
      }
    }

    public CloseTweezerEntry() : base()
    {
      CommandType = 14;
    }

    public override UIElement GetEditControl()
    {
      return new UserControlEditTweezerCloseParameters(this);
    }

    /// <summary>
    /// Unspreads and moves the tool into position before closing the tweezer.
    /// </summary>
    public override void Execute(bool safeZHeight = true)
    {
      ITester tester = GetTester();
      TesterServices.UnSpread(tester, GetActiveRunSettings());
      this.Parent.ToolPosition();
      // Distance control closes the active tool's tweezer to ClosingDistance, holding
      // ClosingForce if it is reached on the way; force control closes by ClosingForce.
      if (!ForceControl && tester.CurrentlyActiveSensorAssembly?.Tool is IHasTweezer hasTweezer)
        tester.GetTweezer(hasTweezer)?.CloseTweezer(false, ClosingForce, ClosingDistance);
      else
        tester.CloseTweezer(ClosingForce);
    }

    public override string ToString()
    {
      var fcf = new FormatterForceToUserPreference();
      var flf = new FormatterLengthToUserPreference();
      // Force and distance are shown in the user's preferred units; ClosingForce is stored in mN
      // and ClosingDistance in mil.
      string forceEntry = string.Format("Force control, closing force is {0} {1}", fcf.Convert(ClosingForce, typeof(string), null, UnitForcePreset.Culture), UnitForcePreset.UnitInBrackets);
      string lengthEntry = string.Format("Distance control, closing distance is {0} {1}", flf.Convert(ClosingDistance, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.UnitInBrackets);
      return string.Format("Close tweezer entry, {0}", ForceControl ? forceEntry : lengthEntry);
    }
  }
}
