namespace AutomationModel.Matrices.Moves
{
    /// <summary>
    /// The corner of the matrix where a path starts.
    /// </summary>
    public enum PathStartLocation
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
