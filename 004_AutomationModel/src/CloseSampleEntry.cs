namespace AutomationModel
{
  using System;
  using System.Windows;
  using System.Xml.Serialization;
  using AutomationModel.Services;
  using WELRORA.CondorSigma;
  using WELRORA.SigmaInterfaces;

  /// <summary>
  /// An automation entry indicating to close the current sample
  /// </summary>
  [Serializable]
  public class CloseSampleEntry : AutomationEntryWithSampleDefinition
  {
    [XmlIgnore]
    public override string TypeName => Resources.Close_sample;

    public CloseSampleEntry() : base()
    {
      CommandType = 6;
    }

    /// <summary>
    /// Order matters: picture run, then grading run, then closing the sample, then resetting the
    /// numbers.
    /// </summary>
    public override void Execute(bool safeZHeight = true)
    {
      RunSettings runsettings = GetActiveRunSettings();
      ITester tester = GetTester();
      SampleDefinition closeDefinition = this.GetSampleDefinition();
      if (closeDefinition != null)
      {
        // execute picture run on the current loaded sample
        if (closeDefinition.PerformPictureRunWhenClosed)
        {
          TesterServices.WrapAroundMachineBusy(tester, () => runsettings.BaseControl.PictureRun(closeDefinition.SampleNr, runsettings.CameraPosition));
        }

        GradingRunSettings gs = closeDefinition.GradingRunForAutomation;
        // execute the grading run if needed.
        if (closeDefinition.PerformAutoGradingWhenClosed && gs != null)
        {
          // we are cleaning up ourselves after all sample definitions are closed.
          gs.CloseSampleWhenReady = false;
          gs.SafeZHeight = runsettings.SafeZHeight;
          if (closeDefinition.PerformPictureRunWhenClosed)
          {
            // After a picture run the grading run stays at the picture stage position instead of
            // moving to the test position with offset.
            gs.MoveToTestPositionWithOffset = false;
            gs.GradingRunStagePosition = StagePosition.Picture;
          }
          TesterServices.WrapAroundMachineBusy(tester, () => runsettings.BaseControl.PerformGradingRun(closeDefinition.SampleNr, gs));
        }

        // A sample number of 0 means no sample is open, so closing is skipped.
        if (closeDefinition.SampleNr > 0)
        {
          runsettings.BaseControl.CloseCurrentSample(closeDefinition.SampleNr);
        }

        closeDefinition.SampleNr = 0; // This property is used at case sensitive run.
        closeDefinition.LastSequenceNr = 0; // This property is used at case sensitive run.
      }
    }

    public override UIElement GetEditControl()
    {
      return new UserControlDefinitionChoices(this, GetChoices());
    }

    public override string ToString()
    {
      // Throws if DefinitionNr holds a number missing from the choices.
      return string.Format("Close sample entry, Definition name: {0}", DefinitionNr.HasValue ? GetChoices()[DefinitionNr.Value] : null);
    }
  }
}
