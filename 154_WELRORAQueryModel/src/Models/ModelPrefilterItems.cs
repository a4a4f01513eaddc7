namespace WELRORA.QueryModel.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The settings of a query as stored in QUER_Query (binary serialized): the filter items that
    /// make its WHERE clause, the sample fields shown as extra result columns, and the result
    /// columns the user hid.
    /// </summary>
    [Serializable]
    public class ModelPrefilterItems
    {
        public List<BaseQueryItem> PreFilterItems { get; set; } = new List<BaseQueryItem>();

        public List<BaseQueryItem> DynamicColumns { get; set; } = new List<BaseQueryItem>();

        public List<string> HiddenColumns { get; set; } = new List<string>();
    }
}
