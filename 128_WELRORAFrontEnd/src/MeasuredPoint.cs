namespace WELRORA.FrontEnd
{
    /// <summary>
    /// A measured point (x, y).
    /// </summary>
    internal class MeasuredPoint<TX, TY>
    {
        public readonly TX x;
        public readonly TY y;

        public MeasuredPoint(TX x, TY y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
