namespace PRIDALIN.FabLink.API.Internal
{
    /// <summary>The last reported sensor states of each load port.</summary>
    internal interface ILoadPortSensors
    {
        (bool TransferSensor, bool LoadSensor, bool ClampSensor) GetSensors(uint loadPortIdentifier);

        void SetSensors(uint loadPortIdentifier, (bool TransferSensor, bool LoadSensor, bool ClampSensor) sensors);
    }
}
