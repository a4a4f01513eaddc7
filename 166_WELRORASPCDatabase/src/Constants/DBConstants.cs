namespace WELRORA.SPCDatabase.Constants
{
    /// <summary>
    /// LocalDb keeps its trailing backslash so IsLocalDb matches only the instance prefix form.
    /// </summary>
    public class DBConstants
    {
        public const string ConnectionStrings = "connectionStrings";
        public const string SPCDatabaseEntities = "SPCDatabaseEntities";
        // Locale DB edition in Visual Studio 
        public const string LocalDb = @"(localdb)\";
        // completely local machine db edition, data not server hosted
        public const string DefaultDataSourceName = @".\SQLEXPRESS";
        public const string DefaultDatabaseName = "SPCDatabase";
    }
}
