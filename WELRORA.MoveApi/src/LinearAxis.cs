namespace WELRORA.MoveApi
{
    /// <summary>
    /// The linear axes of the stage. The values index the tester's list of linear axes (X first);
    /// the other names are the same axes under names some callers use.
    /// </summary>
    public enum LinearAxis
    {
        LINEAR_AXIS_NONE = -1,
        X = 0,
        Y = 1,
        Z = 2,
        /// <summary>A fourth linear axis.</summary>
        WAxis = 3,

        XAxis = X,
        YAxis = Y,
        ZAxis = Z,
        LINEAR_AXIS_X = X,
        LINEAR_AXIS_Y = Y,
        LINEAR_AXIS_Z = Z,
        LX = X,
        LY = Y,
        LZ = Z,
    }
}
