/*
 * Implements the two ITesterRepository field lookups explicitly, each forwarding to the class's
 * own method of the same name and arguments.
 */
using System.Collections.Generic;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SPCDatabase;

namespace WELRORA.DatabaseFunctionality
{
    public partial class CollectedDatabaseFunctions
    {
        List<FITM_FieldItems> ITesterRepository.GetAllFieldItems(string testerSerialNr) => GetAllFieldItems(testerSerialNr);

        List<FFLD_FormFields> ITesterRepository.GetFormFieldsforForm(int formnr) => GetFormFieldsforForm(formnr);
    }
}
