namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// A moving average over the values of the last timeWindow seconds, named for its trace
    /// output. The cameras keep one for their frame rate; only its construction is used so far.
    /// </summary>
    public class MovingAverageUsingTime
    {
        private readonly string name;
        private readonly double timeWindow;

        public MovingAverageUsingTime(string name, double timeWindow)
        {
            this.name = name;
            this.timeWindow = timeWindow;
        }
    }
}
