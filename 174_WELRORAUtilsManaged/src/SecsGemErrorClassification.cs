namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The kind of an error as the SECS/GEM host is told of it: the alarm an error sets and
    /// clears (its number is the alarm id, its name the alarm text).
    /// </summary>
    public enum SecsGemErrorClassification
    {
        ApplicationError,
        EquipmentState,
        EquipmentUnavailable,
        EquipmentNotInitialized,
        MapDataError,
    }
}
