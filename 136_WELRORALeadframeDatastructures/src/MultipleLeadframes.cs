/*
 * Stores a loader's leadframe recipes and magazine recipes, each list as one indented UTF-8 JSON
 * file under a fixed name on an IStoreFiles peripheral. Both list classes go through
 * PeripheralJson. GetBytes serialises the list, SaveToPeripheral writes it in one call, and
 * FromPeripheral reads it back. FromPeripheral turns a JSON parse failure into
 * LeadframeDataStructurerelatedException carrying the error code the caller passes.
 */
using System.Collections.Generic;
using WELRORA.SigmaInterfaces;

namespace WELRORA.LeadframeDatastructures
{
    /// <summary>
    /// The leadframe recipes of a loader, stored on it as one file.
    /// </summary>
    public static class MultipleLeadframes
    {
        public const string PeripheralFilename = "leadframes.json";

        public static byte[] GetBytes(IEnumerable<LeadframeParameters> leadframes)
        {
            // The sequence is copied into a List first, so it is enumerated once and written as a
            // JSON array that FromPeripheral reads back as a list.
            return PeripheralJson.GetBytes(new List<LeadframeParameters>(leadframes));
        }

        public static void SaveToPeripheral(IStoreFiles peripheral, IEnumerable<LeadframeParameters> leadframes)
        {
            // The whole list goes into one file, so saving one changed recipe means passing all of
            // them.
            peripheral.WriteAllBytes(PeripheralFilename, GetBytes(leadframes));
        }

        public static List<LeadframeParameters> FromPeripheral(IStoreFiles peripheral)
        {
            return PeripheralJson.FromPeripheral<List<LeadframeParameters>>(peripheral, PeripheralFilename,
                ApplicationErrorsLeadframeDataStructureRelated.CannotReadLeadframeParameters);
        }
    }

    /// <summary>
    /// The magazine recipes of a loader, stored on it as one file.
    /// </summary>
    public static class MultipleMagazines
    {
        public const string PeripheralFilename = "magazines.json";

        public static byte[] GetBytes(IEnumerable<MagazineParameters> magazines)
        {
            return PeripheralJson.GetBytes(new List<MagazineParameters>(magazines));
        }

        public static void SaveToPeripheral(IStoreFiles peripheral, IEnumerable<MagazineParameters> magazines)
        {
            peripheral.WriteAllBytes(PeripheralFilename, GetBytes(magazines));
        }

        public static List<MagazineParameters> FromPeripheral(IStoreFiles peripheral)
        {
            return PeripheralJson.FromPeripheral<List<MagazineParameters>>(peripheral, PeripheralFilename,
                ApplicationErrorsLeadframeDataStructureRelated.CannotReadMagazineParameters);
        }
    }

    /// <summary>
    /// The parameter files are UTF-8 JSON.
    /// </summary>
    internal static class PeripheralJson
    {
        public static byte[] GetBytes(object value)
        {
            return System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(value, Newtonsoft.Json.Formatting.Indented));
        }

        public static T FromPeripheral<T>(IStoreFiles peripheral, string fileName, ApplicationErrorsLeadframeDataStructureRelated error)
        {
            // The read is outside the try, so a failure of the peripheral itself is not wrapped;
            // only JSON errors below are.
            byte[] bytes = peripheral.ReadAllBytes(fileName);
            try
            {
                // A file holding the JSON literal null gives null here rather than an exception.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(System.Text.Encoding.UTF8.GetString(bytes));
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                // Names the file and keeps the parse exception as the inner one; error tells which
                // kind of parameters could not be read.
                throw new LeadframeDataStructurerelatedException($"Cannot read '{fileName}'", error, ex);
            }
        }
    }
}
