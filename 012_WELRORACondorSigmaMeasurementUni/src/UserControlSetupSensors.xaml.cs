/*
 * Lets the operator assign configuration files from one directory to the MU's sensor slots and
 * write them to the sensors. The constructor lists the files and builds one row per non-null
 * assembly, recording its slot index and the sensor's current serial number and date. Buttons set
 * a row's file or stamp its date. Programming walks every row that has a file. For each one it
 * reads the bytes, overwrites the serial number and date with the row's values, stores the result
 * in the MU slot and reloads the in-memory assembly from the same bytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CondorSigmaMeasurementUnits {
	/// <summary>
	/// Interaction logic for UserControlSetupSensors.xaml
	/// </summary>
	public partial class UserControlSetupSensors : UserControlNotifyPropertyChanged {
		/// <summary>
		/// Set only by the parameterized constructor; the parameterless one leaves it null.
		/// </summary>
		MU mu;

		List<string> _configurationFileNames;

		public List<string> ConfigurationFileNames {
			get { return _configurationFileNames; }
			set {
				if (!ReferenceEquals(_configurationFileNames, value)) {
					_configurationFileNames = value;
					OnPropertyChanged("ConfigurationFileNames");
				}
			}
		}

		string _selectedConfigurationFileName;

		public string SelectedConfigurationFileName {
			get { return _selectedConfigurationFileName; }
			set {
				if (_selectedConfigurationFileName != value) {
					_selectedConfigurationFileName = value;
					OnPropertyChanged("SelectedConfigurationFileName");
				}
			}
		}

		SensorAndAssignedFile _selectedSensorAndAssignedFile;

		public SensorAndAssignedFile SelectedSensorAndAssignedFile {
			get { return _selectedSensorAndAssignedFile; }
			set {
				if (!ReferenceEquals(_selectedSensorAndAssignedFile, value)) {
					_selectedSensorAndAssignedFile = value;
					OnPropertyChanged("SelectedSensorAndAssignedFile");
				}
			}
		}

		List<SensorAndAssignedFile> _sensorsAndAssignedFiles;

		public List<SensorAndAssignedFile> SensorsAndAssignedFiles {
			get { return _sensorsAndAssignedFiles; }
			set {
				if (!ReferenceEquals(_sensorsAndAssignedFiles, value)) {
					_sensorsAndAssignedFiles = value;
					OnPropertyChanged("SensorsAndAssignedFiles");
				}
			}
		}

		public UserControlSetupSensors() {
			InitializeComponent();
		}

		public UserControlSetupSensors(MU mu, string sensorDirectory) : this() {
			this.mu = mu;
			// Lists full paths of files in the top directory only; these paths are later read
			// directly when programming.
			ConfigurationFileNames = Directory.GetFiles(sensorDirectory).ToList();
			SensorsAndAssignedFiles = new List<SensorAndAssignedFile>();
			SensorAssembly[] sensorAssemblies = mu.SensorAssemblies;


			// The loop index is kept as SensorNumber so each row maps to its MU slot even when
			// null slots are skipped; for example, slots [A, null, C] give rows 0 and 2.
			for (var idx = 0; idx < sensorAssemblies.Length; idx++) {
				SensorAssembly sensorAssembly = sensorAssemblies[idx];
				if (sensorAssembly != null) {
					ISensor sensor = sensorAssembly.Sensor;
					if (sensor != null) {
						SensorsAndAssignedFiles.Add(new SensorAndAssignedFile { SensorNumber = idx, SensorAssembly = sensorAssemblies[idx], SerialNumber = sensor.SerialNumber, SensorManufacturingDate = sensor.ManufacturingDate });
					}
					else {
						// A row without a sensor keeps a null serial and a default date, and
						// programming writes those values into the file's sensor.
						SensorsAndAssignedFiles.Add(new SensorAndAssignedFile { SensorNumber = idx, SensorAssembly = sensorAssemblies[idx] });
					}
				}
			}
		}

		/// <summary>
		/// Round-trips the bytes through SensorAssembly: it parses them, replaces the serial number
		/// and date, and re-serializes. If the file has no sensor, the bytes are re-serialized
		/// without changes.
		/// </summary>
		static byte[] ChangeSerialNumberOfSensorInByteArray(byte[] bytes, string serialNumber, DateTime manufacturingDate) {
			var sensorAssembly = new SensorAssembly();
			sensorAssembly.ReadXml(bytes);
			var sensor = sensorAssembly.Sensor;
			if (sensor != null) {
				sensor.SerialNumber = serialNumber;
				sensor.ManufacturingDate = manufacturingDate;
			}
			return sensorAssembly.GetConfigAsBytes();
		}

		void btnAddFileToSensorAndFile_Click(object sender, RoutedEventArgs e) {
			this.OperatorLogSend();
			try {
				SelectedSensorAndAssignedFile.AssignedFile = SelectedConfigurationFileName;
			}
			catch (Exception exc) {
				exc.HandleException();
			}
		}

		void btnProgrammAllSensors_Click(object sender, RoutedEventArgs e) {
			this.OperatorLogSend();
			var wndProgressMeter = new WindowModalPleaseWait(Window.GetWindow(this));

			wndProgressMeter.doAction(() => {
				try {
					foreach (var sensorAndAssignedFile in SensorsAndAssignedFiles) {
						// Rows with no assigned file are skipped.
						if (sensorAndAssignedFile != null && !string.IsNullOrEmpty(sensorAndAssignedFile.AssignedFile)) {
							Trace.WriteLine(string.Format("Store '{0}' into sensor nr {1} of [1..6]", sensorAndAssignedFile.AssignedFile, sensorAndAssignedFile.SensorNumber));
							var configAsBytes = File.ReadAllBytes(sensorAndAssignedFile.AssignedFile);
							// Replaces the file's identity with the row's values, so a file taken
							// from another sensor keeps the target sensor's serial number and
							// date.
							configAsBytes = ChangeSerialNumberOfSensorInByteArray(configAsBytes, sensorAndAssignedFile.SerialNumber, sensorAndAssignedFile.SensorManufacturingDate);

							// Stores to the device first, then updates the in-memory assembly from
							// the same bytes so the two stay in step.
							mu.StoreSensorConfiguration(configAsBytes, sensorAndAssignedFile.SensorNumber);
							if (sensorAndAssignedFile.SensorAssembly != null)
								sensorAndAssignedFile.SensorAssembly.SetConfigFromBytes(configAsBytes);
						}
					}

					Utils.ReportProgress("Configuration of all sensors stored");
				}
				catch (Exception exc) {
					Utils.HandleException(exc);
				}
			});
		}

		void btnManufacturingDate_Click(object sender, RoutedEventArgs e) {
			this.OperatorLogSend();
			try {
				// Stamps the current local time on the row only; it reaches the sensor when all
				// sensors are programmed.
				SelectedSensorAndAssignedFile.SensorManufacturingDate = DateTime.Now;
			}
			catch (Exception exc) {
				Utils.HandleException(exc);
			}
		}
	}
}
