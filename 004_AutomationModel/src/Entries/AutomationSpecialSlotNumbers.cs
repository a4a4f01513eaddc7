namespace AutomationModel.Entries
{
    /// <summary>
    /// Slot numbers of a UseLeadframeEntry that select no slot of the magazine but say where the
    /// slots come from (the choices shown by MatrixElementNrToString): -4 "Set remotely" gives the
    /// slots from the remote host, -2 "Select during run" has them chosen at run time (locally, or
    /// by the substrate map when the host is connected).
    /// </summary>
    public static class AutomationSpecialSlotNumbersDependingOnConnectionMode
    {
        public const int RemoteControlledId = -4;
        public const int SubstrateMap = -2;
    }

    /// <summary>
    /// How the magazine is indexed for the special slot numbers: -2 by the substrate map (the slots
    /// selected during the run), 0 "All" by the user (every slot of the magazine), -1 "Random" by
    /// the application (no slots taken from the substrate map).
    /// </summary>
    public static class AutomationSpecialMagazineIndexingBasedOnConnectionMode
    {
        public const int SubstrateMap = AutomationSpecialSlotNumbersDependingOnConnectionMode.SubstrateMap;
        public const int User = 0;
        public const int Application = -1;
    }
}
