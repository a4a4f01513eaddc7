namespace AutomationModel.Matrices
{
    /// <summary>
    /// A cell of a matrix: X is the column, Y the row, both zero based.
    /// Two locations with the same X and Y are equal.
    /// </summary>
    [System.Serializable]
    public class MatrixLocation
    {
        public int X { get; set; }
        public int Y { get; set; }

        public MatrixLocation()
        {
        }

        public MatrixLocation(int x, int y)
        {
            X = x;
            Y = y;
        }

        public override bool Equals(object obj)
        {
            return obj is MatrixLocation other && other.X == X && other.Y == Y;
        }

        public override int GetHashCode()
        {
            return (X * 397) ^ Y;
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }
    }
}
