using System;
using WELRORA.MoveApi;
using WELRORA.SPCDatabase;

namespace WELRORA.DatabaseFunctionality.TesterRepository
{
    // Members 117's PC configuration (PCConfig: automatic sample maintenance, sensor positions)
    // calls; CollectedDatabaseFunctions has them.
    public partial interface ITesterRepository
    {
        void SampleMaintenance(DateTimeOffset date);
        void GetPositionsFromSensorSetting(SSET_SensorSetting sensorSetting, out BasePELVILIAVector initialPos, out BasePELVILIAVector unloadPos);
    }
}
