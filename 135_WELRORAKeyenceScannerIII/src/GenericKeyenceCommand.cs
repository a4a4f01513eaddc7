namespace WELRORA.Keyence.ScannerIII
{
    using UtilsManaged45;

    /// <summary>
    /// Describes one command's expected reply shapes. The parameter counts are the number of
    /// comma-separated fields in each template.
    /// </summary>
    public class GenericKeyenceCommand : SimpleINotifyPropertyChangedImplementation
    {
        #region Constructor

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="GenericKeyenceCommand"/> is supported.
        /// </summary>
        /// <value>
        ///   <c>true</c> if supported; otherwise, <c>false</c>.
        /// </value>
        public bool Supported
        {
            get
            {
                return this._supported;
            }

            set
            {
                if (this._supported != value)
                {
                    this._supported = value;
                    this.OnPropertyChanged("Supported");
                }
            }
        }

        /// <summary>
        /// Gets the maximum wait time.
        /// </summary>
        /// <value>
        /// The maximum wait time.
        /// </value>
        public double MaxWaitTime
        {
            get
            {
                return this._maxWaitTime;
            }

            set
            {
                if (this._maxWaitTime != value)
                {
                    this._maxWaitTime = value;
                    this.OnPropertyChanged("MaxWaitTime");
                }
            }
        }

        /// <summary>
        /// Gets the error template.
        /// </summary>
        /// <value>
        /// The error template.
        /// </value>
        public string ErrorTemplate
        {
            get
            {
                return this._errorTemplate;
            }

            set
            {
                if (this._errorTemplate != value)
                {
                    this._errorTemplate = value;
                    this.OnPropertyChanged("ErrorTemplate");
                }
            }
        }

        /// <summary>
        /// Gets the error template parameter count.
        /// </summary>
        /// <value>
        /// The error template parameter count.
        /// </value>
        public int ErrorTemplateParameterCount
        {
            get
            {
                return this._errorTemplateParameterCount;
            }

            set
            {
                if (this._errorTemplateParameterCount != value)
                {
                    this._errorTemplateParameterCount = value;
                    this.OnPropertyChanged("ErrorTemplateParameterCount");
                }
            }
        }

        /// <summary>
        /// Gets the success template command.
        /// </summary>
        /// <value>
        /// The success template command.
        /// </value>
        public string SuccessTemplateCommand
        {
            get
            {
                return this._successTemplateCommand;
            }

            set
            {
                if (this._successTemplateCommand != value)
                {
                    this._successTemplateCommand = value;
                    this.OnPropertyChanged("SuccessTemplateCommand");
                }
            }
        }

        /// <summary>
        /// Gets the success template data.
        /// </summary>
        /// <value>
        /// The success template data.
        /// </value>
        public string SuccessTemplateData
        {
            get
            {
                return this._successTemplateData;
            }

            set
            {
                if (this._successTemplateData != value)
                {
                    this._successTemplateData = value;
                    this.OnPropertyChanged("SuccessTemplateData");
                }
            }
        }

        /// <summary>
        /// Gets the success template command parameter count.
        /// </summary>
        /// <value>
        /// The success template command parameter count.
        /// </value>
        public int SuccessTemplateCommandParameterCount
        {
            get
            {
                return this._successTemplateCommandParameterCount;
            }

            set
            {
                if (this._successTemplateCommandParameterCount != value)
                {
                    this._successTemplateCommandParameterCount = value;
                    this.OnPropertyChanged("SuccessTemplateCommandParameterCount");
                }
            }
        }

        /// <summary>
        /// Gets the success template data parameter count.
        /// </summary>
        /// <value>
        /// The success template data parameter count.
        /// </value>
        public int SuccessTemplateDataParameterCount
        {
            get
            {
                return this._successTemplateDataParameterCount;
            }

            set
            {
                if (this._successTemplateDataParameterCount != value)
                {
                    this._successTemplateDataParameterCount = value;
                    this.OnPropertyChanged("SuccessTemplateDataParameterCount");
                }
            }
        }

        /// <summary>
        /// Gets the keyence command enum.
        /// </summary>
        /// <value>
        /// The keyence command enum.
        /// </value>
        public KeyenceCommandEnum KeyenceCommandEnum
        {
            get
            {
                return this._keyenceCommandEnum;
            }

            set
            {
                if (this._keyenceCommandEnum != value)
                {
                    this._keyenceCommandEnum = value;
                    this.OnPropertyChanged("KeyenceCommandEnum");
                }
            }
        }

        #endregion Public Properties

        #region Private Fields

        /// <summary>
        /// Commands are assumed supported unless a model turns them off.
        /// </summary>
        private bool _supported = true;

        private double _maxWaitTime = 5;

        private string _errorTemplate;

        private int _errorTemplateParameterCount;

        private string _successTemplateCommand;

        private string _successTemplateData;

        private int _successTemplateCommandParameterCount;

        private int _successTemplateDataParameterCount;

        private KeyenceCommandEnum _keyenceCommandEnum;

        #endregion Private Fields
    }
}
