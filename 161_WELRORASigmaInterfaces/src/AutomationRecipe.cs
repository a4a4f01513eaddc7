/*
 * Holds one automation entry's index, name, barcode and selection criterion, and ToString turns
 * them into a single comma-separated line.
 */
namespace WELRORA.SigmaInterfaces
{
    using System;
    using System.Linq;
    using System.Text;
    using WELRORA.UtilsManaged;

    public class AutomationRecipe
    {
        public int Index;
        public string Name;
        public string Barcode;
        public string SelectionCriterium;
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // The index is left-aligned in three columns, so 7 gives "7  ". The name then goes
            // through Utils.EnQuote and is padded to 50 columns.
            sb.Append(string.Format("{0,-3}", this.Index));
            sb.Append(string.Format(", {0,-50}", Utils.EnQuote(this.Name, '\'')));
            // A null or empty barcode or criterion adds no segment, which leaves just the index
            // and name.
            if (!string.IsNullOrEmpty(this.Barcode))
            {
                sb.Append(string.Format(", {0,-10}", Utils.EnQuote(this.Barcode, '\'')));
            }
            if (!string.IsNullOrEmpty(this.SelectionCriterium))
            {
                sb.Append(", '" + this.SelectionCriterium + "'");
            }
            return sb.ToString();
        }
    }
}
