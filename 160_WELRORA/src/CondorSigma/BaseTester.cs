/*
 * Holds the generic tester root element name and makes random serial numbers as whole-number
 * strings from 0 to 100000000.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma {
    public class BaseTester {
        public const string GenericRootElementName = "Tester";

        public static string GetRandowSerialNumber()
        => (Utils.Random.NextDouble() * 1E8).ToString("F0", System.Globalization.CultureInfo.InvariantCulture);
    }
}
