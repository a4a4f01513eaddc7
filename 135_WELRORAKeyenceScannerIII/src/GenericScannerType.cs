namespace WELRORA.Keyence.ScannerIII
{
    using UtilsManaged45;

    /// <summary>
    /// Describes per-model command support and reply formats. The defaults here are shared, and the
    /// model classes override them in their constructors.
    /// </summary>
    public abstract class GenericScannerType : SimpleINotifyPropertyChangedImplementation
    {
        #region Constructors

        protected GenericScannerType()
        {
        }

        #endregion Constructors

        /// <summary>
        /// Gets the laser pointer off.
        /// </summary>
        /// <value>
        /// The laser pointer off.
        /// </value>
        public GenericKeyenceCommand LaserPointerOff { get; set; }

        /// <summary>
        /// Gets the laser pointer on.
        /// </summary>
        /// <value>
        /// The laser pointer on.
        /// </value>
        public GenericKeyenceCommand LaserPointerOn { get; set; }

        /// <summary>
        /// Gets the cancel.
        /// </summary>
        /// <value>
        /// The cancel.
        /// </value>
        public GenericKeyenceCommand Cancel { get; set; } = new GenericKeyenceCommand
        {
            KeyenceCommandEnum = KeyenceCommandEnum.CANCEL,
            SuccessTemplateCommand = "OK,CANCEL",
            SuccessTemplateCommandParameterCount = 2
        };

        /// <summary>
        /// Gets the emac.
        /// </summary>
        /// <value>
        /// The emac.
        /// </value>
        public GenericKeyenceCommand EMAC { get; set; } = new GenericKeyenceCommand
        {
            KeyenceCommandEnum = KeyenceCommandEnum.EMAC,
            ErrorTemplate = "ER,EMAC,ErrorCode",
            ErrorTemplateParameterCount = 3,
            SuccessTemplateCommand = "OK,EMAC,MacAddress",
            SuccessTemplateCommandParameterCount = 3
        };

        /// <summary>
        /// Gets the keyence.
        /// </summary>
        /// <value>
        /// The keyence.
        /// </value>
        public GenericKeyenceCommand KEYENCE { get; set; } = new GenericKeyenceCommand
        {
            KeyenceCommandEnum = KeyenceCommandEnum.KEYENCE,
            ErrorTemplate = "ER,KEYENCE,ErrorCode",
            ErrorTemplateParameterCount = 3,
            SuccessTemplateCommand = "OK,KEYENCE,ScannerFamily,Version",
            SuccessTemplateCommandParameterCount = 4
        };

        /// <summary>
        /// Gets the reset.
        /// </summary>
        /// <value>
        /// The reset.
        /// </value>
        public GenericKeyenceCommand RESET { get; set; } = new GenericKeyenceCommand
        {
            KeyenceCommandEnum = KeyenceCommandEnum.RESET
        };

        /// <summary>
        /// Gets the timing off.
        /// </summary>
        /// <value>
        /// The timing off.
        /// </value>
        public GenericKeyenceCommand TimingOff { get; set; } = new GenericKeyenceCommand
        {
            KeyenceCommandEnum = KeyenceCommandEnum.LOFF
        };

        /// <summary>
        /// Gets the timing on.
        /// </summary>
        /// <value>
        /// The timing on.
        /// </value>
        public GenericKeyenceCommand TimingOn { get; set; } = new GenericKeyenceCommand
        {
            KeyenceCommandEnum = KeyenceCommandEnum.LON
        };
    }
}
