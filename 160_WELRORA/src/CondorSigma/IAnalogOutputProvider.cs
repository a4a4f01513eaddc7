namespace WELRORA.CondorSigma
{
  /// <summary>
  /// The valid range of outputValue depends on which output the index selects. There is no single
  /// range for all outputs.
  /// </summary>
  public interface IAnalogOutputProvider
  {
    /// <summary>
    /// see BridgeConfig constructor for an explanation what
    /// range of values (parameter outputValue) applies to the different outputs of the bridge
    /// </summary>
    void SetGeneralPurposeOutput(int index, double outputValue);
  }
}
