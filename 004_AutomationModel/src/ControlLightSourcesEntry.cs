namespace AutomationModel
{
  using System.Windows;
  using System.Xml.Serialization;
  using WELRORA.CondorSigma;

  /// <summary>
  /// An automation entry indicating to control the icu power levels
  /// </summary>
  [System.Serializable]
  public class ControlLightSourcesEntry : AutomationEntry
  {
    [System.Xml.Serialization.XmlIgnore]
    public override string TypeName => Resources.Control_light_sources;

    [System.Xml.Serialization.XmlIgnore]
    public bool SupportEditAction
    {
      get { return true; }
    }
    /// <summary>
    /// Defaults to 0, so a new entry turns the lights to zero intensity until it is edited.
    /// </summary>
    private double _LightIntensity = 0;
    /// <summary>
    /// Gets or sets the intensity to be applied to the ICU Unit
    /// Usually expressed in a percentage
    /// </summary>
    public double LightIntensity
    {
      get
      {
        return _LightIntensity;
      }
      set
      {
        if (this._LightIntensity != value)
        {
          this._LightIntensity = value;
          OnPropertyChanged("LightIntensity");
        }
      }
    }

    public ControlLightSourcesEntry() : base()
    {
      CommandType = 18;
    }

    public override void Execute(bool safeZHeight = true)
    {
      ITester tester = GetTester();
      // The value is passed as is, without clamping to a range.
      tester.SetLightsIntensity(LightIntensity);
    }

    public override UIElement GetEditControl()
    {
      return new UserControlEditLightSourceParameters(this);
    }

    public override string ToString()
    {
      return string.Format("Light source entry, light intensity: {0}", LightIntensity);
    }
  }
}
