namespace WELRORA.QueryModel.Models
{
	using CondorSigma;
	using System;
	using System.Xml.Serialization;
	using System.Globalization;
	using System.Runtime.Serialization;
	using UtilsManaged;
	using WELRORA.QueryModel.Helper;
    using System.Windows.Data;

    /// <summary>
    /// Base model query item of type Result
    /// </summary>
    [Serializable]
	public class BaseQueryItemResult : BaseQueryItem
	{
		/// <summary>
		/// The converter and unit are not serialized. Binary deserialization runs no constructor,
		/// so they are rebuilt from the result type once deserialization completes.
		/// </summary>
		[NonSerialized]
		private IValueConverter _converter;
		private TestResultType _resultType = default(TestResultType);
		[NonSerialized]
		private string _unit;
		[NonSerialized]
		private string _startValueString;
		[NonSerialized]
		private string _endValueString;
		/// <summary>
		/// double.MinValue and double.MaxValue mark open bounds, and they show as null text.
		/// </summary>
		private double _startValue = double.MinValue;
		private double _endValue = double.MaxValue;
		[XmlIgnore]
		private Array _availableResultTypes;

		/// <summary>
		/// Gets or sets the result type
		/// </summary>
		public TestResultType ResultType
		{
			get
			{
				return _resultType;
			}
			set
			{
				if (_resultType != value)
				{
					_resultType = value;
					OnPropertyChanged("ResultType");
					// The converter must be replaced before the StartValueString and
					// EndValueString notifications go out, because their getters format through
					// it.
					UpdateConverter(_resultType);
					UpdateUnit(_resultType);
				}
			}
		}

		/// <summary>
		/// Gets or sets the start value
		/// </summary>
		public double StartValue
		{
			get
			{
				return _startValue;
			}

			set
			{
				// These setters raise no notification of their own; the string setters raise it.
				if (_startValue != value)
				{
					_startValue = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the end value
		/// </summary>
		public double EndValue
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
				}
			}
		}

		/// <summary>
		/// Gets or sets the result unit
		/// </summary>
		public string Unit
		{
			get
			{
				return _unit;
			}

			set
			{
				if (_unit != value)
				{
					_unit = value;
					OnPropertyChanged("Unit");
					OnPropertyChanged("UnitInBrackets");
				}
			}
		}

		/// <summary>
		/// Gets the unit text in brackets
		/// </summary>
		public string UnitInBrackets
		{
			get
			{
				return "[" + this.Unit + "]";
			}
		}

		/// <summary>
		/// Gets or sets the value of the measured start value of the test result type in string
		/// </summary>
		public string StartValueString
		{
			get
			{
				// The text is rebuilt from the stored value on every read, so it shows the
				// converter's formatting rather than what was typed.
				_startValueString = FromValueToString(StartValue, double.MinValue);
				return _startValueString;
			}
			set
			{
				if (_startValueString != value)
				{
					_startValueString = value;
                    // ConvertBack turns text in the shown unit back into the stored value. Empty
                    // text, or no converter, gives the open lower bound.
                    StartValue = FromStringToValue(_startValueString, double.MinValue);
					OnPropertyChanged("StartValueString");
				}
			}
		}

		/// <summary>
		/// Gets or sets the value of the measured end value of the test result type in string
		/// </summary>
		public string EndValueString
		{
			get
			{
				_endValueString = FromValueToString(EndValue, double.MaxValue);
				return  _endValueString;
			}
			set
			{
				if (_endValueString!= value)
				{
					_endValueString = value;
					EndValue = FromStringToValue(_endValueString, double.MaxValue);
					OnPropertyChanged("EndValueString");
				}
			}
		}

		/// <summary>
		/// Gets the available result types
		/// </summary>
		public Array AvailableResultTypes
		{
			get
			{
				// The enum values are read once and then reused.
				if (_availableResultTypes == null)
				{
					_availableResultTypes = Enum.GetValues(typeof(TestResultType));
				}

				return _availableResultTypes;
			}
		}

		/// <summary>
		/// Gets the query string
		/// </summary>
		[XmlIgnore]
		public override string QueryString
		{
			get
			{
				// The result-type filter comes first. "R" with the invariant culture writes '.' as
				// the decimal point and keeps full precision, so open bounds print as
				// -1.7976931348623157E+308 and 1.7976931348623157E+308.
				return $"{base.QueryString} {QueryItemHelpers.CreateResultNrFilterStringFromTesterResultType(ResultType)} AND {FieldName} >= {StartValue.ToString("R", CultureInfo.InvariantCulture)} AND {FieldName} <= {EndValue.ToString("R", CultureInfo.InvariantCulture)}";
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public BaseQueryItemResult()
		{
			// The ResultType setter runs only on a change, so without these calls the default
			// result type would never get a converter or unit.
			this.UpdateConverter(ResultType);
			this.UpdateUnit(ResultType);
		}

		[OnDeserialized]
		private void OnDeserializedResult(StreamingContext context)
		{
			this.UpdateConverter(_resultType);
		}

		/// <summary>
		/// Update the converter
		/// </summary>
		/// <param name="testresulttype">testresulttype</param>
		public void UpdateConverter(TestResultType testresulttype)
		{
			UnitType unitType = TestResultUtils.TestResultType2UnitType(testresulttype);
			_converter = TestResultUtils.TestUnitTypeToConverter(unitType);

			this.UpdateUnit(testresulttype);
		}

		/// <summary>
		/// Updates the unit
		/// </summary>
		/// <param name="testresulttype">testresulttype</param>
		public void UpdateUnit(TestResultType testresulttype)
		{
			UnitType unitType = TestResultUtils.TestResultType2UnitType(testresulttype);
			this.Unit = TestResultUtils.TestUnitTypeToUnit(unitType);
			// update start and end value for interface
			OnPropertyChanged("StartValueString");
			OnPropertyChanged("EndValueString");
		}

		/// <summary>
		/// Clones this instance
		/// </summary>
		/// <returns>Cloned BaseQueryItemResult</returns>
		public override BaseQueryItem Clone()
		{
			BaseQueryItemResult queryItem = new BaseQueryItemResult();

			// Base properties are copied, then the result type and bounds.
			this.CloneBaseProperties(queryItem);
			queryItem.ResultType = this.ResultType;
			queryItem.StartValue = this.StartValue;
			queryItem.EndValue = this.EndValue;

			return queryItem;
		}

        /// <summary>
        /// Converts a value of type double to string
        /// </summary>
        /// <param name="val">Value</param>
        /// <param name="def">Default</param>
        /// <returns>Value as string</returns>
        private string FromValueToString(double val, double def)
        {
            if (val != def && this._converter != null)
            {
                // Formatting uses UnitForcePreset.Culture, not the thread culture.
                return _converter?.Convert(val, typeof(string), null, UnitForcePreset.Culture)?.ToString();
            }
            return null;
        }

        /// <summary>
        /// Converts a value of type string to double
        /// </summary>
        /// <param name="txt">Text</param>
        /// <param name="def">Default</param>
        /// <returns>Text as double</returns>
        private double FromStringToValue(string txt, double def)
        {
            if (this._converter == null || string.IsNullOrEmpty(txt))
            {
                return def;
            }
            // The result is unboxed to double, so a converter that returns null or any non-double
            // makes this throw.
            return (double)this._converter.ConvertBack(txt, typeof(double), null, UnitForcePreset.Culture);
        }
	}
}
