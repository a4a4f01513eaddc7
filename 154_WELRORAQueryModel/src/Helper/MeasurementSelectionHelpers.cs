/*
 * Reads typed key values from query result rows, either DataRowView rows or dictionary-shaped
 * dynamic records. A value of the wrong type yields null instead of throwing, and the dictionary
 * readers also return null for an absent key. Sample and measurement numbers are paired into
 * Tuple<int,int> keys, and the list builders skip records lacking either part. The method-setting
 * lookup combines two of these reads and hands them to the supplied query services, falling back
 * to the sensor serial number when both method columns are empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;

namespace WELRORA.QueryModel.Helper
{
    public static class MeasurementSelectionHelpers
    {
        /// <summary>
        /// If either the method number or the method history is present, both go to
        /// GetMethodSettingsForMethodNr, even when one is null; for example, number null with
        /// history 5 still takes that path.
        /// </summary>
        public static IMethod GetMethodSettingFromDataRowView(DataRowView datarowview, ISPCServicesForQuery spcservicesforquery)
        {
            if (datarowview == null)
            {
                return null;
            }

            // "as int?" gives null for DBNull and for any other boxed type, including a long.
            var methodnr = datarowview["MHIS_MethodNr"] as int?;
            var methodhistory = GetMethodHistoryFromDataRowView(datarowview);
            if (!methodnr.HasValue && !methodhistory.HasValue)
            {
                //Get from sensor
                var sensorsernr = datarowview["SHIS_SensorSerialNr"] as string;
                if (sensorsernr != null)
                {
                    return spcservicesforquery?.GetMethodSettingsForSensor(sensorsernr);
                }
                return null;
            }
            // The null-conditional call makes the result null when no services object is passed.
            return spcservicesforquery?.GetMethodSettingsForMethodNr(methodnr, methodhistory);
        }

        public static long? GetRowNrFromDataRowView(DataRowView datarowview)
        {
            if (datarowview == null)
            {
                return null;
            }

            // Only a boxed Int64 passes the type test, so an Int32 column value also returns null.
            var obj = datarowview["RowNr"];
            if (obj is long)
            {
                return (long)obj;
            }
            return null;
        }

        public static long? GetMeasurementIndexFromDataRowView(DataRowView datarowview)
        {
            if (datarowview == null)
            {
                return null;
            }

            var obj = datarowview["MEAS_Index"];
            if (obj is long)
            {
                return (long)obj;
            }
            return null;
        }

        /// <summary>
        /// Unlike the readers above, this has no null guard, so the row must not be null.
        /// </summary>
        public static int? GetMethodHistoryFromDataRowView(DataRowView datarowview)
        {
            var obj = datarowview["MHIS_MethodHistoryNr"];
            if (obj is int)
            {
                return (int)obj;
            }
            return null;
        }

        public static bool? GetMeasurementResultExportFromDataRowView(DataRowView datarowview)
        {
            var obj = datarowview["MRES_Export"];
            if (obj is bool)
            {
                return (bool)obj;
            }
            return null;
        }

        /// <summary>
        /// The measurement column is read only when the sample column holds a boxed Int32, and both
        /// must be Int32 for a key.
        /// </summary>
        public static Tuple<int, int> GetMeasurementsKeyData(DataRowView selectedrecord)
        {
            var obj = selectedrecord["SAMP_SampNr"];
            if (obj is int)
            {
                var sampleNr = (int)obj;

                obj = selectedrecord["MEAS_MeasurementNr"];
                if (obj is int)
                {
                    var measNr = (int)obj;

                    return new Tuple<int, int>(sampleNr, measNr);
                }
            }

            return null;
        }

        /// <summary>
        /// An ExpandoObject passes this test because it implements IDictionary&lt;string,
        /// object&gt;; any other object, or a missing key, gives null instead of an exception.
        /// </summary>
        public static int? GetSampleNr(dynamic availablerecord)
        {
            if (availablerecord is IDictionary<string, object> dic)
            {
                if (dic.TryGetValue("SAMP_SampNr", out var obj))
                {
                    if (obj is int)
                    {
                        var sampleNr = (int)obj;

                        return sampleNr;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads through the indexer rather than TryGetValue, so the record must contain both keys.
        /// </summary>
        public static Tuple<int, int> GetMeasurementKeyDataFromSelectionDictionaryRecord(IDictionary<string, object> selectedRecord)
        {
            var obj = selectedRecord["SAMP_SampNr"];
            if (obj is int)
            {
                var sampleNr = (int)obj;

                obj = selectedRecord["MEAS_MeasurementNr"];
                if (obj is int)
                {
                    var measNr = (int)obj;

                    return new Tuple<int, int>(sampleNr, measNr);
                }
            }

            return null;
        }

        /// <summary>
        /// A null or empty selection gives an empty list. The long in each pair is ignored, and
        /// duplicate keys are kept.
        /// </summary>
        public static List<Tuple<int, int>> GetMeasurementKeyDataFromSelectionDictionary(List<Tuple<long, IDictionary<string, object>>> selection)
        {
            var measurementsToShowEvents = new List<Tuple<int, int>>();
            if (selection != null && selection.Count > 0)
            {
                foreach (var item in selection)
                {
                    var measureDataTuple = GetMeasurementKeyDataFromSelectionDictionaryRecord(item.Item2);
                    if (measureDataTuple != null)
                    {
                        measurementsToShowEvents.Add(measureDataTuple);
                    }
                }
            }
            return measurementsToShowEvents;
        }

        public static Tuple<int, int> GetMeasurementsKeyData(dynamic availablerecord)
        {
            if (availablerecord is IDictionary<string, object> dic)
            {
                if (dic.TryGetValue("SAMP_SampNr", out var obj))
                {
                    if (obj is int)
                    {
                        var sampleNr = (int)obj;

                        if (dic.TryGetValue("MEAS_MeasurementNr", out obj))
                        {
                            if (obj is int)
                            {
                                var measNr = (int)obj;

                                return new Tuple<int, int>(sampleNr, measNr);
                            }
                        }
                    }
                }
            }

            return null;
        }

        public static List<Tuple<int, int>> GetMeasurementsKeyDataFromDynamic(List<dynamic> availablerecords)
        {
            var measurementKeyData = new List<Tuple<int, int>>();
            // The list itself must not be null; an empty list returns an empty result.
            if (availablerecords.Count > 0)
            {
                foreach (var item in availablerecords)
                {
                    // Because item is dynamic, the overload is picked at run time: a DataRowView
                    // goes to the DataRowView version, anything else to the dynamic one.
                    var theExpandoObject = GetMeasurementsKeyData(item);
                    // Contains compares tuples by value, so two records both giving (3, 7) add one
                    // key, keeping first-seen order.
                    if (theExpandoObject != null && measurementKeyData.Contains(theExpandoObject) == false)
                    {
                        measurementKeyData.Add(theExpandoObject);
                    }
                }
            }
            return measurementKeyData;
        }
    }
}
