namespace WELRORA.SensorAssemblies
{
    /// <summary>
    /// Values the sensor assembly screens share.
    /// </summary>
    public static class SigmaPelviliaGlobals
    {
        /// <summary>
        /// How much of an item a screen shows, from the least (DisplayLevel0: operators) to the
        /// most (DisplayLevel3: all settings); screens compare it with >=.
        /// </summary>
        public enum DisplayLevel
        {
            DisplayLevel0 = 0,
            DisplayLevel1 = 1,
            DisplayLevel2 = 2,
            DisplayLevel3 = 3,
        }
    }
}
