using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using WELRORA.UtilsManaged;
using WELRORA.Lib;
using System.Diagnostics;
using System.Globalization;

namespace WELRORA.CondorDevices
{
    // Dialog that allows to directly manipulate the ADC
    public partial class UserControlADC: UserControl, INotifyPropertyChanged
    {
        // Informs display about changes to a specfic property
        private void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Informs display about changes of datacontext values
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// filter size of adc setting
        /// </summary>
        public int filterSize
        {
            get;
            set;
        }

        /// <summary>
        /// compression factor of adc setting
        /// </summary>
        public int compressionfactor
        {
            get;
            set;
        }

        /// <summary>
        /// gain of adc according to datasheet of adc
        /// </summary>
        public int gain
        {
            get;
            set;
        }

        /// <summary>
        /// offset values directly from adc
        /// </summary>
        public int offset
        {
            get { return _offset; }
            set
            {
                // An event is raised only on an actual change, so writing the same value again
                // notifies nobody.
                if (_offset != value)
                {
                    _offset = value;
                    OnPropertyChanged("offset");
                }
            }
        }
        private int _offset = 0;

        /// <summary>
        /// AD Counts at which machine stopps wehen toolprotection is enabled.
        /// </summary>
        public int limitInAdCounts
        {
            get { return _limitInAdCounts; }
            set
            {
                if (_limitInAdCounts != value)
                {
                    _limitInAdCounts = value;
                    OnPropertyChanged("limitInAdCounts");
                }
            }
        }
        private int _limitInAdCounts;

        /// <summary>
        /// adc settings for log memory
        /// </summary>
        public byte logmem
        {
            // logmem is a byte, so the bound text box cannot hold values outside 0..255. A
            // rejected entry leaves the previous value in place.
            get;
            set;
        }

        /// <summary>
        /// adc ad6 difference voltage
        /// </summary>
        public ushort difference
        {
            // As a ushort, difference only holds 0..65535 from the text box. The same range
            // applies to overtravel.
            get;
            set;
        }

        /// <summary>
        /// adc overtravel settings
        /// </summary>
        public ushort overtravel
        {
            get;
            set;
        }

        /// <summary>
        /// chip clock setting 
        /// </summary>
        public EnChipSpecificClockFrequencyValue frequencyValue
        {
            get;
            set;
        }

        /// <summary>
        /// chip and channel selection
        /// </summary>
        public int chipnr
        {
            get;
            set;
        }

        /// <summary>
        /// chip and channel selection
        /// </summary>
        public int channelIndex
        {
            get;
            set;
        }

        /// <summary>
        /// chip work mode setting
        /// </summary>
        public enSetupRegisterChipMode modeValue
        {
            get;
            set;
        }

        /// <summary>
        /// gain setting on chip adc
        /// </summary>
        public enSetupRegisterGainValue gainValue
        {
            get;
            set;
        }

        /// <summary>
        /// buffer setting
        /// </summary>
        public enSetupRegisterBufferSetting bufferValue
        {
            get;
            set;
        }

        /// <summary>
        /// sync pulse setting
        /// </summary>
        public enSetupRegisterFSyncSetting fsyncValue
        {
            get;
            set;
        }

        /// <summary>
        /// Link to adc.
        /// </summary>
        public CondorControllerBoardAdc adc { get; set; }

        /// <summary>
        /// Link to machineparameter.
        /// </summary>
        public MachineParameters MachineParameters
        {
            get { return _machineParameters; }
            set
            {
                _machineParameters = value;
                // Wire rights handling
                if (_machineParameters != null)
                    EvaluateUserRights(_machineParameters.currentRights);
            }
        }
        private MachineParameters _machineParameters;


        /// <summary>
        /// Link to ad converter
        /// </summary>
        public IAdc Adc
        {
            get
            {
                return this.adc;
            }

            set
            {
                // Any IAdc that is not a CondorControllerBoardAdc is stored as null. Every button
                // then does nothing, and Loaded skips the hardware reads.
                this.adc = value as CondorControllerBoardAdc;
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public UserControlADC()
        {
            InitializeComponent();

            this.Loaded += UserControlADC_Loaded;

            // initialize control variables
            this.filterSize = 4;
            this.compressionfactor = 4;
            // The default 65535 is not the disabled marker 65280 that SynchronizeValues tests for.
            this.limitInAdCounts = UInt16.MaxValue;
            this.logmem = 1;
            this.frequencyValue = EnChipSpecificClockFrequencyValue.ADCT_CLK_FS_050;
            this.modeValue = enSetupRegisterChipMode.ADCT_SET_MODE_NORMAL_MODE;
            this.gainValue = enSetupRegisterGainValue.ADCT_SET_GAIN_001;
            this.bufferValue = enSetupRegisterBufferSetting.ADCT_SET_NONE;
            this.fsyncValue = enSetupRegisterFSyncSetting.ADCT_SET_NONE;

            // The DataContext is set last so the first binding pass reads the defaults above. Most
            // of these properties raise no PropertyChanged, so values assigned after binding would
            // not appear on their own.
            this.DataContext = this;
        }

        /// <summary>
        /// Synchronize adc settings in user control with hardware setting in adc.
        /// </summary>
        private void SynchronizeValues()
        {
            int filtsizeHw, compfactorHw, gainHw, offsetHw;
            UInt16 limitInAdCountsHw;
            string limitInNewtonHw;
            Byte logmemHw;
            UInt16 differenceHw, overtravelHw;
            EnChipSpecificClockFrequencyValue frequencyValueHw;
            int chipnrHw, channelIndexHw;
            enSetupRegisterChipMode modeValueHw;
            enSetupRegisterGainValue gainValueHw;
            enSetupRegisterBufferSetting bufferValueHw;
            enSetupRegisterFSyncSetting fsyncValueHw;
            adc.GetLastValuesUsed(
            out filtsizeHw,
            out compfactorHw,
            out gainHw,
            out offsetHw,
            out limitInAdCountsHw,
            out limitInNewtonHw,
            out logmemHw,
            out differenceHw,
            out overtravelHw,
            out frequencyValueHw,
            out chipnrHw,
            out channelIndexHw,
            out modeValueHw,
            out gainValueHw,
            out bufferValueHw,
            out fsyncValueHw);

            // Only offset and limitInAdCounts raise PropertyChanged themselves. The other
            // properties are announced together after the assignments.
            this.filterSize = filtsizeHw;
            this.compressionfactor = compfactorHw;
            this.gain = gainHw;
            this.offset = offsetHw;
            this.limitInAdCounts = limitInAdCountsHw;
            this.logmem = logmemHw;
            this.difference = differenceHw;
            this.overtravel = overtravelHw;
            this.frequencyValue = frequencyValueHw;
            this.chipnr = chipnrHw;
            this.channelIndex = channelIndexHw;
            this.modeValue = modeValueHw;
            this.gainValue = gainValueHw;
            this.bufferValue = bufferValueHw;
            this.fsyncValue = fsyncValueHw;
            OnPropertyChanged(string.Empty);
            tbToolprotectionLimitInNewton.Text = limitInNewtonHw;
            // The check reads the property assigned above, so it must stay after that assignment.
            // Only the exact hardware value 65535 - 255 = 65280 (0xFF00) counts as disabled; any
            // other limit, including the constructor default of 65535, leaves the box unchecked.
            bool toolProtectionDisabled = (limitInAdCounts == ushort.MaxValue - 0xff);
            cbDisableToolProtection.IsChecked = toolProtectionDisabled;
        }

        /// <summary>
        /// Data load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControlADC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.adc != null)
                {
                    // Gain and offset go to the read-only boxes before the full synchronization.
                    // An exception from the adc is only traced and skips the rest, including the
                    // rights evaluation below. Loaded can fire again when the control re-enters
                    // the visual tree, which repeats this refresh.
                    btnGetGain_Click();
                    btnGetOffset_Click();

                    SynchronizeValues(); // derive current setting from ADC
                }

                if (MachineParameters != null)
                    EvaluateUserRights(MachineParameters.currentRights);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(Utils.DescribeException(ex));
            }
        }

        /// <summary>
        /// Enable / disable user controls and parts of them according to user rights.
        /// </summary>
        /// <param name="userRights"></param>
        private void EvaluateUserRights(UserRights userRights)
        {
            // Missing rights count as no right, so the detailed section is disabled and collapsed.
            bool userMayControlAdcManually = false;
            if (userRights != null)
            {
                userMayControlAdcManually = userRights.MayManuallyControlADC;
            }
            // Every headed control that needs the manual-ADC right belongs in this array. All of
            // them get the same enabled and visibility state.
            HeaderedContentControl[] allHeadedControls = new HeaderedContentControl[]
                {
                    gbDetailedValues
                };
            foreach (HeaderedContentControl control in allHeadedControls)
            {
                control.IsEnabled = userMayControlAdcManually;
                // The section is collapsed as well as disabled, so users without the right do not
                // see the detailed controls at all.
                if (!userMayControlAdcManually)
                     control.Visibility = Visibility.Collapsed;
                else control.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Callback: Reset tool protection error
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnResetToolProtectionError_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnResetToolProtectionError_Click");
            if (this.adc != null)
                this.adc.ClearToolProtectionError();
        }

        /// <summary>
        /// Callback: Send null AD Converter command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNull_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnNull_Click");
            if (this.adc != null)
                this.adc.SendNullAdcCommand();
        }

        /// <summary>
        /// Callback: set difference
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetDifference_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnSetDifference_Click");
            if (this.adc != null)
                this.adc.SetDifference(this.difference);
        }

        /// <summary>
        /// Callback: set overtravel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetOverTravel_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnSetOverTravel_Click");
            if (this.adc != null)
                this.adc.SetOverTravel(this.overtravel);
        }

        /// <summary>
        /// Callback: send AD 6 filter settings to adc board
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetAdcFilterParameters_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnSetAdcFilterParameters_Click");
            if (this.adc != null)
                this.adc.SetAdcFilterParameters(this.filterSize, this.compressionfactor);
        }

        /// <summary>
        /// Callback: set log memory
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetLogMem_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnSetLogMem_Click");
            if (this.adc != null)
                this.adc.StartSamplingToRAM(this.logmem);
        }

        /// <summary>
        /// Callback: set tool protection limit in ad counts
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetToolProtectionLimitInADCounts_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnSetToolProtectionLimitInADCounts_Click");
            if (this.adc != null && this.limitInAdCounts >= 0 && this.limitInAdCounts <= ushort.MaxValue)
                this.adc.SetToolProtectionLimitInADCounts(unchecked((ushort)(this.limitInAdCounts)));
        }

        /// <summary>
        /// helper for call back: send setup register stettings to adc chip
        /// </summary>
        private void btnSetAdcSetupRegister_Click()
        {
            // These parameterless helpers let btnTuneOffset_Click and Loaded reuse a button's
            // action without writing its trace line.
            if (this.adc != null)
                this.adc.SetAD7705SetupRegister(this.modeValue, this.gainValue, this.bufferValue, this.fsyncValue);
        }

        /// <summary>
        /// Callback: send setup register settings to adc chip
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetAdcSetupRegister_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnSetAdcSetupRegister_Click");
            btnSetAdcSetupRegister_Click();
        }

        /// <summary>
        /// helper for call back: send clock settings to adc chip
        /// </summary>
        private void btnSetInit_Click()
        {
            if (this.adc != null)
            {
                // send clock setting and chip as well as channel selection
                this.adc.SetSampleFrequencySelectChipAndChannel(this.frequencyValue, this.chipnr, this.channelIndex);
                // Reads back the values the adc now reports after the clock, chip and channel
                // change.
                SynchronizeValues();
            }
        }

        /// <summary>
        /// Callback: send clock settings to adc chip
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetInit_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnSetInit_Click");
            btnSetInit_Click();
        }

        /// <summary>
        /// helper for call back: get AD offset
        /// </summary>
        private void btnGetOffset_Click()
        {
            if (this.adc != null)
                this.tbGetOffset.Text = this.adc.GetOffset().ToString();
        }

        /// <summary>
        /// Callback: get AD offset
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGetOffset_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnGetOffset_Click");
            btnGetOffset_Click();
        }

        /// <summary>
        /// Helper for callback: set AD offset
        /// </summary>
        private void btnSetOffset_Click()
        {
            if (this.adc != null)
                this.adc.SetOffset(this.offset);
        }

        /// <summary>
        /// Callback: set AD offset
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetOffset_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnSetOffset_Click");
            btnSetOffset_Click();
        }

        /// <summary>
        /// Helper for callback: get AD gain
        /// </summary>
        private void btnGetGain_Click()
        {
            if (this.adc != null)
                tbGetGain.Text = this.adc.GetGain().ToString();
        }

        /// <summary>
        /// Callback: get AD gain
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGetGain_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnGetGain_Click");
            btnGetGain_Click();
        }

        /// <summary>
        /// Callback: set AD gain
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetGain_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnSetGain_Click");
            if (this.adc != null)
                this.adc.SetGain(this.gain);
        }

        /// <summary>
        /// Callback: stop sampling
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStopSampling_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnStopSampling_Click");
            if (this.adc != null)
                this.adc.StopSampling();
        }

        /// <summary>
        /// Callback: start sampling
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStartSampling_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnStartSampling_Click");
            if (this.adc != null)
                this.adc.StartSampling();
        }

        /// <summary>
        /// Callback: Null AD converter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNullAd_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnNullAd_Click");
            if (this.adc != null)
                this.adc.NullADConverter();
        }

        /// <summary>
        /// Set tool protection limit according to value in control.
        /// </summary>
        private void SetToolProtectionLimit()
        {
            if (this.adc != null)
            {
                // Parsing uses the invariant culture, so "12.5" is accepted and "12,5" is
                // rejected. On a failed parse nothing is sent, yet the SynchronizeValues below
                // still replaces the typed text with the limit held by the adc.
                double value;
                // derive limit from control text which must be a legel double
                if (double.TryParse(
                    this.tbToolprotectionLimitInNewton.Text,
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture, out value))
                {
                    this.adc.SetToolProtectionLimit(value);
                }

                // show reduced precision value in control
                SynchronizeValues();
            }
        }

        /// <summary>
        /// Callback: Set tool protection limit in Newton
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetToolProtectionLimitInNewton_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnSetToolProtectionLimitInNewton_Click");

            SetToolProtectionLimit();
        }

        /// <summary>
        /// Callback: Enable / disable tool protection.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbDisableToolProtection_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " cbDisableToolProtection_Click");

            CheckBox cb = sender as CheckBox;
            if (null != cb)
            {
                if (cb.IsChecked == true)
                {
                    if (this.adc != null)
                    {
                        this.adc.DisableToolProtection();
                        // Resynchronizing refreshes the limit fields and re-derives the checkbox
                        // from the limit reported by the adc.
                        SynchronizeValues();
                    }
                }
                else
                {
                    // Unchecking re-enables protection only by sending the Newton limit from the
                    // text box. If that text does not parse, no limit is sent, and the following
                    // synchronization sets the box again from whatever the adc reports. IsChecked
                    // is a nullable bool, so an indeterminate state also takes this branch.
                    SetToolProtectionLimit();
                }
            }
        }

        /// <summary>
        /// Callback: Adjusts adc channels
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTuneOffset_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " btnTuneOffset_Click");
            try
            {
                // Tool protection is switched off first and stays off after tuning; nothing in
                // this handler turns it back on. An exception in any step is only traced, and the
                // steps after it do not run.
                if (this.adc != null)
                    this.adc.DisableToolProtection();
                // btnSetInit_Click ends with SynchronizeValues, which overwrites modeValue,
                // gainValue, bufferValue, fsyncValue and offset with the values read back from the
                // adc. The setup register and offset sent in the next two steps are therefore
                // those read-back values, not what was entered before the click.
                btnSetInit_Click();
                btnSetAdcSetupRegister_Click();
                btnSetOffset_Click();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(Utils.DescribeException(ex));
            }
        }

        /// <summary>
        /// Callback: Manually update all adc settings.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            // SynchronizeValues dereferences adc without a check, hence the guard here.
            if (this.adc != null)
                SynchronizeValues();
        }
    }
}
