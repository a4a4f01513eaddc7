namespace WELRORA.Shapes
{
    /// <summary>
    /// The shape of a bond (surface) whose area turns a force into a pressure (tensile strength).
    /// </summary>
    public interface IShape
    {
        /// <summary>
        /// The area in m².
        /// </summary>
        double GetArea();
    }
}
