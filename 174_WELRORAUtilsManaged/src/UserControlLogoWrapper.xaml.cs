using System;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// This class is used as a manner for plotting an IEncapsulatesDataToBePrinted object on a page together with its file name, company name and company logo.
    /// <para>This class can not be defined as internal because it is used to decorate all the other userinterfaces.</para>
    /// </summary>
    public partial class UserControlLogoWrapper : UserControl
    {
        /// <summary>
        /// True whenever the data is print destined for physical paper.
        /// </summary>
        private bool print;

        /// <summary>
        /// Constructor of the UserControlLogoWrapper
        /// </summary>
        public UserControlLogoWrapper()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor of the UserControlLogoWrapper
        /// </summary>
        /// <param name="encapsulatedData">The wrapping user interface around this class is a IEncapsulatesDataToBePrinted</param>
        /// <param name="print">True whenever the data is print destined for physical paper.</param>
        public UserControlLogoWrapper(IEncapsulatesDataToBePrinted encapsulatedData, bool print) : this()
        {
            // This must be set before WrapUserControl, which reads it to choose the print layout.
            this.print = print;
            // With null data the control shows only the empty header.
            if (encapsulatedData != null)
            {
                WrapUserControl(encapsulatedData);
            }
        }

        /// <summary>
        /// This function wraps the input userinterface around several decorators
        /// </summary>
        /// <param name="encapsulatedData">IEncapsulatesDataToBePrinted</param>
        public void WrapUserControl(IEncapsulatesDataToBePrinted encapsulatedData)
        {
            // For paper the last child is not stretched, so the printed element keeps its own size
            // instead of filling the page.
            if (print)
            {
                outerDockpanel.LastChildFill = false;
            }
            // Children are added, not replaced, so each call places another element below the
            // header.
            // An element kept by the data may still sit in the wrapper of an earlier preview or
            // print; it is taken off that panel first, as an element can have one parent only.
            var element = encapsulatedData.GetUIElementToPrint(print);
            ((element as System.Windows.FrameworkElement)?.Parent as Panel)?.Children.Remove(element);
            placeHolderGraph.Children.Add(element);
            placeHolderFileName.Text = encapsulatedData.FileName;
            placeHolderCompanyName.Text = encapsulatedData.CompanyString;
            placeHolderCompanyLogo.Source = GetCompanyLogo(encapsulatedData.CompanyLogoLocation);
        }

        /// <summary>
        /// Get the company logo
        /// </summary>
        /// <param name="relativeCompanyLogoLocation">absolute path, or path relative to the directory of the executable</param>
        /// <returns>the logo image, or null when it cannot be loaded</returns>
        private static BitmapImage GetCompanyLogo(string relativeCompanyLogoLocation)
        {
            try
            {
                string abslocation;
                // A relative path resolves against the executable's folder, not the current
                // working directory.
                if (Path.IsPathRooted(relativeCompanyLogoLocation))
                {
                    abslocation = relativeCompanyLogoLocation;
                }
                else
                {
                    abslocation = Path.Combine(Path.GetDirectoryName(
                        Assembly.GetEntryAssembly().Location //exe                        
                        ),
                        relativeCompanyLogoLocation);
                }

                // A missing file gives null without reporting an error.
                if (File.Exists(abslocation))
                {
                    var customsourceIco = new BitmapImage();
                    customsourceIco.BeginInit();
                    customsourceIco.UriSource = new Uri(abslocation, UriKind.RelativeOrAbsolute);
                    customsourceIco.EndInit();
                    return customsourceIco;
                }
            }
            catch(System.IO.IOException ioexception)
            {
                Utils.HandleException(ioexception);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            // Reached after any failure, including a null path, once the exception has gone to
            // Utils.HandleException.
            return null;
        }
    }
}
