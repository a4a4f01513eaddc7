using System;
using System.Reflection;
using System.Windows;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    [ComVisible(false)]
    public partial class AboutBox : Window
    {
        /// <summary>
        /// Assembly whose attributes fill the labels. The accessors read this field, so it is
        /// assigned before any of them runs.
        /// </summary>
        private Assembly executingAssembly;

        public AboutBox(Assembly executingAssembly)
        {
            this.executingAssembly = executingAssembly;
            // Must run before the labels are set, because it creates the named elements such as
            // lblProductName; touching them earlier would hit null fields.
            InitializeComponent();
            Title = String.Format(System.Globalization.CultureInfo.CurrentCulture, "About {0}",
                AssemblyTitle
                );
            lblProductName.Content = AssemblyProduct;
            lblVersion.Content = String.Format(System.Globalization.CultureInfo.CurrentCulture, "Version {0}",
                AssemblyVersion);
            lblCopyright.Content = AssemblyCopyright;
            FillOutAssemblyNames();
        }

        private void FillOutAssemblyNames()
        {
            // Only assemblies already loaded when the dialog is built are listed; ones loaded
            // later do not appear.
            foreach(Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Attribute[] attributes = Attribute.GetCustomAttributes(assembly, typeof(AssemblyCompanyAttribute));
                foreach (Attribute attribute in attributes)
                {
                    AssemblyCompanyAttribute assemblyCompanyAttribute = attribute as AssemblyCompanyAttribute;
                    if (assemblyCompanyAttribute != null)
                    {
                        // String == is an exact, case-sensitive comparison, so a company name that
                        // differs only in case is skipped.
                        if (assemblyCompanyAttribute.Company == "WELRORA")
                        {
                            AssemblyName an = assembly.GetName();
                            // Each row describes the matching assembly itself, not the assembly
                            // passed to the constructor.
                            lvDescription.Items.Add(
                                new ListItem {
                                    Name = an.Name,
                                    Version = an.Version.ToString(),
                                    Location = assembly.Location });
                        }
                    }
                }
            }
        }

        #region Assembly Attribute Accessors

        /// <summary>
        /// The fallback is used when the attribute is missing or its title is null or empty. It
        /// takes the file name without extension from the entry assembly's CodeBase, not from
        /// executingAssembly.
        /// </summary>
        string AssemblyTitle
        {
            get
            {
                object[] attributes = executingAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (!String.IsNullOrEmpty(titleAttribute.Title))
                    {
                        return titleAttribute.Title;
                    }
                }
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().CodeBase);
            }
        }

        string AssemblyVersion
        {
            get
            {
                return executingAssembly.GetName().Version.ToString();
            }
        }

        /// <summary>
        /// This and the following accessors return an empty string when the attribute is absent.
        /// Otherwise they return the first attribute's value, which may itself be null or empty.
        /// </summary>
        string AssemblyDescription
        {
            get
            {
                object[] attributes = executingAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        string AssemblyProduct
        {
            get
            {
                object[] attributes = executingAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        string AssemblyCopyright
        {
            get
            {
                object[] attributes = executingAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        string AssemblyCompany
        {
            get
            {
                object[] attributes = executingAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
        #endregion
    }

    [ComVisible(false)]
    class ListItem
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Location { get; set; }
    }
}
