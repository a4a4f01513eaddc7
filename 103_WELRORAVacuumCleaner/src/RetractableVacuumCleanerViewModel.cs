/*
 * Declares RetractableVacuumCleanerViewModel, a class that holds no members or state.
 */
namespace WELRORA.VacuumCleaner
{
    public class RetractableVacuumCleanerViewModel
    {
    }
}
