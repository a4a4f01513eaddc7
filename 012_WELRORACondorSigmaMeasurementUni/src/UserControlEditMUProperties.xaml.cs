/*
 * Edits the properties of one measurement unit (mu) and lays out one panel for each of its sensor
 * assemblies. The constructor stores the services that those panels need and makes the mu the data
 * context. It also connects the config control for loading and saving XML EEPROM dumps. The
 * assembly grid is rebuilt from scratch at construction, on every Loaded event and whenever that
 * config control reports a change. Unloading the control tells the mu that parameters of its
 * active sensor may have changed.
 */
namespace WELRORA.CondorSigmaMeasurementUnits
{
	#region Using directives

	using System;
	using System.Windows;
	using System.Windows.Controls;
	using WELRORA.ImageStoreImpl;
	using WELRORA.Wpf.ControlLibrary;
	using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;
	using WELRORA.SigmaInterfaces;
	using WELRORA.CondorSigma;
	using WELRORA.SharedClasses;
	using WELRORA.SensorAssemblies;
	using System.Windows.Media;
    #endregion

    /// <summary>
    /// Interaction logic for UserControlEditMUProperties.xaml
    /// </summary>
    public partial class UserControlEditMUProperties : UserControl
	{
		#region Dependency properties: UserRightsEvaluatorProperty
		public IUserRightsEvaluator UserRightsEvaluator
		{
			get 
			{
				return (IUserRightsEvaluator)GetValue(UserRightsEvaluatorProperty);
			}
			set 
			{
				SetValue(UserRightsEvaluatorProperty, value);
			}
		}

		/// <summary>
		/// Defaults to null; AddSensorAssemblies passes the current value on to every assembly
		/// panel.
		/// </summary>
		public static readonly DependencyProperty UserRightsEvaluatorProperty = DependencyProperty.Register("UserRightsEvaluator", typeof(IUserRightsEvaluator), typeof(UserControlEditMUProperties), new FrameworkPropertyMetadata(null));
		#endregion
		#region Fields
        internal static readonly System.Windows.Media.Color PELVILIA_Dark_Red_Color = System.Windows.Media.Color.FromRgb(0x57, 0x14, 0x19);  // Dark Red (WELRORA signet)
	    internal static readonly System.Windows.Media.Brush PELVILIA_Dark_Red = new SolidColorBrush(PELVILIA_Dark_Red_Color);
        /// <summary>
        /// Refers to the same brush instance as PELVILIA_Dark_Red.
        /// </summary>
        internal static readonly System.Windows.Media.Brush SelectedSensorBrush = PELVILIA_Dark_Red;
	    private readonly MU mu;
        private readonly ISensorController sensorController;
        private readonly IForceReader forceReader;
        private readonly IApplyLoadProvider applyLoadProvider;
        private readonly IMachineParametersSensorsWithFilters machineParametersSensorsWithFilters;
		#endregion
		#region Constructors
        /// <summary>
        /// Dummy constructor for InitializeComponent to fix design time problem
        /// </summary>
        public UserControlEditMUProperties()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Main constructor
        /// </summary>
		public UserControlEditMUProperties(
			MU mu,
			ImageStoreImpl imageStore,
            ISensorController sensorController,
            IForceReader forceReader,
            IApplyLoadProvider applyLoadProvider,
            IUserRightsEvaluator userRightsEvaluator,
            IMachineParametersSensorsWithFilters machineParametersSensorsWithFilters)
		{
			this.mu = mu;
            this.sensorController = sensorController;
            this.forceReader = forceReader;
            this.applyLoadProvider = applyLoadProvider;
			this.DataContext = mu;
			// Set before AddSensorAssemblies runs below, so the first panels already receive the
			// evaluator.
			UserRightsEvaluator = userRightsEvaluator;
            this.machineParametersSensorsWithFilters = machineParametersSensorsWithFilters;
			// initialize
			InitializeComponent();
			// The ref argument needs an assignable variable of the interface type, so the mu is
			// first put into this local.
			IXmlSerializableConfiguration config = mu;
            userControlProgramRmuConfig.SetObjectAndStore(
				ref config, 
				ref imageStore, 
				"XML EEProm dump file (*.xml)|*.xml",
				Utils.BaseDir);
            // After a config change the grid is rebuilt, so the panels reflect the newly loaded
            // assemblies.
            userControlProgramRmuConfig.ConfigHasChanged += new EventHandler<ConfigHasChangedEventArgs>(userControlProgramRmuConfig_ConfigHasChanged);
            AddSensorAssemblies();
            this.Loaded += (s, e) =>
            {
                try
                {
                    // Rebuilding on every load picks up assemblies that changed while the control
                    // was not shown; the Clear at the start of AddSensorAssemblies prevents
                    // duplicate panels.
                    AddSensorAssemblies();
                }
                #region catches all exceptions
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
                #endregion
            };
	        Unloaded += UserControlEditRMUProperties_Unloaded;
		}

        void UserControlEditRMUProperties_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Called each time the control leaves the visual tree, so the mu can re-read
                // whatever was edited here.
                this.mu.ParametersOfActiveSensorMayHaveChanged();
            }
            #region catches all exceptions
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            #endregion
        }
        #endregion
		#region Private and protected functions
		/// <summary>
		/// Fills a three-column grid in array order, one bordered GroupBox per entry. If the array
		/// is null, the grid is left empty.
		/// </summary>
		private void AddSensorAssemblies()
		{
			// clear grid
			placeHolderSensorAssemblies.Children.Clear();
			// fill the grid
			SensorAssembly[] sensorAssemblies = mu.SensorAssemblies;
			if (sensorAssemblies != null)
			{
				int row = 0;
				int col = 0;
				// Counts every entry, null ones included, so the 1-based header and the image
				// store index always match the array position.
				int i = 0;
				foreach (SensorAssembly sa in sensorAssemblies)
				{
                    // position to place inside grid
                    var gb = new GroupBox()
                             {
								 Header = (1+i).ToString(),
                             };
			        // A null entry still gets a headed, empty box and takes up a grid cell.
			        if (sa != null)      // no failure in json file
			        {
                        var imageStoreForSensorAssembly = mu.GetImageStoreForSensorAssembly(i);
                        bool isActive = false;
                        // With no active assembly, no panel is marked active.
                        if (mu.ActiveSensorAssembly != null)
                        {
                            // Reference comparison, so only the very instance held as
                            // ActiveSensorAssembly counts as active.
                            isActive = sa == mu.ActiveSensorAssembly;
                        }
                        gb.Content = sa.GetUIElementSensorAssemblyInfo(
                                                imageStoreForSensorAssembly,
                                                sensorController, mu, forceReader,
                                                applyLoadProvider,
                                                isActive,
                                                UserRightsEvaluator, 
                                                machineParametersSensorsWithFilters);
			        }

			        var border = new Border
			                            {
			                                BorderThickness = new Thickness(4),
                                            Child = gb,
			                            };

			        // The border turns dark red while the assembly's IsSelected is true and is
			        // transparent otherwise. OneWay means the border never writes back to the
			        // assembly.
			        var bindSelected = new System.Windows.Data.Binding("IsSelected")
			                               {
			                                   Source = sa, 
                                               Converter = new UtilsManaged.BoolToValueConverter<Brush>(PELVILIA_Dark_Red, Brushes.Transparent),
			                                   Mode = System.Windows.Data.BindingMode.OneWay,
			                               };
			        border.SetBinding(Border.BorderBrushProperty, bindSelected);
			        var uie = (UIElement) border;
			        Grid.SetRow(uie, row);
			        Grid.SetColumn(uie, col);
			        col++;
			        // Wraps after three columns; for example, the entry at index 4 lands in row 1,
			        // column 1.
			        if (col >= 3)
			        {
			            col = 0;
			            row++;
			        }
			        placeHolderSensorAssemblies.Children.Add(uie);
			        i++;
				}
			}
		}
		#endregion
		#region EventHandlers: userControlProgramRmuConfig
		private void userControlProgramRmuConfig_ConfigHasChanged(object sender, ConfigHasChangedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "userControlProgramRmuConfig_ConfigHasChanged");
			AddSensorAssemblies();
		}
		#endregion
		#region EventHandlers: button
		private void btnManufacturingDateNow_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnManufacturingDateNow_Click");
			// Uses local time.
			mu.ManufacturingDate = DateTime.Now;
		}
		#endregion
		#region EventHandlers: button
		private void btnEepromConfigurationRmuDefault_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnEepromConfigurationRmuDefault_Click");
			try
			{
				// The default config is generated first and then stored, so what is persisted is
				// the freshly generated default.
				mu.GenerateDefaultConfig();
				mu.StoreConfiguration();
			}
			#region Catches exceptions
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
			#endregion
		}
		#endregion
    }
}
