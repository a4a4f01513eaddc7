namespace AutomationModel.Matrices
{
    /// <summary>
    /// The order in which the cells of a matrix are visited (see <see cref="MatrixPathCalculator"/>):
    /// the first eight snake through the matrix from a start corner, the last four wrap around.
    /// </summary>
    public enum TypePathSorter
    {
        TopLeftToRight,
        TopRightToLeft,
        TopLeftDown,
        TopRightDown,
        BottomLeftToRight,
        BottomRightToLeft,
        BottomLeftUp,
        BottomRightUp,
        TopDown,
        BottomUp,
        LeftRight,
        RightLeft
    }
}
