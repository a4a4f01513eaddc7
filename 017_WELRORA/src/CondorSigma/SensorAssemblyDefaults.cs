using System.Collections.Generic;
using WELRORA.FrontEnd;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The front end a sensor assembly gets when it brings none of its own. Kept apart from
    /// SensorAssembly, whose WPF views keep it from loading where WPF is absent (Mono), so that
    /// the tester simulator can take these defaults there too.
    /// </summary>
    public static class SensorAssemblyDefaults
    {
        public static WELRORA.FrontEnd.ADCFrontEndEeprom GetDefaultADCFrontEndEeprom(double vRef = 4.096, double xtraGain = 1.0)
        {
            var defaultADCFrontEndEeprom = new WELRORA.FrontEnd.ADCFrontEndEeprom();
            defaultADCFrontEndEeprom.InternalVRef = vRef;
            defaultADCFrontEndEeprom.Reg03_Bit11_EXS = false;
            defaultADCFrontEndEeprom.Reg03_Bit10_EXEN = true;
            defaultADCFrontEndEeprom.Reg03_Bit08_REN = true;
            defaultADCFrontEndEeprom.Reg03_Bit07_00_LinearizationDACSetting = 0;
            defaultADCFrontEndEeprom.Reg04_Bit15_OWD = false;

            defaultADCFrontEndEeprom.OutputAmplifierGain = 9.0; // 9 for running without signal amp by default
            defaultADCFrontEndEeprom.Reg04_Bit11_FEPGA_MUX_SELECT = false;
            defaultADCFrontEndEeprom.FrontEndPGAGain = 4.0;
            defaultADCFrontEndEeprom.CoarseOffsetAdjust = 0.0;
            defaultADCFrontEndEeprom.Reg05_Bit13_12_CLK_CFG = EnClkCfg.UseExternalClkAndPll_External50MHz;
            defaultADCFrontEndEeprom.Reg05_Bit11_EXTEN = false; // this are the old options of calibration of things not so important to calibration.
            defaultADCFrontEndEeprom.Reg05_Bit10_INTEN = false;
            defaultADCFrontEndEeprom.Reg05_Bit09_EXTPOL = false;
            defaultADCFrontEndEeprom.Reg05_Bit08_INTPOL = false;
            defaultADCFrontEndEeprom.Reg05_Bit06_OUEN = false;
            defaultADCFrontEndEeprom.Reg05_Bit05_03_OverScaleThreshold = 0;
            defaultADCFrontEndEeprom.Reg05_Bit02_00_UnderScaleThreshold = 0;
            defaultADCFrontEndEeprom.OverScaleThreshold = 0.9708;
            defaultADCFrontEndEeprom.UnderScaleThreshold = 0.254;

            defaultADCFrontEndEeprom.Reg06_Bit01_00_TempADCResolutionSelect = EnTempADCResolutionSelect.RES_16bits;
            defaultADCFrontEndEeprom.Reg06_Bit03_02_TempADCPGAGainSelect = 4;
            defaultADCFrontEndEeprom.Reg06_Bit05_04_TempADCInputMuxSelect = EnTempADCInputMuxSelect.DirectInputNoMux;
            defaultADCFrontEndEeprom.Reg06_Bit07_06_TempADCReference = EnTempADCReference.VREFP;
            defaultADCFrontEndEeprom.Reg06_Bit08_TempAdcInternalReferenceEnable = true;
            defaultADCFrontEndEeprom.Reg06_Bit09_InternalTemperatureMode = false;
            defaultADCFrontEndEeprom.Reg06_Bit10_CEN = true;    // calibration enable
            defaultADCFrontEndEeprom.Reg06_Bit11_ISEN = true;    // initialization sequence enable
            defaultADCFrontEndEeprom.Reg06_Bit12_ADCS = true;
            defaultADCFrontEndEeprom.Reg06_Bit13_ADC2X = false;

            defaultADCFrontEndEeprom.TempCoefficientLookupTable = new List<TempCoefficient>
            {
                new TempCoefficient
                {
                    TInADCounts           = (ushort)0, // not used by the assembler at all for a single point lookup table
                    SlopeFactorZeroDAC    = ADCFrontEndShared.ZeroDACVRefToReg01(10.0 / 45.0 / xtraGain, vRef),
                    SlopeFactorGainDAC    =   ADCFrontEndShared.GainDACToReg02(0.5)
                },
                new TempCoefficient
                {
                    TInADCounts           = (ushort)32767, // not used by the assembler at all for a single point lookup table
                    SlopeFactorZeroDAC    = (ushort)0,
                    SlopeFactorGainDAC    = (ushort)0
                },
            };
            return defaultADCFrontEndEeprom;
        }
    }
}
