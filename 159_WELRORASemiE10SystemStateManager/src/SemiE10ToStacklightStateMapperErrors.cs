namespace WELRORA.SemiE10SystemStateManager
{
  using WELRORA.UtilsManaged;

/// <summary>
/// Error numbers used by <see cref="SemiE10ToStacklightStateMapperException"/>.
/// </summary>
[ErrorCategory(ErrorCategory.SemiE10ToStacklightStateMapper)]
public enum SemiE10ToStacklightStateMapperErrors
{
    /// <summary>
    /// Values are cast to int and passed to the base exception as the error number, so existing
    /// values must not be renumbered.
    /// </summary>
    Unspecified = 0,
    XmlElementNotFound = 1,
    ClassNameNotFound = 2,
    UnExpectedSituation = 3,
    DefaultsShouldBeRestored = 4,
}
}
