/*
 * Automation step with no parameters that asks the tester to clear its lower limit when executed.
 */
namespace AutomationModel
{
  using System.Windows;
  using System.Xml.Serialization;

  /// <summary>
  /// An automation entry indicating to clear the lower limit
  /// </summary>
  [System.Serializable]
  public class ClearLowerLimitEntry : AutomationEntry
  {
    [System.Xml.Serialization.XmlIgnore]
    public override string TypeName => Resources.Clear_lower_limit;

    [System.Xml.Serialization.XmlIgnore]
    public bool SupportEditAction
    {
      get { return true; }
    }

    public ClearLowerLimitEntry()
    {
      CommandType = 4;
    }
    public override void Execute(bool safeZHeight = true)
    {
      // The safeZHeight argument is not used.
      this.GetTester().ClearLowerLimit();
    }

    public override UIElement GetEditControl()
    {
      // A null control means there is nothing to edit.
      return null;
    }
    public override string ToString()
    {
      return "Clear lower limit entry, no parameters required";
    }
  }
}
