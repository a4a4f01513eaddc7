using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// The type name and every public property and field with its value, e.g.
        /// "JigInfo: StartVelocity=500; Distance=5000; ...", for logs and ToString.
        /// </summary>
        public static string AnyClassToString(object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            Type type = obj.GetType();
            StringBuilder sb = new StringBuilder(type.Name + ":");
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.GetIndexParameters().Length == 0)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, " {0}={1};", property.Name, property.GetValue(obj, null));
                }
            }
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, " {0}={1};", field.Name, field.GetValue(obj));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Attributes for an XmlAttributeOverrides entry that let a member declared as a base type
        /// hold any of the given derived types (one element name per type). Null gives none.
        /// </summary>
        public static XmlAttributes GetXmlAttributes(Type[] types)
        {
            XmlAttributes attributes = new XmlAttributes();
            if (types != null)
            {
                foreach (Type type in types)
                {
                    attributes.XmlElements.Add(new XmlElementAttribute(type.Name, type));
                }
            }
            return attributes;
        }

        /// <summary>
        /// Serializes obj into file, with the comment (if any) at the top of the document.
        /// </summary>
        public static void XmlWrite(string file, object obj, XmlAttributeOverrides overrides, string comment)
        {
            XmlWrite(new XmlSerializer(obj.GetType(), overrides), file, obj, comment);
        }

        public static void XmlWrite(XmlSerializer serializer, string file, object obj, string comment = null)
        {
            using (XmlWriter writer = XmlWriter.Create(file, MyXmlWriterSettings))
            {
                writer.WriteStartDocument();
                if (comment != null)
                {
                    writer.WriteComment(comment);
                }
                serializer.Serialize(writer, obj);
            }
            Trace.WriteLine("XmlWrite('" + file + "')");
        }

        /// <summary>
        /// True when both are null, or have the same length and equal elements.
        /// </summary>
        public static bool ArraysEqual(Array a1, Array a2)
        {
            if (a1 == null || a2 == null)
            {
                return a1 == a2;
            }
            if (a1.Length != a2.Length)
            {
                return false;
            }
            for (int i = 0; i < a1.Length; i++)
            {
                if (!Equals(a1.GetValue(i), a2.GetValue(i)))
                {
                    return false;
                }
            }
            return true;
        }

        public static MessageBoxResult MessageBoxShow(this Window owner, string text, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return MessageBoxImpl.MessageBoxShow(owner, text, button, icon, defaultResult);
        }

        public static void MessageBoxNotYetImplemented(Window owner)
        {
            MessageBoxImpl.MessageBoxShow(owner, "Not yet implemented", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
        }

        /// <summary>
        /// Creates the directories that do not exist yet; null or empty names are skipped.
        /// </summary>
        public static void CreateDirectories(params string[] directories)
        {
            foreach (string directory in directories)
            {
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }
        }

        /// <summary>
        /// Traces the text as a header, so the start of an action stands out in the log.
        /// </summary>
        public static void DisplayHeader(string text)
        {
            Trace.WriteLine(new string('=', 20) + " " + text + " " + new string('=', 20));
        }

        public static void LogFunctionCall(object classType, string functionName)
        {
            Trace.WriteLine(classType.GetType().Name + "." + functionName + "()");
        }

        /// <summary>
        /// Greys the window's content while a dialog is shown over it (showingDialog true) and
        /// restores it afterwards.
        /// </summary>
        public static void IndicateShowingDialog(Window window, bool showingDialog)
        {
            UIElement content = window.Content as UIElement;
            if (content != null)
            {
                content.Opacity = showingDialog ? 0.5 : 1.0;
            }
        }

        /// <summary>
        /// Writes the text of every text box under root to its binding source, so edits not yet
        /// committed (the box still has the focus) are not lost.
        /// </summary>
        public static void DoDataExchangeUpdateDataContext(DependencyObject root)
        {
            TextBox textBox = root as TextBox;
            if (textBox != null)
            {
                textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
            foreach (object child in LogicalTreeHelper.GetChildren(root))
            {
                DependencyObject dependencyObject = child as DependencyObject;
                if (dependencyObject != null)
                {
                    DoDataExchangeUpdateDataContext(dependencyObject);
                }
            }
        }
    }
}
