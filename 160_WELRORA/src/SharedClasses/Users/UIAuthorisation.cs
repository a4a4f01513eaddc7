using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses.Users
{
    /// <summary>
    /// This class holds the required information to hide or disable a framework element.
    /// </summary>
    public class UIAuthorisation : IXmlSerializable, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Name of the user control. this is the class name.
        /// </summary>
        public string UCName { get; set; }

        /// <summary>
        /// The key string of this class. this is the name of the framework element.
        /// </summary>
        public string UAName { get; set; }

        /// <summary>
        /// Description of the user control class.
        /// </summary>
        public string UCText { get; set; }

        /// <summary>
        /// The type of the framework element.
        /// </summary>
        public string UAType { get; set; }

        /// <summary>
        /// The value of the tooltip.
        /// </summary>
        public string UAText { get; set; }

        /// <summary>
        /// Image of the control.
        /// </summary>
        public ImageSource UAImage { get; set; }

        /// <summary>
        /// Event for Visibility property.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Defaults to Visible, the enum's zero value, even when the default constructor is used.
        /// </summary>
        private Visibility _UAVisibility;

        /// <summary>
        /// Indicator property to show or hide a framework element.
        /// </summary>
        public Visibility UAVisibility 
        {
            get { return _UAVisibility; }
            // Raises PropertyChanged only on an actual change, so bindings are not refreshed for
            // repeated equal assignments.
            set { if (_UAVisibility != value) { _UAVisibility = value; this.OnPropertyChanged("UAVisibility"); } }
        }

        /// <summary>
        /// Starts true so that an instance made by the default constructor, or read from XML
        /// without UAEnabled, stays enabled.
        /// </summary>
        private bool _UAEnabled = true;

        /// <summary>
        /// Indicator property to enable or disable a framework element.
        /// </summary>
        public bool UAEnabled 
        {
            get { return _UAEnabled; }
            set { if (_UAEnabled != value) { _UAEnabled = value; this.OnPropertyChanged("UAEnabled"); } }
        }

        /// <summary>
        /// Name of the root element that ends the deserialization of this instance.
        /// </summary>
        public string GenericRootElementName = "UIAuthorisation";

        /// <summary>
        /// Default constructor is used in serialization.
        /// </summary>
        public UIAuthorisation() { }

        /// <summary>
        /// Constructor used to create an instance of UiAuthorisation.
        /// </summary>
        /// <param name="ucName">User control name.</param>
        /// <param name="uaName">Framework element name.</param>
        /// <param name="ucText">User control display name.</param>
        /// <param name="uaType">Framework element type.</param>
        /// <param name="uaText">Framework element tooltip or description.</param>
        /// <param name="uaImage">Image of a framework element, may be null.</param>
        public UIAuthorisation(string ucName, string uaName, string ucText, string uaType, string uaText, Image uaImage=null)
        {
            this.UCName = ucName;
            this.UAName = uaName;
            this.UCText = ucText;
            this.UAType = uaType;
            this.UAText = uaText;
            // Only the image's Source is kept, not the Image control itself.
            this.UAImage = (uaImage != null) ? uaImage.Source : null;
            this.UAVisibility = Visibility.Visible;
            this.UAEnabled = true;
        }

        /// <summary>
        /// Copy this instance of UIAuthorisation.
        /// </summary>
        /// <returns>Returns a copy of this instance.</returns>
        public UIAuthorisation CopyAuthorisation()
        {
            // The constructor resets visibility and enabled, and it takes an Image, not an
            // ImageSource. So these three values are set afterwards in the initializer to carry
            // over this instance's state.
            return new UIAuthorisation(this.UCName, this.UAName, this.UCText, this.UAType, this.UAText)
            {
                UAImage = this.UAImage,
                UAVisibility = this.UAVisibility,
                UAEnabled = this.UAEnabled
            };
        }

        /// <summary>
        /// Clone this instance of UIAuthorisation into another instance.
        /// </summary>
        /// <param name="authorisation"> The authorisation to clone </param>
        public void Clone(UIAuthorisation authorisation)
        {
            // Writes into the given instance; a null argument throws. The target raises
            // PropertyChanged only for UAVisibility and UAEnabled, and only when they differ.
            authorisation.UCName = this.UCName;
            authorisation.UCText = this.UCText;
            authorisation.UAVisibility = this.UAVisibility;
            authorisation.UAType = this.UAType;
            authorisation.UAText = this.UAText;
            authorisation.UAName = this.UAName;
            authorisation.UAImage = this.UAImage;
            authorisation.UAEnabled = this.UAEnabled;
        }

        /// <summary>
        /// Generic on property changed event.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Create a string object of this instance.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString()
        {
            return this.UCName + " " + this.UAName + " " + this.UAText + " " + this.UAVisibility.ToString() + " " + this.UAEnabled;
        }
        
        /// <summary>
        /// Indicates if the user has access to the framework element.
        /// </summary>
        /// <returns>True if authorized, false otherwise.</returns>
        public bool IsAuthorized()
        {
            // Both conditions must hold: a disabled element, or one that is Hidden or Collapsed,
            // counts as not authorized.
            if (UAEnabled && (UAVisibility == Visibility.Visible))
                return true;
            return false;
        }

        #region IXmlSerializable Members

        /// <summary>
        /// Create an instance of the XMLSchema
        /// </summary>
        /// <returns>Returns null.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Serialize this instance of UIAuthorisation.
        /// </summary>
        /// <param name="writer">The xml writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            // The element name comes from the runtime type name, and ReadXml stops only at an end
            // element named GenericRootElementName, so the two must match. Only UCName, UAName,
            // UAVisibility and UAEnabled are written, so UCText, UAType, UAText and UAImage are
            // not restored by ReadXml.
            writer.WriteStartElement(this.GetType().Name); // User Authorisation
            writer.WriteElementString("UCName", UCName);
            writer.WriteElementString("UAName", UAName);
            // The enum name written here is what Enum.Parse reads back in ReadXml. Renaming the
            // element names breaks reading of files saved earlier.
            writer.WriteElementString("UAVisibility", UAVisibility.ToString());
            writer.WriteElementString("UAEnabled", UAEnabled.ToString());
            writer.WriteEndElement();
        }
    
        /// <summary>
        /// Reader used to deserialize this instance of UIAuthorisation.
        /// </summary>
        /// <param name="reader">The Xml reader.</param>
        public void ReadXml(XmlReader reader)
        {
            // Reads up to the end element named GenericRootElementName. Unknown elements are
            // skipped, and missing ones keep their current values (UAEnabled stays true,
            // UAVisibility stays Visible). An unknown visibility name or a non-boolean UAEnabled
            // text throws.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "UCName":
                                UCName = reader.ReadString();
                                break;
                            case "UAName":
                                UAName = reader.ReadString();
                                break;
                            case "UAVisibility":
                                UAVisibility = (Visibility) Enum.Parse(typeof(Visibility), reader.ReadString());
                                break;
                            case "UAEnabled":
                                UAEnabled = bool.Parse(reader.ReadString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement: //when you "jump" in your XML elements, the end elements are also read - these should be ignored in code (normally empty)
                        // Returning here leaves the reader on this end element.
                        if (reader.Name == this.GenericRootElementName) //This is usually root element of this class
                            return; //Reader should be positioned at end element
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
       

        #region Methods

        /// <summary>
        /// Method to hide or disable a framework element in a given window.
        /// Please ensure the list of framework elements is representative of this view.
        /// </summary>
        /// <param name="containingWindowOrUserControl">The framework element in which the authorisation is performed.</param>
        /// <param name="uiAuthorizations">A list of framework element that are allowed to be disabled or hidden.</param>
        public static void SetUiElementsWithAuthorizations(FrameworkElement containingWindowOrUserControl, IEnumerable<UIAuthorisation> uiAuthorizations)
        {
            // A null list leaves every element as it is.
            if (uiAuthorizations == null)
                return;

            // One exception ends the loop; elements already set keep their new state and later
            // entries are not applied.
            try
            {
                foreach (UIAuthorisation ag in uiAuthorizations)
                {
                    // Names that are not found in the namescope, or that resolve to something
                    // other than a UIElement, are skipped silently.
                    var el = containingWindowOrUserControl.FindName(ag.UAName) as UIElement;
                    if (el != null)
                    {
                        // Any stored value other than Collapsed, including Hidden, makes the
                        // element Visible.
                        if (ag.UAVisibility == Visibility.Collapsed)
                        {
                            if (el is TabItem)
                                el.Visibility = Visibility.Hidden; //Do not use collapsed for tab item element
                            else
                                el.Visibility = Visibility.Collapsed;
                        }
                        else
                            el.Visibility = Visibility.Visible;

                        // Enabled state is applied whatever the visibility, so a visible element
                        // can still be disabled.
                        el.IsEnabled = ag.UAEnabled;    
                    }
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }

        }

        /// <summary>
        /// Creates a list of UiAuthorisations from a list of framework elements.
        /// </summary>
        /// <param name="elements">Collection of framework element (The generic specifies that it can be of any derived type of the framework element).</param>
        /// <param name="className">Key string of the user control.</param>
        /// <param name="description">Displayed name in the administrator tool side.</param>
        /// <returns>List of UiAuthorisation.</returns>
        [Obsolete("Use overload that accepts images")]
        public static List<UIAuthorisation> AddFrameworkElements(IEnumerable<FrameworkElement> elements, string className, string description)
        {
            List<UIAuthorisation> userUAuthorized = new List<UIAuthorisation>();

            foreach (FrameworkElement element in elements)
            {
                // ToolTip is taken only when it is a string; any other tooltip content gives null
                // text. No image is recorded.
                userUAuthorized.Add(new UIAuthorisation(className, element.Name, description, element.GetType().Name, element.ToolTip as string));
            }

            return userUAuthorized;
        }

        /// <summary>
        /// Creates a list of UiAuthorisations from a list of framework elements.
        /// </summary>
        /// <param name="frameworkElementsWithSeparateImage">Collection of framework element with separately specified 24x24 image.</param>
        /// <param name="className">Key string of the user control.</param>
        /// <param name="description">Displayed name in the administrator tool side.</param>
        /// <returns>List of UiAuthorisation.</returns>
        public static List<UIAuthorisation> AddFrameworkElements(IEnumerable<FrameworkElementWithSeparateImage> frameworkElementsWithSeparateImage, string className, string description)
        {
        var userUAuthorized = new List<UIAuthorisation>();

            foreach (var elementAndImage in frameworkElementsWithSeparateImage)
            {
                var element = elementAndImage.FrameworkElement;
                var image = elementAndImage.Image;
                // The separately given image, not the element itself, supplies UAImage through its
                // Source.
                userUAuthorized.Add(new UIAuthorisation(className, element.Name, description, element.GetType().Name, element.ToolTip as string, image));
            }

            return userUAuthorized;
        }

        #endregion Methods
    }
}
