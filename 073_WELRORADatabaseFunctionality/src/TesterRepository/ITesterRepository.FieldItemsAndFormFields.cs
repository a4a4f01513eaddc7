using System.Collections.Generic;
using WELRORA.SPCDatabase;

namespace WELRORA.DatabaseFunctionality.TesterRepository
{
    // Members 117's new-sample window (WindowNewSample) calls; CollectedDatabaseFunctions has them.
    public partial interface ITesterRepository
    {
        List<FITM_FieldItems> GetAllFieldItems(string testerSerialNr);
        List<FFLD_FormFields> GetFormFieldsforForm(int formnr);
    }
}
