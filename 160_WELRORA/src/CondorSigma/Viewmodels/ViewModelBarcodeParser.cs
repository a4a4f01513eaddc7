namespace WELRORA.CondorSigma.Viewmodels
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Windows;
	using System.Windows.Input;
	using SharedClasses;
	using SigmaInterfaces;
	using UtilsManaged45;
	using Wpf.MVVM;
	/// <summary>
	/// ViewModel for the barcodeparser in the ProcessTab
	/// </summary>
	public class ViewModelBarcodeParser : ViewModelBase, IContainsBarcode, IBarcodeHost
	{
		#region Fields
		private bool _automationParser = default;
		private string _barcode = default;
		private IBarcodeParserData _selectedBarcodeData = default;
		#endregion

		#region Properties
		/// <summary>
		/// <para>If set to false a ViewModelBarcodeParser will be created, visible and tested in the ProcessManual tab.</para>
		/// <para>If set to true the ViewModelBarcodeParser isn't visible and waits for BarcodeServices.RunAutomationBarcodeParser() to evaluate it and return the parsed string</para>
		/// </summary>
		public bool AutomationParser
		{
			get
			{
				return this._automationParser;
			}
			set
			{
				if (this._automationParser != value)
				{
					this._automationParser = value;
					this.OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// The barcode (no matter if it's from the Internal-Barcodeanner or the external Barcode-Handheld scanner.
		/// </summary>
		public string Barcode
		{
			get
			{
				return this._barcode;
			}
			set
			{
				if (this._barcode != value)
				{
					this._barcode = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// This setting is used by other SigmaUsercode and tells about the last scanned BarcodeData
		/// </summary>
		public IBarcodeParserData SelectedBarcodeData
		{
			get
			{
				return this._selectedBarcodeData;
			}
			set
			{
				// Compares by LineNr and LineInfo, not by reference. A different instance with the
				// same two values is not stored and raises no change.
				if (this._selectedBarcodeData?.LineNr != value?.LineNr || this._selectedBarcodeData?.LineInfo != value?.LineInfo)
				{
					this._selectedBarcodeData = value;
					this.OnPropertyChanged();
				}
			}
		}
		#endregion
		#region ReadOnlyProperties
		/// <summary>
		/// Returns if a Barcode-Scanner (rarely in use) is available
		/// </summary>
		public bool InternalScannerAvailable
		{
			// Read anew on every get and never notified. Returns false when no provider settings
			// exist.
			get { return BarcodeServices.GetBarcodeProviderSettings()?.BarcodeScannerAvailable ?? false; }
		}
		#endregion
		#region Commands
		/// <summary>
		/// Gets the internal barcode scan command. Command is bound to <see cref="BtnScan"/> in the <see cref="WELRORA.CondorSigma.Views.ViewWindowBarcodeParser"/> xaml.
		/// </summary>
		/// <value>
		/// The internal barcode scan command.
		/// </value>
		public ICommand InternalBarcodeScanCommand { get; private set; }

		/// <summary>
		/// Gets the internal barcode control command. Command is bound to <see cref="BtnScannerManualControl"/> in the <see cref="WELRORA.CondorSigma.Views.ViewWindowBarcodeParser"/> xaml.
		/// </summary>
		/// <value>
		/// The internal barcode control command.
		/// </value>
		public ICommand InternalBarcodeControlCommand { get; private set; }

		/// <summary>
		/// Gets the command that saves the barcode parsers of all available barcode data.
		/// </summary>
		public ICommand SaveCommand { get; private set; }

		/// <summary>
		/// Gets the command that creates a barcode parser for the given barcode data.
		/// </summary>
		public ICommand AddBarcodeParserCommand { get; private set; }

		/// <summary>
		/// Gets the command that clears the barcode parser of the given barcode data.
		/// </summary>
		public ICommand DelBarcodeParserCommand { get; private set; }
		#endregion
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ViewModelBarcodeParser"/> class.
		/// </summary>
		/// <param name="availableBarcodeData">The available barcode data - prepared for further #_user interfaces, but till now just 1 Parser will be enumerated</param>
		/// <param name="automationparser">if set to <c>true</c> a parser which is excluded from the usual process, can be called from a Recipe.</param>
		public ViewModelBarcodeParser(IEnumerable<IBarcodeParserData> availableBarcodeData, bool automationparser = false)
		{
			this.InitCommands();
			this.AutomationParser = automationparser;
			this.AvailableBarcodeData = availableBarcodeData;
			// Null or empty input leaves SelectedBarcodeData null. The sequence is enumerated by
			// Count, the loop and LastOrDefault, and again by Save, so a lazy sequence is re-run
			// each time.
			if (availableBarcodeData != null && availableBarcodeData.Count() > 0)
			{
				foreach (var item in availableBarcodeData)
				{
					// Registers this view model as the container so scans from each existing
					// parser reach it. Entries without a parser are skipped.
					item.BarcodeParser?.SetBarcodeContainer(this);
				}
				// The last entry becomes the selection.
				SelectedBarcodeData = availableBarcodeData.LastOrDefault();
			}
		}
		#endregion
		#region Methods
		public override void InitCommands()
		{
			string _debugModelName = nameof(ViewModelBarcodeParser);
			InternalBarcodeScanCommand = new AsyncRelayCommand(InternalBarcodeScan, _debugModelName + "." + nameof(InternalBarcodeScan));
			InternalBarcodeControlCommand = new RelayCommand(InternalBarcodeControl, _debugModelName + "." + nameof(InternalBarcodeControl));
			SaveCommand = new RelayCommand(Save, _debugModelName + "." + nameof(Save));

			// AddBarcodeParser() is called here and returns the delegate the command runs. A
			// command parameter that is not IBarcodeParserData does nothing.
			AddBarcodeParserCommand = new DelegateCommand(this.AddBarcodeParser(), _debugModelName + "." + nameof(AddBarcodeParser));
			DelBarcodeParserCommand = new DelegateCommand(this.DelBarcodeParser(), _debugModelName + "." + nameof(DelBarcodeParser));
		}

		private void InternalBarcodeControl()
		{
			BarcodeServices.ShowInternalBarcodeControl();
		}

		private System.Action<object> AddBarcodeParser()
		{
			return new System.Action<object>(x =>
			{
				IBarcodeParserData settings = x as IBarcodeParserData;
				if (settings == null) { return; }
				settings.CreateBarcodeParser();
				// A newly created parser must be registered here, because the constructor only
				// registered parsers that existed at that time.
				settings.BarcodeParser.SetBarcodeContainer(this);
				return;
			});
		}
		private System.Action<object> DelBarcodeParser()
		{
			return new System.Action<object>(x =>
			{
				IBarcodeParserData settings = x as IBarcodeParserData;
				if (settings == null) { return; }
				// Only the parser is cleared; the entry stays in AvailableBarcodeData.
				settings.ClearBarcodeParser();
				return;
			});
		}

		private void Save()
		{
			if (AvailableBarcodeData != null && AvailableBarcodeData.Count() > 0)
			{
				foreach (var item in AvailableBarcodeData)
				{
					item.SaveBarcodeParser();
				}
			}
		}
		/// <summary>
		/// Performs the scan of the integrated barcode-scanner
		/// </summary>
		private void InternalBarcodeScan()
		{
			// The scan result replaces Barcode. The same text as before raises no change.
			this.Barcode = BarcodeServices.InternalBarcodeScan();
		}

		/// <summary>
		/// Implementation of the <see cref="IBarcodeHost"/> interface to send a scanned barcode to this viewmodel
		/// </summary>
		/// <param name="barcode">The barcode.</param>
		public void Scanned(string barcode)
		{
			// Entry point through IBarcodeHost. Setting identical text raises no PropertyChanged,
			// so a repeated scan of the same code is not notified.
			this.Barcode = barcode;
		}
		#endregion
		#region IBarcodeHost
		/// <summary>
		/// All available IBarcodeParserData - must be <see cref="BarcodeSettings"/> class (at the moment)
		/// </summary>
		public IEnumerable<IBarcodeParserData> AvailableBarcodeData { get; set; }
		#endregion
	}
}
