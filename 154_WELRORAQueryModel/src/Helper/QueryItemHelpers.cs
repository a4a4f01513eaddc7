/*
 * Static helpers for the query model: they turn unit settings into XML bytes and back, stamp a
 * query entity with the current modification date and time, and build SQL fragments such as AND/OR
 * joiners, per-field subquery columns and result number filters. Serialize and Deserialize form a
 * binary pair. Deserialize resolves every stored type through QuerySettingsBinder, so only
 * query-settings types can be rebuilt. Both log any exception and return null or default rather
 * than throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UtilsSQLServer;
using WELRORA.CondorSigma;
using WELRORA.QueryModel.Models;
using WELRORA.UtilsManaged;

namespace WELRORA.QueryModel.Helper
{
    public static class QueryItemHelpers
    {
        public static string FilterClauseToQueryString(bool? filterClause)
        {
            // A null clause gives an empty string (no joiner), true gives " AND " and false gives
            // " OR ".
            var returnValue = !filterClause.HasValue ? string.Empty :
                filterClause.GetValueOrDefault() ? " AND " : " OR ";
            if (returnValue == null) returnValue = "";
            return returnValue;
        }

        public static UnitSettings GetUnitSettingsFromByteArray(this byte[] unitsettingsbytearray)
        {
            string us = Utils.ByteArrayToString(unitsettingsbytearray);
            // When the bytes convert to null, the method returns null and callers must handle
            // that.
            if (us != null)
            {
                using (var stringReader = new StringReader(us))
                {
                    using (XmlReader reader = XmlReader.Create(stringReader))
                    {
                        var unitSettings = new UnitSettings();
                        unitSettings.ReadXml(reader);
                        // Each object loaded here has auto-ranging turned off after its XML is
                        // read.
                        unitSettings.DisableAutoRanging();
                        return unitSettings;
                    }
                }
            }
            return null;
        }

        public static byte[] SaveUnitSettingsToByteArray(this UnitSettings unitsettings)
        {
            // The XML is written with type info under a "UnitSettings" element, then turned into
            // bytes with the Utils string helper, as the read path expects.
            string xml = XmlUtils.XmlWriteWithTypeInfo("UnitSettings", unitsettings);
            return Utils.StringToByteArray(xml);
        }

        public static void SetModificationDateTime(ModelQueryEntity queryentity)
        {
            int inttdatemodification;
            int inttimemodification;
            // The current local time is split into an int date and an int time, and both are
            // stored on the entity.
            DateTimeConversions.DateTimeOffsettoIntDateIntTime(DateTimeOffset.Now, out inttdatemodification,
                out inttimemodification);
            queryentity.ModificationDate = inttdatemodification;
            queryentity.ModificationTime = inttimemodification;
        }

        public static string CreateUniqueFieldName(int fieldnr, string fieldname)
        {
            // For fieldnr 5 and "Weight" this gives "[5 Weight]"; the brackets keep names with
            // spaces valid as SQL aliases.
            return $"[{fieldnr} {fieldname}]";
        }

        public static string CreateFieldPreQuery(int fieldnr, string fieldname)
        {
            // For 5 and "Weight" this yields "dbo.GetItemValueforSampleNrFieldNr(SAMP_SampNr,
            // 5,'') as [5 Weight]", computing the value per sample row.
            return $"dbo.GetItemValueforSampleNrFieldNr(SAMP_SampNr, {fieldnr},'') as {CreateUniqueFieldName(fieldnr, fieldname)}";
        }

        public static string CreateResultNrFilterStringFromTesterResultType(TestResultType resulttype)
        {
            // The filter uses the enum's underlying numeric value, not its name.
            byte resulttypebyte = (byte)resulttype;
            return string.Format("MRES_ResultNr = {0}", resulttypebyte);
        }

        public static byte[] Serialize<T>(this T m)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, m);
                    return stream.ToArray();
                }
            }
            catch (Exception e)
            {
                // Callers get null on failure and must check for it.
                SpcQueryStaticLogger.HandleException(e);
                return null;
            }
        }

        public static T Deserialize<T>(this byte[] byteArray)
        {
            try
            {
                using (var stream = new MemoryStream(byteArray))
                {
                    return (T)new BinaryFormatter { Binder = new QuerySettingsBinder() }.Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                SpcQueryStaticLogger.HandleException(e);
                // On failure this is null for reference types.
                return default(T);
            }
        }

        /// <summary>
        /// Lets the stored bytes build only what query settings hold: ModelPrefilterItems, its query
        /// items, their lists, the result type and arrays of these (plus Array, the declared type of
        /// the result item's list of result types); any other type fails the deserialization.
        /// </summary>
        private sealed class QuerySettingsBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // When the name cannot be resolved, both type and item are null, the check fails
                // and the exception is thrown.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                // Arrays are judged by their element type, so an array of a BaseQueryItem subclass
                // passes.
                Type item = type != null && type.IsArray ? type.GetElementType() : type;
                if (item == typeof(ModelPrefilterItems) || typeof(BaseQueryItem).IsAssignableFrom(item) || item == typeof(List<BaseQueryItem>) ||
                    item == typeof(List<string>) || item == typeof(TestResultType) || item == typeof(Array))
                {
                    return type;
                }
                throw new SerializationException("Type not allowed in query settings: " + typeName);
            }
        }
    }
}
