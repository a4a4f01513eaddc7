/*
 * Looks up an SPC form by name and creates and saves it when none exists. It then adds a form
 * field for each field number taken from the metadata that the form does not already have.
 */
using System.Collections.Generic;
using System.Linq;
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
            // This runs on every call and replaces the static provider reference shared by all
            // callers.
            Initialise();

            if(!string.IsNullOrEmpty(formName))
            {
                //Insert or get form
                var spcForm = _spcDataProviderInterface.GetAllSPCForms(null, false).FirstOrDefault(form => form.Name == formName);
                if (spcForm == null)
                {
                    spcForm = _spcDataProviderInterface.InsertSPCForm();
                    spcForm.Name = formName;
                    _spcDataProviderInterface.Save();
                }
                if (formItems != null)
                {
                    //Insert or get fields and fielditems (field number => item number)
                    var formValues = _spcDataProviderInterface.StoreMetadataToFormValues(formItems);
                    var formFields = _spcDataProviderInterface.GetFormFieldsForForm(spcForm.FormNr);
                    foreach (int fieldNr in formValues.Keys)
                    {
                        // The "!= true" check treats a null field list as empty, so every field
                        // number gets inserted.
                        if (formFields?.Any(formField => formField.FieldNr == fieldNr) != true)
                        {
                            // A new field for key 7 is added only when no existing field has
                            // FieldNr 7.
                            _spcDataProviderInterface.InsertSPCFormField(spcForm.FormNr, fieldNr, false);
                        }
                    }
                }
                return spcForm;
            }

            // A null or empty form name returns null and nothing is created.
            return null;
        }
    }
}
