/*
 * Exposes a settable test quadrant, A or B, described as Red or Blue.
 */
namespace AutomationModel
{
    public interface IContainTestQuadrant
    {
        ENTestQuadrant TestQuadrant { get; set; }
    }
}
