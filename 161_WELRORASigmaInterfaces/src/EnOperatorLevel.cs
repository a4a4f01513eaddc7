namespace WELRORA.SigmaInterfaces
{
    using WELRORA.UtilsManaged;
    using System.ComponentModel;

    /// <summary>
    /// Defines the Operator level.
    /// </summary>
    [TypeConverter(typeof(CustomEnumTypeConverter<EnOperatorLevel>))]
    public enum EnOperatorLevel
    {
        /// <summary>The specified operator level is none, i.e. it is not logged in</summary>
        None,
        /// <summary>The specified operator level is operator</summary>
        Operator,
        /// <summary>The specified operator level is supervisor</summary>
        Supervisor,
        /// <summary>The specified operator level is engineer</summary>
        Engineer,
        /// <summary>The specified operator level is "WELRORA service engineer"</summary>
        [Description(description: "WELRORA service")]
        ServiceEngineerWelrora,
        /// <summary>The specified operator level is "WELRORA developer"</summary>
        [Description(description: "WELRORA developer")]
        DeveloperWelrora = 6,
        /// <summary>The specified operator level is debug and shall not be used or only during test/debug sessions</summary>
        Debug,
    }

}
