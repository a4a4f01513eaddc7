/*
 * Holds one text value together with the form, field and item numbers it belongs to; the class has
 * no behavior beyond storing them.
 */
namespace WELRORA.AutomationImpl
{
    public class FormFieldItemValues
    {
        #region Properties

        public int Formnr
        {
            get;
            set;
        }

        public int FieldNr
        {
            get;
            set;
        }

        public int ItemNr
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }
        #endregion
    }
}
