namespace AutomationModel.Matrices
{
    /// <summary>
    /// A matrix whose size a <see cref="MatrixPathCalculator"/> walks.
    /// </summary>
    public interface IMatrixEntry
    {
        int NrRows { get; }
        int NrColumns { get; }
    }
}
