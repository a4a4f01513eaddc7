using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;

using WELRORA.E142_1_V0211_Schema;

namespace WELRORA.SecsGemDataStructures
{
    /// <summary>
    /// Common Stripmap X-Serializer Method and exceptions checking
    /// </summary>
    public static class MapData
    {
        /// <summary>
        /// The <see cref="ISubstrate"/> can have a substrateMap with 0 or one <see cref="ISubstrateOverlay"/>
        /// An overlay may (or not) have a <see cref="IBincodeMap"/>
        /// SubstrateType tested and implemented: E142-1 Type2DataType
        /// Missing to implement other substrate type
        /// </summary>
        /// <param name="mapData">The StripmapType in XML format uploaded.</param>
        /// <param name="objectId">Substrate id</param>
        /// <param name="bincodesIncomingMapData">list of Bincodes used in this site</param>
        /// <returns>StripmapType</returns>
        public static ISubstrateMapData ParseE142MapData(MapDataType mapData, string objectId, IEnumerable<char> bincodesIncomingMapData)
        {
            // Only the first Substrate entry is checked; an absent or empty Substrates array skips
            // the check entirely.
            CheckSubstrateId(mapData.Substrates, objectId);

            int numberSubstrateMap = 0;

            // Counts Type2Data maps first so that zero or several of them fail before any map is
            // read.
            foreach (SubstrateMapType substrateMap in mapData.SubstrateMaps)
            {
                if (substrateMap.SubstrateType == SubstrateTypeEnum.Type2Data)
                {
                    ++numberSubstrateMap;
                }
            }
            if (numberSubstrateMap == 0)
            {
                throw new StripmapException(string.Format("This substrateMap has no substrate maps of type {0}", SubstrateTypeEnum.Type2Data),
                SigmaInterfaceApplicationErrors.StripmapHasNoSubstrateMap);
            }

            if (numberSubstrateMap > 1)
            {
                throw new StripmapException(string.Format("This stripMap has {0} substrateMaps of type {1}", numberSubstrateMap, SubstrateTypeEnum.Type2Data),
                SigmaInterfaceApplicationErrors.StripmapHasTooManySubstrateMaps);
            }


            // There can be many SubstrateMaps - one for each <b>Substrate</b> in the <see cref="ISubstrate"/> that contains at least one of the <see cref="ISubstratecell"/>
            foreach (SubstrateMapType substrateMap in mapData.SubstrateMaps)
            {
                // substrateId value to be added must be identical to that of the enclosing substrate data (SD_1.4.6.3/E228 section 5.2.5)
                var substrateMapSubstrateId = substrateMap.SubstrateId;
                // Every SubstrateMap must carry the requested id, not only the Type2Data one, so a
                // map of another type with a different id also throws.
                if (substrateMapSubstrateId != objectId)
                {
                    throw new StripmapException("substrateId '" + objectId + "' expected instead of " + substrateMapSubstrateId + " (In 'SubstrateMap' element)",
                        SigmaInterfaceApplicationErrors.EntityNotFound);
                }
                // Stripmaps are processed only if the SubstrateMap contains stripmaps
                if (substrateMap.SubstrateType == SubstrateTypeEnum.Type2Data)
                {
                    var substrateMapOriginLocation = substrateMap.OriginLocation;
                    var unitsUsedToPositionCells = string.Empty;

                    // More than one overlay is rejected; zero overlays is allowed and leads to a
                    // null result.
                    if (substrateMap.Overlay.Length > 1)
                    {
                        throw new StripmapException(string.Format("This substrateMap has {0} overlays", substrateMap.Overlay.Length),
                SigmaInterfaceApplicationErrors.StripmapHasTooManyOverlays);
                    }
                    // Overlays are used to display graphical information about each of the Cells in the SubstrateMap...
                    foreach (OverlayType overlay in substrateMap.Overlay)
                    {
                        //this area.MapName could identify the SEMI standardized Stripmap definition only when == "CellStatus"; if E142 has not been updated we have to check this value
                        // <MapName>CellStatus</MapName>
                        if (overlay.MapName == "CellStatus")
                        {
                            // The first BinCodeMapType item wins; later bin code maps in the same
                            // overlay are ignored.
                            foreach (object item in overlay.Items)
                            {
                                // <ns:BinCodeMap> mandatory element
                                BinCodeMapType bincodeMap = item as BinCodeMapType;
                                if (bincodeMap != null)
                                {
                                    StripmapData stripmapdata = BincodeMap2Stripmap(bincodeMap);
                                    stripmapdata.ObjectId = objectId;
                                    // OriginLocation is always reset to 0 here; the OriginLocation
                                    // read from the SubstrateMap is not carried over.
                                    stripmapdata.OriginLocation = 0;

                                    return stripmapdata;
                                }
                            } // foreach
                        }// if
                    }// foreach
                }// if
            } // foreach

            // Did not find a Type2 Stripmap
            return null;
        }

        /// <summary>
        /// Overwrites substratemap inside mapdata
        /// </summary>
        /// <param name="mapData"></param>
        /// <param name="newBincodeMap"></param>
        public static void OverWriteBincodeMap(MapDataType mapData, BinCodeMapType newBincodeMap)
        {
            // There can be many SubstrateMaps - one for each <b>Substrate</b> in the <see cref="ISubstrate"/> that contains at least one of the Type2 data <see cref="ISubstratecell"/>
            foreach (SubstrateMapType substrateMap in mapData.SubstrateMaps)
            {
                // Searches every substrate map regardless of type and replaces only the first
                // BinCodeMapType found under a CellStatus overlay.
                foreach (OverlayType overlay in substrateMap.Overlay)
                {
                    if (overlay.MapName == "CellStatus")
                    {
                        Object[] overlayItems = overlay.Items;
                        for (int i = 0; i < overlayItems.Length; i++)
                        {
                            if (overlayItems[i] is BinCodeMapType)
                            {
                                // The array from overlay.Items is modified in place, so the change
                                // is visible through mapData without reassigning Items.
                                overlayItems[i] = newBincodeMap;

                                return;
                            }
                        }
                    }
                }
            }

            // Did not find the Strimap to overwrite
            throw new StripmapException("Cannot find overlayType with MapName 'CellStatus' and item of type BinCodeMapType",
                SigmaInterfaceApplicationErrors.CannotFindOverlaytypeInXML);
        }


        #region INTERNAL

        /// <summary>
        /// Bincodes must hold at least one entry, otherwise index 0 throws; the caller checks this
        /// first.
        /// </summary>
        private static int ValidateBincodesHaveSameLength(BinCodeType[] bincodes)
        {
            int commonXsize = bincodes[0].Value.Length;

            for (int i = 1; i < bincodes.Length; ++i)
            {
                if (bincodes[i].Value.Length != commonXsize)
                {
                    // StrimapData.SubstrateMapSizeX is public and can be overwritten by Activities.
                    // By kipping an additional check we will ensure the System for proper operation for all hypotetical Activities
                    throw new StripmapException("All bincodes should have the same length", SigmaInterfaceApplicationErrors.BincodeHasIncomsistentSize);
                }
            }

            return commonXsize;
        }

        private static StripmapData BincodeMap2Stripmap(BinCodeMapType bincodeMap)
        {
            var bincodeStrings = bincodeMap.BinCode;

            // Rejects an empty bin code list before the length check indexes the first element.
            if (bincodeStrings.Length == 0)
            {
                throw new StripmapException("No bincodes", SigmaInterfaceApplicationErrors.BincodeIsMissing);
            }

            // Preliminary check as explained in the method
            ValidateBincodesHaveSameLength(bincodeStrings);

            string[] strings = new string[bincodeStrings.Length];
            for (int i = 0; i < bincodeStrings.Length; ++i)
            {
                var bc = bincodeStrings[i];
                strings[i] = bc.Value;
            }

            StripmapData stripmapdata = new StripmapData();
            // Each string becomes one row: for example rows "AB." and "C.." give SizeX 3 and SizeY
            // 2, with every die untested.
            stripmapdata.CreateMatrixFromBincodeArrayString(strings);

            return stripmapdata;
        }

        /// <summary>
        /// Converts a list of bincode data to a binmap XML datatype
        /// </summary>
        /// <param name="bincodeStrings">List of bincodes</param>
        /// <param name="goodBin">The bin code considered to be good</param>
        /// <param name="badBin">The bin code considered to be bad</param>
        /// <returns></returns>
        public static BinCodeMapType BincodeStringsToBitmapType(IList<string> bincodeStrings, BinDefinition goodBin, BinDefinition badBin)
        {
            var bins = new List<BinCodeType>();
            foreach (var bm in bincodeStrings)
            {
                bins.Add(
                    new BinCodeType
                    {
                        Value = bm
                    }
                );
            }

            var result = new BinCodeMapType
            {
                BinType = BinTypeEnum.Soft,
                MapType = MapTypeEnum.ProcessResult,
                NullBin = ".",
                BinDefinitions = new[]
                {
                    new BinDefinitionType
                    {
                        // Invariant culture keeps the single character unchanged across locales.
                        BinCode = goodBin.Bincode.ToString(CultureInfo.InvariantCulture),
                        BinDescription = goodBin.Name,
                    },
                    new BinDefinitionType
                    {
                        BinCode = badBin.Bincode.ToString(CultureInfo.InvariantCulture),
                        BinDescription = badBin.Name,
                    }
                },
                BinCode = bins.ToArray()
            };

            return result;
        }
        #endregion INTERNAL

        /// <summary>
        /// Parse the mapDataString to MapDataType
        /// Seraches for extra namespaces attributes
        /// </summary>
        /// <param name="mapDataString">The mapDataString as string.</param>
        /// <param name="objectId">The object id.</param>
        /// <returns>MapDataType.</returns>
        public static MapDataType ReadMapDataTypeFromXmlMultipleNamespaces(string mapDataString, string objectId)
        {
            try
            {
                // The first attempt reads with the V0211 namespace as it stands.
                return Utils.XmlReadFromText<MapDataType>(mapDataString);
            }
            catch (InvalidOperationException e)
            {
                // The failure is reported as expected and then a retry follows, so a V1016
                // document still loads.
                Utils.HandleExpectedException(new StripmapException("The stripmap for the requested strip ('" + objectId
                                                                    + "') is not according to E142-1 V0211",
                    SigmaInterfaceApplicationErrors.UnableToReadStripmapXmlDocumento, e));

                Trace.WriteLine("Replacing V1016 namespace with V0211 and retry using V0211 XML reader");

                // Only the namespace string is swapped; the content must already fit the V0211
                // layout for the second read to succeed.
                mapDataString = mapDataString.Replace("urn:semi-org:xsd.E142-1.V1016.SubstrateMap",
                    "urn:semi-org:xsd.E142-1.V0211.SubstrateMap");
                try
                {
                    return Utils.XmlReadFromText<MapDataType>(mapDataString);
                }
                catch (InvalidOperationException ex)
                {
                    // The second failure is thrown with the inner exception from the retry, not
                    // from the first attempt.
                    throw new StripmapException("Make sure the stripmap for the requested strip ('" + objectId
                                                + "') is according to E142-1 V0211. Check the namespace attribute",
                        SigmaInterfaceApplicationErrors.UnableToReadStripmapXmlDocumento, ex);
                }
            }
        }

        internal static void CheckSubstrateId(SubstrateType[] substrates, string objectId)
        {
            // since MapDataTypeOptions contains only one item there is no need to foreach over its items
            if (substrates != null && substrates.Length > 0)
            {
                var substrate = substrates[0];

                // SubstrateType Substrate.SubstrateType
                var substrateSubstrateType = substrate.SubstrateType1;
                if (substrateSubstrateType != SubstrateTypeEnum.Type2Data)
                {
                    throw new StripmapException(string.Format(
                        "substrateType '{0}' expected instead of {1}", SubstrateTypeEnum.Type2Data, substrateSubstrateType),
                        SigmaInterfaceApplicationErrors.UnableToReadMapDataFromFile);
                }

                // String Substrate.SubstrateId
                var sustrateSubstrateId = substrate.SubstrateId;
                if (sustrateSubstrateId != objectId)
                {
                    throw new StripmapException("substrateId '" + objectId + "' expected instead of " +
                                                sustrateSubstrateId + " (In 'Substrate' element)",
                        SigmaInterfaceApplicationErrors.EntityNotFound);
                }
            }
        }
    }

}
