/*
 * Supplies the fixed bar code and data code type names as string lists. Each call builds and
 * returns a new list, so a caller may add, remove or reorder entries without changing what later
 * calls receive. Entries come back in the order they are added below.
 */
using System.Collections.Generic;

namespace WELRORA.ImageProcessing.ViewModels
{
    public class AvailableCodeTypes
    {
        /// <summary>
        /// Returns a list of available bar code types
        /// </summary>
        public static List<string> GetBarCodeTypes()
        {
            List<string> barCodeTypes = new List<string>();
            // "auto" sits at index zero, so a selector that defaults to the first entry picks it.
            barCodeTypes.Add("auto");
            barCodeTypes.Add("GS1 DataBar Omnidir");
            barCodeTypes.Add("GS1 DataBar Truncated");
            barCodeTypes.Add("GS1 DataBar Stacked");
            barCodeTypes.Add("GS1 DataBar Stacked Omnidir");
            barCodeTypes.Add("GS1 DataBar Limited");
            barCodeTypes.Add("GS1 DataBar Expanded");
            barCodeTypes.Add("GS1 DataBar Expanded Stacked");
            barCodeTypes.Add("GS1-128");
            barCodeTypes.Add("Code 128");
            // Add-On variants come before their base type. No trimming or case folding is done, so
            // each string must match exactly wherever it is compared.
            barCodeTypes.Add("EAN-13 Add-On 5");
            barCodeTypes.Add("EAN-13 Add-On 2");
            barCodeTypes.Add("EAN-13");
            barCodeTypes.Add("UPC-A Add-On 5");
            barCodeTypes.Add("UPC-A Add-On 2");
            barCodeTypes.Add("UPC-A");
            barCodeTypes.Add("EAN-8 Add-On 5");
            barCodeTypes.Add("EAN-8 Add-On 2");
            barCodeTypes.Add("EAN-8");
            barCodeTypes.Add("UPC-E Add-On 5");
            barCodeTypes.Add("UPC-E Add-On 2");
            barCodeTypes.Add("UPC-E");
            barCodeTypes.Add("Code 93");
            barCodeTypes.Add("Code 39");
            barCodeTypes.Add("Codabar");
            barCodeTypes.Add("2/5 Interleaved");
            barCodeTypes.Add("2/5 Industrial");

            // The list holds 27 names, from "auto" through "2/5 Industrial".
            return barCodeTypes;
        }

        /// <summary>
        /// Returns a list of available Data Code types
        /// </summary>
        public static List<string> GetDataCodeTypes()
        {
            List<string> dataCodeTypes = new List<string>();
            // Ten names in all, with the GS1 variants listed after the base symbologies.
            dataCodeTypes.Add("Data Matrix ECC 200");
            dataCodeTypes.Add("QR Code");
            dataCodeTypes.Add("Micro QR Code");
            dataCodeTypes.Add("PDF417");
            dataCodeTypes.Add("Aztec Code");
            dataCodeTypes.Add("DotCode");
            dataCodeTypes.Add("GS1 DataMatrix");
            dataCodeTypes.Add("GS1 QR Code");
            dataCodeTypes.Add("GS1 Aztec");
            dataCodeTypes.Add("GS1 DotCode");
            return dataCodeTypes;
        } 
    }
}
