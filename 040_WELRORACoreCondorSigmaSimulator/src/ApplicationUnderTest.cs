/*
 * Holds the tunable parameters of a simulated shearing test and turns a probe position into a
 * random force reading: a y position inside the band from shearObjectPositionYPos up to
 * shearObjectPositionYPos+width draws from the shearing range, and any other position draws from
 * the moving range. Each property setter raises PropertyChanged only when the value really
 * changes, which keeps the view from GetUIElementApplication in step. ReadXml and WriteXml persist
 * the same seven values as invariant-culture child elements.
 */
#define TRACE
using System;
using System.Globalization;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigmaSimulator
{
	public class ApplicationUnderTest : IApplication, IXmlSerializable, INotifyPropertyChanged
	{
		public bool Loaded = false;
		#region Properties

		#region MinForceWhenMoving
		double _minForceWhenMoving = 0.0;
		public double MinForceWhenMoving
		{
			get
			{
				return _minForceWhenMoving;
			}

			set
			{
				if (_minForceWhenMoving != value)
				{
					_minForceWhenMoving = value;
					RaisePropertyChanged("MinForceWhenMoving");
				}
			}
		}
		#endregion

		#region MaxForceWhenMoving
		double _maxForceWhenMoving = 0.0;
		public double MaxForceWhenMoving
		{
			get
			{
				return _maxForceWhenMoving;
			}

			set
			{
				if (_maxForceWhenMoving != value)
				{
					_maxForceWhenMoving = value;
					RaisePropertyChanged("MaxForceWhenMoving");
				}
			}
		}
		#endregion

		#region MinForceWhenShearing
		double _minForceWhenShearing = 0.0;
		public double MinForceWhenShearing
		{
			get
			{
				return _minForceWhenShearing;
			}

			set
			{
				if (_minForceWhenShearing != value)
				{
					_minForceWhenShearing = value;
					RaisePropertyChanged("MinForceWhenShearing");
				}
			}
		}
		#endregion

		#region MaxForceWhenShearing
		double _maxForceWhenShearing = 0.0;
		public double MaxForceWhenShearing
		{
			get
			{
				return _maxForceWhenShearing;
			}

			set
			{
				if (_maxForceWhenShearing != value)
				{
					_maxForceWhenShearing = value;
					RaisePropertyChanged("MaxForceWhenShearing");
				}
			}
		}
		#endregion

		#region surfacePositionZPos
		double _surfacePositionZPos = 0.0;
		public double surfacePositionZPos
		{
			get
			{
				return _surfacePositionZPos;
			}

			set
			{
				if (_surfacePositionZPos != value)
				{
					_surfacePositionZPos = value;
					RaisePropertyChanged("surfacePositionZPos");
				}
			}
		}
		#endregion

		#region shearObjectPositionYPos
		double _shearObjectPositionYPos = 0.0;
		public double shearObjectPositionYPos
		{
			get
			{
				return _shearObjectPositionYPos;
			}

			set
			{
				if (_shearObjectPositionYPos != value)
				{
					_shearObjectPositionYPos = value;
					RaisePropertyChanged("shearObjectPositionYPos");
				}
			}
		}
		#endregion

		#region width
		double _width = 0.0;
		public double width
		{
			get
			{
				return _width;
			}

			set
			{
				if (_width != value)
				{
					_width = value;
					RaisePropertyChanged("width");
				}
			}
		}
		#endregion

		#endregion
		
		/// <summary>
		/// Only the force ranges get defaults here; positions and width stay 0, so the shearing
		/// band is empty and every reading comes from the moving range.
		/// </summary>
		public ApplicationUnderTest()
		{
			MinForceWhenMoving = 0.01;
			MaxForceWhenMoving = 0.1;
			MinForceWhenShearing= 0.7;
			MaxForceWhenShearing = 0.99;
		}
		
		/// <summary>
		/// One generator is shared by every instance, so all instances draw from a single
		/// pseudo-random sequence.
		/// </summary>
		static private Random random = new Random();
		
		/// <summary>
		/// The constructor runs before the initializer, so the force defaults are kept and the
		/// shearing band becomes 0.002 to 0.0025.
		/// </summary>
		public static ApplicationUnderTest CreateDefault()
		{
			return new ApplicationUnderTest
			{
				surfacePositionZPos = 0.001,
				shearObjectPositionYPos = 0.002,
				width = 0.0005
			};
		}
		
		public object GetUIElementApplication()
		{
			// Each call builds a new control, bound to this same instance through its DataContext.
			return new UserControlApplication { DataContext = this };
		}
		
		/// <summary>
		/// Example: min 0.7, max 0.99 gives range 0.29, and NextDouble in [0,1) yields a value from
		/// 0.7 up to, but not reaching, 0.99.
		/// </summary>
		static double randomValueBetween(
			double min,
			double max)
		{
			var range = (max-min);
			return min + range * random.NextDouble();
		}
		
		internal double GetSimulatedForceValue(Position position)
		{
			// The lower edge is inclusive and the upper edge exclusive; with CreateDefault values,
			// yPos 0.0021 shears but 0.0025 does not.
			if (position.yPos >= shearObjectPositionYPos &&
				position.yPos < shearObjectPositionYPos+width)
			{
				// simulate higher force when we're shearing:
				return randomValueBetween(MinForceWhenShearing, MaxForceWhenShearing);
			}
			else
			{
				return randomValueBetween(MinForceWhenMoving, MaxForceWhenMoving);
			}
		}

		#region INotifyPropertyChanged
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected void RaisePropertyChanged(string propertyName)
		{
			// Copying the delegate first means a handler removed between the null check and the
			// call cannot cause a null invocation.
			var eventHandler = PropertyChanged;
			if (eventHandler!= null)
				eventHandler(this, new PropertyChangedEventArgs(propertyName));
		}
		
		#endregion
		#region IXmlSerializable
		
		public XmlSchema GetSchema()
		{
			return null;
		}
		
		/// <summary>
		/// Read the properties from Xml.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			// The loop reads child elements until it lands on an end tag of its own, taken as the
			// end of the enclosing element.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
					{
						// An empty child such as <width/> is skipped, so that property keeps its
						// current value.
						if (!reader.IsEmptyElement) { // explicit read of end-element is needed if the element is empty
							string name = reader.Name;
							switch (name)
							{
							    case "MinForceWhenMoving":
									// Invariant culture makes "0.5" parse the same on every
									// locale; text that is not a number makes double.Parse throw.
									MinForceWhenMoving = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
									break;
							    case "MaxForceWhenMoving":
									MaxForceWhenMoving = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
									break;
    							case "MinForceWhenShearing":
									MinForceWhenShearing = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
									break;
    							case "MaxForceWhenShearing":
									MaxForceWhenShearing = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
									break;
								case "surfacePositionZPos":
									surfacePositionZPos = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
									break;
								case "shearObjectPositionYPos":
									shearObjectPositionYPos = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
									break;
								case "width":
									width = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
									break;
								default:
									// Unknown element names go to the shared XmlUtils handler
									// instead of aborting the read.
									XmlUtils.HandleUnhandledElement(reader, name, this.GetType(), false, true);
									break;
							}
						}
					} break;
					
					case XmlNodeType.EndElement:
						// Consuming the end tag leaves the reader just past this object, as the
						// caller's serializer expects.
						reader.ReadEndElement();
						return;
				}
			}
		}
		
		/// <summary>
		/// Write all properties to Xml.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			// The "R" format writes each double so it parses back to the same value; no wrapper
			// element is written here, since ReadXml expects the caller to supply it.
			writer.WriteElementString("MinForceWhenMoving", MinForceWhenMoving.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("MaxForceWhenMoving", MaxForceWhenMoving.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("MinForceWhenShearing", MinForceWhenShearing.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("MaxForceWhenShearing", MaxForceWhenShearing.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("surfacePositionZPos", surfacePositionZPos.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("shearObjectPositionYPos", shearObjectPositionYPos.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("width", width.ToString("R", CultureInfo.InvariantCulture));
		}
		#endregion
	}
}
