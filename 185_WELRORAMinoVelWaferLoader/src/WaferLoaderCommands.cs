namespace WELRORA.MinoVel.WaferLoader
{
    /// <summary>
    /// The MinoVel loader's commands; a message starts with the member name, e.g. "PUT,..." or
    /// "TYPE,ACK,...". Unknown stands for a message that could not be read.
    /// </summary>
    public enum WaferLoaderCommands
    {
        Unknown,
        START,
        LOAD,
        PUT,
        PUT_COMPLETE,
        GET,
        GET_COMPLETE,
        UNLOAD,
        END,
        GETRECIPES,
        RECOVERY,
        TYPE,
        VERSION,
        BLOCK_TESTER,
        UNBLOCK_TESTER,
        SERVER_ALIVE,
        CLIENT_ALIVE,
    }
}
