namespace WELRORA.QueryModel.Models
{
	using System;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Base model query item
	/// </summary>
	[Serializable]
	public abstract class BaseQueryItem : INotifyPropertyChanged
	{
		/// <summary>
		/// New items join with AND. Setting this to false joins the item with OR.
		/// </summary>
		private bool _filterClause = true;
        private int _nr;
        private string _fieldName;
        /// <summary>
        /// GroupName and First are not serialized. After binary deserialization First is false, so
        /// the item gets a leading connector until First is set again.
        /// </summary>
        [NonSerialized]
		private string _groupName;
		[NonSerialized]
		private bool _first;

		/// <summary>
		/// Gets or sets the Promptname
		/// </summary>
		public string PromptName { get; set; }

		/// <summary>
		/// Gets or sets the Nr
		/// </summary>
		public int Nr
		{
			get
			{
				return _nr;
			}
			set
			{
				if (_nr != value)
				{
					_nr = value;
					OnPropertyChanged("Nr");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the query item has to be filtered as well.
		/// </summary>
		public bool FilterClause
		{
			get
			{
				return _filterClause;
			}
			set
			{
				if (_filterClause != value)
				{
					_filterClause = value;
					OnPropertyChanged("FilterClause");
					OnPropertyChanged("QueryString");
				}
			}
		}

		/// <summary>
		/// Gets or sets the FieldName
		/// </summary>
		public string FieldName
		{
			get
			{
				return _fieldName;
			}
			set
			{
				if (_fieldName != value)
				{
					_fieldName = value;
					OnPropertyChanged("FieldName");
					OnPropertyChanged("QueryString");
				}
			}
		}

		/// <summary>
		/// Gets the query string
		/// </summary>
		public virtual string QueryString
		{
			get
			{
				// The first item gets no connector. Later items start with " AND" or " OR", and
				// the leading space keeps the concatenated clauses apart.
				return First ? string.Empty : FilterClause ? " AND" : " OR";
			}
		}

		/// <summary>
		/// Gets or sets the GroupName
		/// </summary>
		public string GroupName
		{
			get
			{
				return _groupName;
			}
			set
			{
				if (_groupName != value)
				{
					_groupName = value;
					OnPropertyChanged("GroupName");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether first
		/// </summary>
		public bool First
		{
			get
			{
				return _first;
			}
			set
			{
				if (_first != value)
				{
					_first = value;
					OnPropertyChanged("First");
				}
			}
		}

		/// <summary>
		/// Clones this instance
		/// </summary>
		/// <returns>Cloned BaseQueryItem</returns>
		public virtual BaseQueryItem Clone()
		{
			// Each subclass returns its own copy; the base gives null.
			return null;
		}

		/// <summary>
		/// Equals check
		/// </summary>
		/// <param name="other">other</param>
		/// <returns>True if equals else false</returns>
		public virtual bool Equals(BaseQueryItem other)
		{
			if (other == null) return false;
			// Only FieldName is compared, so two items on the same field with different ranges
			// count as equal.
			if (FieldName != other.FieldName) return false;

			return true;
		}

		/// <summary>
		/// CloneBaseProperties
		/// </summary>
		/// <param name="clone">clone</param>
		public void CloneBaseProperties(BaseQueryItem clone)
		{
			// First is not copied, so the clone starts with First false.
			clone.Nr = this.Nr;
			clone.FilterClause = this.FilterClause;
			clone.FieldName = this.FieldName;
			clone.GroupName = this.GroupName;
			clone.PromptName = this.PromptName;
		}
		/// <summary>
		/// Propertychanged event
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called on property changed event
		/// </summary>
		/// <param name="name">Name</param>
		protected void OnPropertyChanged([CallerMemberName] string name = "")
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
