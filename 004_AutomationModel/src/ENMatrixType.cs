/*
 * Distinguishes a regular matrix (0) from a leadframe matrix (1).
 */
namespace AutomationModel
{
    public enum ENMatrixType
    {
        Regular = 0,
        LeadFrame = 1
    }
}
