namespace WELRORA.QueryModel.Models
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Base model query item that filters a field on one value chosen from a list (method, form,
    /// user, sensor, tester, automation, result code, sample field value ...).
    /// </summary>
    [Serializable]
    public class BaseQueryItemSelection : BaseQueryItem
    {
        private object _selectedValue;
        private string _preQueryString;
        /// <summary>
        /// The list and its loader are not serialized; the loader is set again by the one that
        /// builds the item.
        /// </summary>
        [NonSerialized]
        private List<object> _itemsSource;
        [NonSerialized]
        private string _dataQuery;
        [NonSerialized]
        private Action<BaseQueryItemSelection> _loadItemsSource;

        /// <summary>Gets or sets the chosen value (a number or a text, as the list's key).</summary>
        public object SelectedValue
        {
            get { return _selectedValue; }
            set
            {
                if (!Equals(_selectedValue, value))
                {
                    _selectedValue = value;
                    OnPropertyChanged("SelectedValue");
                    OnPropertyChanged("QueryString");
                }
            }
        }

        /// <summary>Gets or sets the values to choose from.</summary>
        public List<object> ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                _itemsSource = value;
                OnPropertyChanged("ItemsSource");
            }
        }

        /// <summary>
        /// Gets or sets a query whose values limit the list (SELECT DISTINCT of the field under
        /// the other filters); empty for all values.
        /// </summary>
        public string DataQuery
        {
            get { return _dataQuery; }
            set { _dataQuery = value; }
        }

        /// <summary>
        /// Gets or sets the select part of a sample field (see QueryItemHelpers.CreateFieldPreQuery);
        /// null for the columns of the result tables.
        /// </summary>
        public string PreQueryString
        {
            get { return _preQueryString; }
            set { _preQueryString = value; }
        }

        /// <summary>Gets or sets the loader of ItemsSource.</summary>
        public Action<BaseQueryItemSelection> LoadItemsSource
        {
            get { return _loadItemsSource; }
            set { _loadItemsSource = value; }
        }

        /// <summary>Gets the query string: the field equals the chosen value.</summary>
        public override string QueryString
        {
            get
            {
                return $"{base.QueryString} {this.FieldName} = {ToSqlValue(SelectedValue)}";
            }
        }

        /// <summary>Fills ItemsSource through the loader, when there is one.</summary>
        public void PerformLoadItemsSource()
        {
            _loadItemsSource?.Invoke(this);
        }

        /// <summary>
        /// Clones this instance
        /// </summary>
        /// <returns>Cloned BaseQueryItemSelection</returns>
        public override BaseQueryItem Clone()
        {
            var queryItem = new BaseQueryItemSelection();

            // The clone keeps what makes the list (field query and loader), not the choice.
            this.CloneBaseProperties(queryItem);
            queryItem.PreQueryString = this.PreQueryString;
            queryItem.LoadItemsSource = this.LoadItemsSource;

            return queryItem;
        }

        /// <summary>Numbers as they are (invariant), anything else as a quoted text.</summary>
        private static string ToSqlValue(object value)
        {
            switch (value)
            {
                case null:
                    return "NULL";
                case bool b:
                    return b ? "1" : "0";
                case byte _:
                case short _:
                case int _:
                case long _:
                case double _:
                case float _:
                case decimal _:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                default:
                    return $"'{value.ToString().Replace("'", "''")}'";
            }
        }
    }
}
