namespace AutomationModel
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Entry tied to a sample definition chosen by number; lookups go through the parent container.
  /// </summary>
  public class AutomationEntryWithSampleDefinition : AutomationEntry
  {
    /// <summary>
    /// The definition nr.
    /// </summary>
    private int? _definitionNr;
    
    internal Dictionary<int, string> GetChoices()
    {
      return Parent.GetChoices();
    }

    internal SampleDefinition GetSampleDefinition()
    {
      return Parent.GetSampleDefinition(DefinitionNr);
    }

    /// <summary>
    /// Gets or sets the id of the sample definition chosen.
    /// If no definition is used or none is set, this is null.
    /// </summary>
    public int? DefinitionNr
    {
      get
      {
        return _definitionNr;
      }
      set
      {
        // Nullable.Equals treats two nulls as equal, so resetting null does not raise a change.
        if (!Nullable.Equals(_definitionNr, value))
        {
          this._definitionNr = value;
          OnPropertyChanged("DefinitionNr");
        }
      }
    }
  }
}
