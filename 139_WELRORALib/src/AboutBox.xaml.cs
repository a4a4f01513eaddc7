using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;

namespace WELRORA.Lib
{
  class ListItem
  {
    public string Name { get; set; }
    public string Version { get; set; }
    public string Location { get; set; }
  }

  public partial class AboutBox : Window
  {
    private Assembly executingAssembly;

    public AboutBox(Assembly executingAssembly)
    {
      this.executingAssembly = executingAssembly;

      InitializeComponent();

      this.Title = String.Format(CultureInfo.CurrentCulture, "About {0}", AssemblyTitle);
      this.lblProductName.Content = AssemblyProduct;
      this.lblVersion.Content = String.Format(CultureInfo.CurrentCulture, "Version {0}", AssemblyVersion);
      this.lblCopyright.Content = AssemblyCopyright;

      FillOutAssemblyNames();
    }

    /// <summary>
    /// Lists every loaded assembly whose company attribute is exactly "WELRORA"; the match is
    /// case-sensitive, and assemblies loaded later are not listed.
    /// </summary>
    void FillOutAssemblyNames()
    {
      foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
      {

        Attribute[] attributes = Attribute.GetCustomAttributes(assembly, typeof(AssemblyCompanyAttribute));

        foreach (Attribute attribute in attributes)
        {
          AssemblyCompanyAttribute att = attribute as AssemblyCompanyAttribute;
          if (att!=null)
            if(att.Company == "WELRORA")
            {
              AssemblyName assemblyName = assembly.GetName();

              // Dynamic assemblies may return an empty Location.
              this.lvDescription.Items.Add(new ListItem() { Name = assemblyName.Name, Version = assemblyName.Version.ToString(), Location = assembly.Location });
            }
        }
      }
    }

    #region Assembly Attribute Accessors

    string AssemblyTitle
    {
      get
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
        // If there was no Title attribute, or if the Title attribute was the empty string, return the .exe name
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

    string AssemblyDescription
    {
      get
      {
        // Get all Description attributes on this assembly
        object[] attributes = executingAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
        // If there aren't any Description attributes, return an empty string
        if (attributes.Length == 0)
          return "";
        // If there is a Description attribute, return its value
        return ((AssemblyDescriptionAttribute)attributes[0]).Description;
      }
    }

    string AssemblyProduct
    {
      get
      {
        // Get all Product attributes on this assembly
        object[] attributes = executingAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
        // If there aren't any Product attributes, return an empty string
        if (attributes.Length == 0)
          return "";
        // If there is a Product attribute, return its value
        return ((AssemblyProductAttribute)attributes[0]).Product;
      }
    }

    string AssemblyCopyright
    {
      get
      {
        // Get all Copyright attributes on this assembly
        object[] attributes = executingAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
        // If there aren't any Copyright attributes, return an empty string
        if (attributes.Length == 0)
          return "";
        // If there is a Copyright attribute, return its value
        return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
      }
    }

    string AssemblyCompany
    {
      get
      {
        // Get all Company attributes on this assembly
        object[] attributes = executingAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
        // If there aren't any Company attributes, return an empty string
        if (attributes.Length == 0)
          return "";
        // If there is a Company attribute, return its value
        return ((AssemblyCompanyAttribute)attributes[0]).Company;
      }
    }
    #endregion
  }
}
