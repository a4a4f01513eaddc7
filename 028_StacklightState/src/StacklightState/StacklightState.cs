/*
 * Holds a stacklight controller's full setup: buzzer settings, blink frequency, mode, running
 * speed, direction and a list of segments. It can be copied, saved to XML, read back, compared and
 * shown as text. Import deep-copies another state by cloning each segment, and the copy
 * constructor uses it. WriteXml and ReadXmlElement share element names taken from the property
 * names, with segments nested as StacklightSegment items inside a Segments element. Only BuzzerOn
 * and Segments raise property-change notifications.
 */
using MvvmFoundation.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace StacklightState
{
	/// <summary>
	/// Completely defines the state of a Stacklight controller.
	/// Designed to be serializable so that this state can be saved,
	/// edited, and replayed
	/// </summary>
	public class StacklightState : ObservableObject, IStacklightState, IXmlSerializable, IEquatable<StacklightState>
	{
		#region IStacklightState Members
		public object GetViewModel(IDialogService dialogService)
		{
			return new StacklightStateViewModel(this, dialogService);
		}

		/// <summary>
		/// Each read creates a new view model without a dialog service, so callers get a different
		/// instance every time.
		/// </summary>
		public object ViewModel => new StacklightStateViewModel(this);

		public tBalluffBuzzerType BuzzerType { get; set; }

		public tBalluffBlinkFrequency BlinkFrequency { get; set; }

		private bool _buzzerOn = false;
		public bool BuzzerOn
		{
			get { return _buzzerOn; }
			// Notifies only when the value actually changes, so setting the same value again
			// raises nothing.
			set
			{
				if (value != _buzzerOn)
				{
					_buzzerOn = value;
					RaisePropertyChanged(nameof(BuzzerOn));
				}
			}
		}

		public int BuzzerTime { get; set; }

		public int BuzzerVolume { get; set; }

		public tBalluffMode Mode { get; set; }

		public int RunningSpeed { get; set; }

		public bool DirTopDown { get; set; }

		private List<IStacklightSegment> _segments = new List<IStacklightSegment>();

		public List<IStacklightSegment> Segments
		{
			get { return _segments; }
			set {
				// Compares by reference: assigning the same list raises no event, and adding to or
				// removing from the list in place never notifies.
				if (!ReferenceEquals(_segments, value)) {
					_segments = value;
					RaisePropertyChanged(nameof(Segments));
				} 
			}
		}
		#endregion IStacklightState Members

		public StacklightState()
		{ }

		public StacklightState(in StacklightState p)
		{
			Import(in p);
		}

		/// <summary>
		/// Mode is copied here and written by WriteXml, but Equals ignores it.
		/// </summary>
		public void Import(in StacklightState p)
		{
			BuzzerType = p.BuzzerType;
			BlinkFrequency = p.BlinkFrequency;
			BuzzerOn = p.BuzzerOn;
			BuzzerTime = p.BuzzerTime;
			BuzzerVolume = p.BuzzerVolume;
			RunningSpeed = p.RunningSpeed;
			DirTopDown = p.DirTopDown;
			Mode = p.Mode;

			// A fresh list keeps this state from sharing segments with p; because the setter
			// notifies before the clones are added, a listener reacting to that event sees an
			// empty list.
			Segments = new List<IStacklightSegment>();
			foreach (var s in p.Segments)
			{
				Segments.Add(s.Clone());
			}
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// Hands element parsing to ReadXmlElement, the same pattern StacklightSegment uses.
			reader.ReadXml(ReadXmlElement);
		}

		private void ReadXmlElement(XmlReader reader, string elementName)
		{
			switch (elementName)
			{
				case nameof(BuzzerType):
					BuzzerType = (tBalluffBuzzerType)Enum.Parse(typeof(tBalluffBuzzerType), reader.ReadString());
					break;
				case nameof(BlinkFrequency):
					BlinkFrequency = (tBalluffBlinkFrequency)Enum.Parse(typeof(tBalluffBlinkFrequency), reader.ReadString());
					break;
				case nameof(BuzzerOn):
					BuzzerOn = bool.Parse(reader.ReadString());
					break;
				case nameof(BuzzerTime):
					BuzzerTime = int.Parse(reader.ReadString());
					break;
				case nameof(BuzzerVolume):
					BuzzerVolume = int.Parse(reader.ReadString());
					break;
				case nameof(RunningSpeed):
					RunningSpeed = int.Parse(reader.ReadString());
					break;
				case nameof(DirTopDown):
					DirTopDown = bool.Parse(reader.ReadString());
					break;
				case nameof(Mode):
					Mode = (tBalluffMode)Enum.Parse(typeof(tBalluffMode), reader.ReadString());
					break;
				// Reads the StacklightSegment items that WriteXml nests under Segments and
				// replaces the list, which raises a change notification; the cast widens each item
				// to the interface type.
				case nameof(Segments):
					{
						var x = reader.ReadListItems<StacklightSegment>("StacklightSegment");
						Segments = x.ConvertAll(x => (IStacklightSegment)x);
					}
					break;
				default:
					XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true);
					break;
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteElementString(nameof(BuzzerType), BuzzerType.ToString());
			writer.WriteElementString(nameof(BlinkFrequency), BlinkFrequency.ToString());
			writer.WriteElementString(nameof(BuzzerOn), BuzzerOn.ToString());
			writer.WriteElementString(nameof(BuzzerTime), BuzzerTime.ToString());
			writer.WriteElementString(nameof(BuzzerVolume), BuzzerVolume.ToString());
			writer.WriteElementString(nameof(RunningSpeed), RunningSpeed.ToString());
			writer.WriteElementString(nameof(DirTopDown), DirTopDown.ToString());
			writer.WriteElementString(nameof(Mode), Mode.ToString());
			// With a null list no Segments element is written, so reading the output back leaves
			// the default empty list; segments that do not implement IXmlSerializable are skipped
			// without notice.
			if (Segments != null)
			{
				writer.WriteStartElement(nameof(Segments));
				foreach (var s in Segments)
				{
					if (s is IXmlSerializable ixmlS)
					{
						writer.WriteStartElement(nameof(StacklightSegment));
						ixmlS.WriteXml(writer);
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
			}
		}

		#endregion IXmlSerializable Members

		#region IEquatable<StacklightState> Members

		public bool Equals(StacklightState other)
		{
			{
				if (BuzzerType != other.BuzzerType) { return false; }
				if (BlinkFrequency != other.BlinkFrequency) { return false; }
				if (BuzzerOn != other.BuzzerOn) { return false; }
				if (BuzzerTime != other.BuzzerTime) { return false; }
				if (BuzzerVolume != other.BuzzerVolume) { return false; }
				if (RunningSpeed != other.RunningSpeed) { return false; }
				if (DirTopDown != other.DirTopDown) { return false; }
				// Segment lists are compared through the CompareLists extension, only after all
				// scalar fields match.
				if (!Segments.CompareLists(other.Segments)) { return false; }
				return true;
			}
		}

		public override bool Equals(object other)
		{
			return other is StacklightState && Equals((StacklightState)other);
		}

		public override int GetHashCode()
		{
			int retval =
				BuzzerType.GetHashCode() ^
				BlinkFrequency.GetHashCode() ^
				BuzzerOn.GetHashCode() ^
				BuzzerTime.GetHashCode() ^
				BuzzerVolume.GetHashCode() ^
				RunningSpeed.GetHashCode() ^
				DirTopDown.GetHashCode();

			// Hashes only the segment count, so two states that are equal by Equals hash alike.
			if (Segments != null)
			{
				retval ^= Segments.Count.GetHashCode();
			}
			return retval;
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(string.Format("{0}: {1}", nameof(BuzzerType), BuzzerType));
			stringBuilder.Append(',');
			stringBuilder.Append(string.Format("{0}: {1}", nameof(BlinkFrequency), BlinkFrequency));
			stringBuilder.Append(',');
			stringBuilder.Append(string.Format("{0}: {1}", nameof(BuzzerOn), BuzzerOn));
			stringBuilder.Append(',');
			stringBuilder.Append(string.Format("{0}: {1}", nameof(BuzzerTime), BuzzerTime));
			stringBuilder.Append(',');
			stringBuilder.Append(string.Format("{0}: {1}", nameof(BuzzerVolume), BuzzerVolume));
			stringBuilder.Append(',');
			stringBuilder.Append(string.Format("{0}: {1}", nameof(RunningSpeed), RunningSpeed));
			stringBuilder.Append(',');
			stringBuilder.Append(string.Format("{0}: {1}", nameof(DirTopDown), DirTopDown));
			stringBuilder.Append(',');
			// Mode is not printed. Segments follow with no space, each in its own ToString form
			// and separated by commas; with two segments the tail reads Segments:SegmentId:
			// 1,...,Blink: False,SegmentId: 2,... so segment boundaries look like field
			// separators.
			stringBuilder.Append(string.Format("{0}:", nameof(Segments)));
			int x = 0;
			foreach (var s in Segments)
			{
				// x counts segments so that only the first one gets no leading comma.
				if (x++ != 0)
				{
					stringBuilder.Append(',');
				}
				stringBuilder.Append(s);
			}
			return stringBuilder.ToString();
		}
		#endregion IEquatable<StacklightState> Members
	}
}
