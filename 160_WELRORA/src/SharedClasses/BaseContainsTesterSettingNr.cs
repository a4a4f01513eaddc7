namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Names a tester by its number in the tester settings (TSET_TesterSettingNr), e.g. a tester
    /// excluded from an automation, method or field item.
    /// </summary>
    public class BaseContainsTesterSettingNr
    {
        public int TesterSettingNr { get; set; }
    }
}
