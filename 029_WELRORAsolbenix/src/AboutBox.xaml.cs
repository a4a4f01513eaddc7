using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Runtime.InteropServices;
using System.Reflection;

namespace WELRORA.solbenix
{
    /// <summary>
    /// AboutBox.xaml에 대한 상호 작용 논리
    /// </summary>
    [ComVisible(false)]
    public partial class AboutBox : Window
    {
        private Assembly executingAssembly;
        public AboutBox(Assembly executingAssembly)
        {
            // set the executing assembly if not null
            if (executingAssembly != null)
            {
                // Left null when no assembly is passed; every attribute accessor then returns
                // null, except AssemblyTitle, which can still fall back to the entry assembly.
                this.executingAssembly = executingAssembly;
            }

            // InitializeComponent must run before the labels are touched, because the named
            // controls are only created here.
            InitializeComponent();

            // With no assembly, the title and labels keep their XAML defaults, but the component
            // list below is still filled.
            if (executingAssembly != null)
            {
                // update the GUI with the values from the executing assembly
                this.Title = String.Format(System.Globalization.CultureInfo.CurrentCulture, "About {0}", AssemblyTitle);
                lblProductName.Content = AssemblyProduct;
                lblVersion.Content = String.Format(System.Globalization.CultureInfo.CurrentCulture, "Version {0}", AssemblyVersion);
                lblCopyright.Content = AssemblyCopyright;
            }

            // This runs whether or not an assembly was given, since it scans the whole AppDomain
            // rather than executingAssembly.
            FillOutAssemblyNames();
        }

        /// <summary>
        /// Lists only assemblies already loaded into the current AppDomain whose company attribute
        /// is exactly "WELRORA" (ordinal, case-sensitive); assemblies not yet loaded are not
        /// shown.
        /// </summary>
        private void FillOutAssemblyNames()
        {
            // Enumerate all loaded WELRORA assemblies
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var attributes = Attribute.GetCustomAttributes(assembly, typeof(AssemblyCompanyAttribute));
                foreach (var attribute in attributes)
                {
                    var companyAttribute = attribute as AssemblyCompanyAttribute;

                    // The "as" cast plus null check skips any attribute object that is not an
                    // AssemblyCompanyAttribute.
                    if (companyAttribute != null && companyAttribute.Company == "WELRORA")
                    {
                        // http://stackoverflow.com/questions/2092111/programmatically-retrieve-assemblyname-properties-from-a-file
                        AssemblyName assemblyName = assembly.GetName();

                        // Dynamic in-memory assemblies have no file, so Location may be empty for
                        // them. The GridView columns bind to these property names.
                        lvDescription.Items.Add(new ListItem() { Name = assemblyName.Name, Version = assemblyName.Version.ToString(), Location = assembly.Location });

                    }
                }
            }
        }

        #region Assembly Attribute Accessors

        string AssemblyTitle
        {
            get
            {
                if (executingAssembly != null)
                {
                    // Get all Title attributes on this assembly
                    object[] attributes = executingAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                    // If there is at least one Title attribute
                    if (attributes.Length > 0)
                    {
                        // Select the first one
                        AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                        // If it is not an empty string, return it
                        if (!string.IsNullOrEmpty(titleAttribute.Title))
                            return titleAttribute.Title;
                    }
                }

                // Fallback is the process entry assembly, not executingAssembly; GetEntryAssembly
                // can return null when called from unmanaged code.
                Assembly executingAssembly2 = Assembly.GetEntryAssembly();
                if (executingAssembly2 != null)
                {
                    // If there was no Title attribute, or if the Title attribute was the empty string, return the .exe name
                    return System.IO.Path.GetFileNameWithoutExtension(executingAssembly2.CodeBase);
                }

                return null;
            }
        }

        string AssemblyVersion
        {
            get
            {
                if (executingAssembly != null)
                {
                    // Version comes from the assembly name, not from AssemblyFileVersion or
                    // AssemblyInformationalVersion.
                    return executingAssembly.GetName().Version.ToString();
                }

                return null;
            }
        }

        string AssemblyDescription
        {
            get
            {
                if (executingAssembly != null)
                {

                    // Get all Description attributes on this assembly
                    object[] attributes = executingAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                    // If there aren't any Description attributes, return an empty string(it's not mandatory) 
                    if (attributes.Length == 0)
                        return "";
                    // If there is a Description attribute, return its value 
                    return ((AssemblyDescriptionAttribute)attributes[0]).Description;
                }

                return null;
            }
        }

        string AssemblyProduct
        {
            get
            {
                if (executingAssembly != null)
                {
                    // Get all Product attributes on this assembly
                    object[] attributes = executingAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                    // If there aren't any Product attributes, return an empty string(it's not mandatory) 
                    if (attributes.Length == 0)
                        return "";
                    // If there is a Product attribute, return its value 
                    return ((AssemblyProductAttribute)attributes[0]).Product;
                }

                return null;
            }
        }

        string AssemblyCopyright
        {
            get
            {
                if (executingAssembly != null)
                {
                    // Get all Copyright attributes on this assembly 
                    object[] attributes = executingAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                    // If there aren't any Copyright attributes, return an empty string(it's not mandatory) 
                    if (attributes.Length == 0)
                        return "";
                    // If there is a Copyright attribute, return its value 
                    return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
                }

                return null;
            }
        }

        string AssemblyCompany
        {
            get
            {
                if (executingAssembly != null)
                {
                    // Get all Company attributes on this assembly 
                    object[] attributes = executingAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                    // If there aren't any Company attributes, return an empty string(it's not mandatory) 
                    if (attributes.Length == 0)
                        return "";
                    // If there is a Company attribute, return its value 
                    return ((AssemblyCompanyAttribute)attributes[0]).Company;
                }
                return null;
            }

        }
        #endregion
    }

    /// <summary>
    /// A plain data holder for one ListView row; its property names must match the Binding paths in
    /// AboutBox.xaml.
    /// </summary>
    [ComVisible(false)]
    class ListItem 
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Location { get; set; }
    }
}
