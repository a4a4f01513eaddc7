/*
 * Integer range filter item: it keeps an inclusive lower and upper bound as ints and writes them,
 * after the connector from the base class, as a pair of comparisons on FieldName. The string
 * properties are text views over those ints, where int.MinValue and int.MaxValue mark an open
 * bound and read back as null. Each real change to a bound raises change notices for itself and
 * for QueryString.
 */
namespace WELRORA.QueryModel.Models
{
    using System;

    /// <summary>
    /// Base model query item of type integer
    /// </summary>
    [Serializable]
    public class BaseQueryItemInteger : BaseQueryItem
    {
        /// <summary>
        /// Cached text of the start bound; not serialized, since the getter rebuilds it from
        /// _startValue on every read.
        /// </summary>
        [NonSerialized]
        private string _startValueString;

        [NonSerialized]
        private string _endValueString;

        /// <summary>
        /// Serialized start bound; it has no initializer, so a new item starts at 0 rather than at
        /// the int.MinValue open marker, and StartValueString reads "0".
        /// </summary>
        private int _startValue;

        private int _endValue;

        #region StartValueString
        /// <summary>
        /// Gets or sets StartValueString for StartValue
        /// <para>Used in XML serialization</para>
        /// </summary>
        public string StartValueString
        {
            get
            {
                // int.MinValue marks an open lower bound, so it reads back as null rather than as
                // a number.
                if (this.StartValue != int.MinValue)
                {
                    _startValueString = StartValue.ToString();
                }
                else
                {
                    _startValueString = null;
                }

                return _startValueString;
            }

            set
            {
                // Compared against the cached text, which the getter refreshes on each read, so
                // writing back the text last read or written does nothing.
                if (_startValueString != value)
                {
                    _startValueString = value;

                    if (string.IsNullOrEmpty(value) == false)
                    {
                        if (int.TryParse(value, out var intStartValueString))
                        {
                            this.StartValue = intStartValueString;
                        }
                        else
                        {
                            // Text that does not parse, such as "abc" or "1.5", opens the lower
                            // bound instead of raising an error.
                            this.StartValue = int.MinValue;
                        }
                    }
                    else
                    {
                        this.StartValue = int.MinValue;
                    }
                }
            }
        }
        #endregion

        #region EndValueString
        /// <summary>
        /// Gets or sets EndValueString for EndValue
        /// </summary>
        public string EndValueString
        {
            get
            {
                // Same scheme as the start bound, but int.MaxValue is the open marker for the
                // upper end.
                if (EndValue != int.MaxValue)
                {
                    _endValueString = EndValue.ToString();
                }
                else
                {
                    _endValueString = null;
                }

                return _endValueString;
            }

            set
            {
                if (_endValueString != value)
                {
                    _endValueString = value;

                    if (string.IsNullOrEmpty(value) == false)
                    {
                        if (int.TryParse(value, out var intEndValueString))
                        {
                            this.EndValue = intEndValueString;
                        }
                        else
                        {
                            this.EndValue = int.MaxValue;
                        }
                    }
                    else
                    {
                        this.EndValue = int.MaxValue;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the start value
        /// </summary>
        public int StartValue
        {
            get
            {
                return _startValue;
            }

            set
            {
                // QueryString is announced as well because it is computed from this value.
                if (_startValue != value)
                {
                    _startValue = value;
                    OnPropertyChanged("StartValue");
                    OnPropertyChanged("QueryString");
                }
            }
        }

        /// <summary>
        /// Gets or sets the end value
        /// </summary>
        public int EndValue
        {
            get
            {
                return _endValue;
            }

            set
            {
                if (_endValue != value)
                {
                    _endValue = value;
                    OnPropertyChanged("EndValue");
                    OnPropertyChanged("QueryString");
                }
            }
        }

        /// <summary>
        /// Gets the query string
        /// </summary>
        public override string QueryString
        {
            get
            {
                // Example: FieldName "Age", bounds 5 and 10, FilterClause true and First false
                // give " AND Age >= 5 AND Age <= 10"; an open bound is written as its marker
                // number.
                return $"{base.QueryString} {this.FieldName} >= {this.StartValue} AND {this.FieldName} <= {this.EndValue}";
            }
        }

        /// <summary>
        /// Clones this instance
        /// </summary>
        /// <returns>Cloned BaseQueryItemInteger</returns>
        public override BaseQueryItem Clone()
        {
            var queryItem = new BaseQueryItemInteger();

            // Base properties are copied, then the start and end values.
            this.CloneBaseProperties(queryItem);
            // The ints are copied rather than the string views, so the clone's text is rebuilt
            // from them on first read; First is not among the copied base properties.
            queryItem.StartValue = this.StartValue;
            queryItem.EndValue = this.EndValue;

            return queryItem;
        }
    }
}
