/*
 * Holds a start force with change notification, supplies a view bound to itself, and reads and
 * writes the force as one XML child element in invariant culture.
 */
using System;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Globalization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses.DetermineSlope;

namespace WELRORA.CondorSigma;

public class DetermineSlope : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<DetermineSlope> {
    double _startForce;
    public double StartForce {
        get {
            return _startForce;
        }
        set {
            var temp = value;
            // Only an actual change raises notification.
            if (temp != _startForce) {
                _startForce = temp;
                OnPropertyChanged(nameof(StartForce));
            }
        }
    }


    /// <summary>
    /// Each access builds a new control whose DataContext is this instance.
    /// </summary>
    public UIElement UserControl => new UserControlDetermineSlope() { DataContext = this };

    public XmlSchema GetSchema() { return null; }

    public void ReadXml(XmlReader reader) {
        while (reader.Read()) {
            XmlNodeType nType = reader.NodeType;
            switch (nType) {
            case XmlNodeType.Element: {
                    string rootName = reader.Name;
                    switch (rootName) {
                    case "StartForce": {
                            // There is no empty-element check here, so <StartForce/> gives empty
                            // text and Double.Parse throws a FormatException.
                            StartForce = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            break;
                        }

                    default: {
                            XmlUtils.HandleUnhandledElement(reader, rootName, GetType(), throwException: false);
                            break;
                        }
                    }
                    break;
                }

            case XmlNodeType.EndElement: {
                    reader.ReadEndElement(); // we are reading the end element now, since we're done with reading. This makes sure this reader here won't mess with other readers
                    return;
                }
            }
        }
    }

    public void WriteXml(XmlWriter writer) {
        // The force is written in round-trip form, matching the invariant parse in ReadXml.
        writer.WriteElementString("StartForce", StartForce.ToString("R", CultureInfo.InvariantCulture));
    }

    public bool Equals(DetermineSlope other) {
        // other is dereferenced without a null check, so a null argument throws
        // NullReferenceException; Equals(object) filters null out before calling this.
        if (StartForce != other.StartForce) return false;
        return true;
    }

    public override bool Equals(object other) {
        if (!(other is DetermineSlope)) { return false; }
        return Equals((DetermineSlope)other);
    }

    public override int GetHashCode() {
        return StartForce.GetHashCode();
    }

    public override string ToString() {
        // No culture is given, so the value is formatted in the current culture; for example 1.5
        // shows as "StartForce: 1,5" under a comma-decimal culture.
        return String.Format("{0}: {1}", nameof(StartForce), StartForce);
    }
}
