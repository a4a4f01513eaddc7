using System.Collections.Generic;
using WELRORA.SharedClasses;

namespace WELRORA.SPCModel.Services
{
    public class AutomationServices
    {
        private static ISPCDataProviderInterface _spcDataProviderInterface;

        private static void Initialise()
        {
            _spcDataProviderInterface = SPCModel.GetSPCDataProviderInterface();
        }

        public static ISPCForms CreateOrGetFormAndFormItems(string formName, IDictionary<string, string> formItems)
        {
            // The provider is fetched again on every call, so each call uses whatever SPCModel
            // currently returns rather than a value cached from an earlier call.
            Initialise();

            if(!string.IsNullOrEmpty(formName))
            {
                //Insert or get form
                var spcForm = _spcDataProviderInterface.GetOrInsertSPCForm(formName);
                // A null dictionary still returns the form, created if absent, just without
                // fields.
                if (formItems != null)
                {
                    foreach (var formItem in formItems)
                    {
                        //Insert or get fields and fielditems
                        var spcField = _spcDataProviderInterface.GetOrInsertSPCField(formItem.Key);
                        // The form must exist before this step because the link needs its FormNr,
                        // and the field needs its FieldNr.
                        _spcDataProviderInterface.GetOrInsertSPCFormField(spcForm.FormNr, spcField.FieldNr);
                        _spcDataProviderInterface.GetOrInsertSPCFieldItem(spcField.FieldNr, formItem.Value);
                    }
                }
                return spcForm;
            }

            // An empty or null form name creates nothing.
            return null;
        }
    }
}
