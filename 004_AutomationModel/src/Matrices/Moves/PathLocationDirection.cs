namespace AutomationModel.Matrices.Moves
{
    /// <summary>
    /// The direction in which a path moves from one cell to the next.
    /// </summary>
    public enum PathLocationDirection
    {
        Left,
        Right,
        Up,
        Down
    }
}
