namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Colour of one stack-light segment. Stored by name in the stack-light configuration and
    /// sent to the light as its number.
    /// </summary>
    public enum SegmentColors
    {
        Unused = 0,
        Red = 1,
        Green = 2,
        Yellow = 3,
        Blue = 4,
        White = 5,
        RedBlinking = 6,
    }

    /// <summary>
    /// Operating mode of the Balluff stack light (sent to the light as its number).
    /// </summary>
    public enum tBalluffMode
    {
    }

    /// <summary>
    /// Buzzer sound of the Balluff stack light (sent to the light as its number).
    /// </summary>
    public enum tBalluffBuzzerType
    {
        Pulsed = 1,
    }

    /// <summary>
    /// Blink frequency of the Balluff stack light (sent to the light as its number).
    /// </summary>
    public enum tBalluffBlinkFrequency
    {
    }
}
