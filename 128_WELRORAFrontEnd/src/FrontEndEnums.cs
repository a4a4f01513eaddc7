namespace WELRORA.FrontEnd
{
    /// <summary>Reg05 bits 13..12 (CLK_CFG1, CLK_CFG0).</summary>
    public enum EnClkCfg : byte
    {
        UseInternalClk = 0,
        UseExternalClkAndPll_External50MHz = 1,
    }

    /// <summary>Reg06 bits 7..6: reference of the temperature ADC.</summary>
    public enum EnTempADCReference : byte
    {
        Vref = 0,
        VREFP = 1,
    }

    /// <summary>Reg06 bits 5..4: input of the temperature ADC.</summary>
    public enum EnTempADCInputMuxSelect : byte
    {
        DirectInputNoMux = 0,
        plusVout_minGNDa = 1,
    }

    /// <summary>Reg06 bits 1..0: resolution of the temperature ADC.</summary>
    public enum EnTempADCResolutionSelect : byte
    {
        IF_TEN_TRUE_THEN_RESOLUTION_12_bits_else_15_bits = 0,
        RES_16bits = 1,
    }
}
