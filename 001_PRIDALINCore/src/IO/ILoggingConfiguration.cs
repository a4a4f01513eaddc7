using System;

namespace PRIDALIN.Core.IO
{
    /// <summary>
    /// Combines the step-by-step configuration with the severity lookup, so a configurator can read
    /// back what it has set. Steps 1 to 4 describe the expected order for each module; the handler
    /// must be set in step 3 before the sink configuration can take effect on it.
    /// </summary>
    public interface ILoggingConfiguration : ILoggingSeverityProvider
    {
        /// <summary>
        /// Step 1 of configuring modules: Set the Severity for a module.
        /// </summary>
        void SetSeverity(string module, LoggingSeverity severity);

        /// <summary>
        /// Step 1 of configuring modules: Set the Severity for a module.
        /// Severity can be given in text form, from the enum LoggingSeverity.
        /// </summary>
        void SetSeverity(string module, string severity);

        /// <summary>
        /// Step 1 of configuring modules: Reset the severity for a module to
        ///  the default severity for logging or LoggingSeverity.SoftwareError if this module
        ///  does not have its own severity configured yet.
        /// </summary>
        void ResetSeverity(string module);

        /// <summary>
        /// Step 2 of configuring modules: set configuration string for the sink. 
        /// It returns if the given sink started successfully.
        /// It could fail if a file is locked by an other process the module may not have rights to create/write a file
        /// or no connection to a socket can be made.
        /// </summary>
        bool SetConfiguration(string module, string configuration);

        /// <summary>
        /// Step 3 set handler for a message category.
        /// This is not mandatory. This method may also be called
        /// to reconfigure the handler during runtime.
        /// </summary>
        void SetHandler(string module, ILoggingHandler handler);

        /// <summary>
        /// Step 4 register handler types for a newly available handler type.
        /// In order to support new message handlers so-called handler type can be registed so
        /// that implementation writers can be unknown of implementation which may be dropped-in
        /// after a project has been released. Using the handler type registration new handler
        /// types can be introduced in order to expand projects logging facilities.
        /// </summary>
        void RegisterHandler(string identifier, Type handlerType);



    }
}
