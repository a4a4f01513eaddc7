namespace WELRORA.QueryModel.Models
{
	using System;
	using System.Xml.Serialization;
	using UtilsSQLServer;

	/// <summary>
	/// Base model query item of type date
	/// </summary>
	[Serializable]
	public class BaseQueryItemDate : BaseQueryItem
	{
		/// <summary>
		/// DateTime.Today is local midnight, so a new item filters a single day, today, on both
		/// bounds.
		/// </summary>
		private DateTime _startDate = DateTime.Today;
		private DateTime _endDate = DateTime.Today;

		/// <summary>
		/// Gets or sets the start date
		/// </summary>
		public DateTime StartDate
		{
			get
			{
				return _startDate;
			}

			set
			{
				if (_startDate != value)
				{
					_startDate = value;
					OnPropertyChanged("StartDate");
					OnPropertyChanged("QueryString");
				}
			}
		}

		/// <summary>
		/// Gets or sets the end date
		/// </summary>
		public DateTime EndDate
		{
			get
			{
				return _endDate;
			}

			set
			{
				if (_endDate != value)
				{
					_endDate = value;
					OnPropertyChanged("EndDate");
					OnPropertyChanged("QueryString");
				}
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
				int daysStart = 0;
				int daysEnd = 0;

				// Local and unspecified DateTimes take the machine's local offset here.
				DateTimeOffset offsetStart = new DateTimeOffset(this.StartDate);
				DateTimeOffset offsetEnd = new DateTimeOffset(this.EndDate);

				// Only the database date part is kept; the time outputs are discarded.
				DateTimeConversions.DateTimeOffsettoIntDateIntTime(offsetStart, out var intDateStart, out _);
				DateTimeConversions.DateTimeOffsettoIntDateIntTime(offsetEnd, out var intDateEnd, out _);

				DateTimeConversions.DatabaseDateAndTime2DateTime(out var dbDateTime1, intDateStart, 0);
				DateTimeConversions.DatabaseDateAndTime2DateTime(out var dbDateTime2, intDateEnd, 0);

				// The day gap between the database date read back at midnight and the original is
				// added to the integer date. Days truncates, so gaps under 24 hours add 0, and
				// Math.Abs keeps the addition non-negative.
				daysStart = Math.Abs((dbDateTime1 - offsetStart).Days);
				daysEnd = Math.Abs((dbDateTime2 - offsetEnd).Days);

				// Both bounds are inclusive.
				return $"{base.QueryString} {this.FieldName} >= {(intDateStart + daysStart)} AND {this.FieldName} <= {(intDateEnd + daysEnd)}";
			}
		}

		/// <summary>
		/// Clones this instance
		/// </summary>
		/// <returns>Cloned BaseQueryItemDate</returns>
		public override BaseQueryItem Clone()
		{
			var queryItem = new BaseQueryItemDate();

			// Base properties are copied, then the date range.
			this.CloneBaseProperties(queryItem);
			queryItem.StartDate = this.StartDate;
			queryItem.EndDate = this.EndDate;

			return queryItem;
		}
	}
}
