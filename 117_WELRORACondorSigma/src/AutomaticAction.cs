/*
 * Defines actions that are stored as XML and run on demand. The abstract base keeps an id, a text
 * and an Automatically flag; AutomaticAction adds a maximum time span and a delegate, which
 * Execute invokes with the action itself. ReadXml walks the child elements and passes each one to
 * the virtual ReadXMLElement, so a subclass handles its own element names and hands the rest to
 * the base, which reports unknown names through XmlUtils. Equality and hash codes compare the
 * stored fields, never the delegate.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
	public abstract class AutomaticActionBase : IAutomaticAction, IXmlSerializable, IEquatable<AutomaticActionBase>
	{
		public int Id { get; set; }

		public string Text { get; set; }

		public bool Automatically { get; set; }

		/// <summary>
		/// Copies only the Automatically flag; Id and Text keep their current values.
		/// </summary>
		public void Copy(AutomaticActionBase a)
		{
			Automatically = a.Automatically;
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public virtual bool ReadXMLElement(string elementName, XmlReader reader)
		{
			switch (elementName)
			{
				case "Id":
					// int.Parse and bool.Parse throw on malformed text, and that exception leaves
					// ReadXml unhandled.
					Id = int.Parse(reader.ReadString());
					return true;
				case "Text":
					Text = reader.ReadString();
					return true;
				case "Automatically":
					Automatically = bool.Parse(reader.ReadString());
					return true;
				default:
					XmlUtils.HandleUnhandledElement(reader, elementName, GetType());
					return false;
			}
		}

		/// <summary>
		/// Each non-empty child element goes to ReadXMLElement, while self-closing children such as
		/// &lt;Text/&gt; are skipped and keep their current value; the first end tag this loop
		/// reaches is consumed and ends reading.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.IsEmptyElement)
						{
							break;
						}

						ReadXMLElement(reader.Name, reader);
						break;

					case XmlNodeType.EndElement:
						reader.ReadEndElement();
						return;
				}
			}
		}

		public virtual void WriteXml(XmlWriter writer)
		{
			writer.WriteElementString("Id", Id.ToString());
			// Text is left out when null, so reading it back keeps null; Automatically is written
			// as True or False, which bool.Parse accepts.
			if (Text != null)
			{
				writer.WriteElementString("Text", Text);
			}
			writer.WriteElementString("Automatically", Automatically.ToString(CultureInfo.InvariantCulture));
		}

		public bool Equals(AutomaticActionBase other)
		{
			// Compares Id, Text and Automatically in that order and stops at the first difference.
			if (Id != other.Id)
			{
				return false;
			}
			if (Text != other.Text)
			{
				return false;
			}
			if (Automatically != other.Automatically)
			{
				return false;
			}
			return true;
		}

		public override bool Equals(object other)
		{
			if (!(other is AutomaticAction))
			{
				return false;
			}

			return Equals((AutomaticActionBase)other);
		}

		public override int GetHashCode()
		{
			// XOR of the three field hashes, with a null Text counting as 0, so actions that are
			// equal by these fields hash alike.
			return Id.GetHashCode() ^ (Text?.GetHashCode() ?? 0) ^ Automatically.GetHashCode();
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append(Id);
			sb.Append(", '" + Text + "'");
			sb.Append(string.Format(", automatically = {0}", Automatically));
			return sb.ToString();
		}

		public abstract void Execute();
	}

	public class AutomaticAction : AutomaticActionBase, IEquatable<AutomaticAction>
	{
		private AutomaticActionViewModel _viewModel;

		public TimeSpan MaxTimeSpan { get; set; }

		/// <summary>
		/// Must be set before Execute is called, because Execute invokes it with this action.
		/// </summary>
		public Action<AutomaticAction> Action { get; set; }

		/// <summary>
		/// Copies Automatically through the base and then MaxTimeSpan; Action, Id and Text are left
		/// untouched.
		/// </summary>
		public void Copy(AutomaticAction a)
		{
			base.Copy(a);
			MaxTimeSpan = a.MaxTimeSpan;
		}

		public override void Execute()
		{
			Action.Invoke(this);
		}

		public override bool ReadXMLElement(string elementName, XmlReader reader)
		{
			if (elementName == "MaxTimeSpan")
			{
				string maxTimeSpanText = reader.ReadString();
				// Reached for <MaxTimeSpan></MaxTimeSpan>, which ReadXml does not count as empty
				// and which gives TimeSpan.Zero; a self-closing element is skipped there and keeps
				// the previous value.
				if (string.IsNullOrEmpty(maxTimeSpanText))
				{
					MaxTimeSpan = TimeSpan.Zero;
				}
				else
				{
					MaxTimeSpan = TimeSpan.Parse(maxTimeSpanText);
				}
				return true;
			}

			return base.ReadXMLElement(elementName, reader);
		}

		public override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			// Written after the base elements in TimeSpan.ToString form, e.g. 00:05:00 for five
			// minutes, which TimeSpan.Parse reads back.
			writer.WriteElementString("MaxTimeSpan", MaxTimeSpan.ToString());
		}

		public bool Equals(AutomaticAction other)
		{
			if (!base.Equals(other))
			{
				return false;
			}
			if (MaxTimeSpan != other.MaxTimeSpan)
			{
				return false;
			}
			return true;
		}

		public override bool Equals(object other)
		{
			if (!(other is AutomaticAction))
			{
				return false;
			}

			return Equals((AutomaticAction)other);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode() ^ MaxTimeSpan.GetHashCode();
		}

		public override string ToString()
		{
			// Appends the span to the base text, e.g. 3, 'Clean', automatically = True, 00:05:00.
			var sb = new StringBuilder();
			sb.Append(base.ToString());
			sb.Append(", ");
			sb.Append(MaxTimeSpan);
			return sb.ToString();
		}
	}
}
