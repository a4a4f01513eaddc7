namespace WELRORA.SharedClasses
{
    /// <summary>
    /// A jog move of the stage asked for by a key, an arrow button or a joystick: the axis and its
    /// direction (the tester core names the same moves in three spellings).
    /// </summary>
    public enum JogMoves
    {
        None,
        X_pos, X_neg, Y_pos, Y_neg, Z_pos, Z_neg, AF_pos, AF_neg,
        XPlus, XMinus, YPlus, YMinus, ZPlus, ZMinus, AlphaPlus, AlphaMinus,
        LinearAxisXPos, LinearAxisXNeg, LinearAxisYPos, LinearAxisYNeg,
        LinearAxisZPositionUp, LinearAxisZPositionDown,
        RotationalAxisPos, RotationalAxisNeg,
    }
}
