/*
 * Lists the database error codes as an enum whose members after Unspecified take implicit
 * consecutive integer values.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// The error numbers of the database functions (category Database), carried by
    /// CollectedDatabaseFunctionsException.
    /// </summary>
    [ErrorCategory(ErrorCategory.Database)]
    public enum ApplicationErrorsDb
    {
        /// <summary>
        /// Only Unspecified has an explicit value. Each later member is one more than the one
        /// before it, so AutomationConversionException is 1 and VersionMismatch is 22. Inserting or
        /// reordering members would change the numbers of all members that follow.
        /// </summary>
        Unspecified = 0,
        AutomationConversionException,
        BackupFailed,
        CannotDeleteDatabase,
        CannotFindFormByName,
        CannotFindMethodByNumber,
        CannotFindUserByName,
        CannotFindUserGroupByName,
        CollectedException,
        CommandCommunicationFailed,
        ConnectionStringProblems,
        DatabaseConnectionFailed,
        DatabaseNotAvailable,
        ExecutionOfSqlScriptFailed,
        ExportAutomationProblem,
        FieldExistsMultipleTimes,
        FormNameNotPermitted,
        MultipleInstancesInDatabase,
        MustBePopulatedWithUsers,
        NoMethodTypesDefined,
        SQLServerNotRunning,
        TesterHasNoValidSerialNumber,
        VersionMismatch,
    }
}
