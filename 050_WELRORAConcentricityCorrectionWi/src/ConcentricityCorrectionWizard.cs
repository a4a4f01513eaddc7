/*
 * Builds the concentricity correction wizard windows and manages the files they use. Set must be
 * called first: it stores the tester, rights evaluator, SPC settings and application directories
 * in static fields and copies the pull and shear scripts from embedded resources into the Halcon
 * directory. The factory methods build a view model from the tester and its currently active
 * sensor assembly, attach it to a view, and return null while no tester is set. The path helpers
 * find the scripts and a picture folder. MakeZippedBackup archives the pictures together with a
 * script.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows;
using WELRORA.ConcentricityCorrectionWizard.ViewModels;
using WELRORA.ConcentricityCorrectionWizard.Views;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.ConcentricityCorrectionWizard
{
    public static class ConcentricityCorrectionWizard
    {
        /// <summary>
        /// All four dependencies are assigned only in Set; before that the factories return null
        /// and GetScriptDirectory returns null.
        /// </summary>
        private static IUserRightsEvaluator _userRightsEvaluator;

        private static ITester _tester;

        private static ISPCDataProviderSettings _spcdataprovidersettings;

        private static IApplicationDirectories _applicationDirectories;

        private const string pullScriptName = "PullConcentricity.hdev";

        private const string shearScriptName = "ShearConcentricity.hdev";

        private const string concentricityDirectoryName = "ConcentricityWizard";

        /// <summary>
        /// The application directories must not be null: VerifyIfScriptsAreAvailable reads
        /// HalconDir from them without a null check, so Set would throw.
        /// </summary>
        public static void Set(ITester tester, IUserRightsEvaluator userRightsEvaluator, ISPCDataProviderSettings spcdataprovidersettings, IApplicationDirectories applicationdirectories)
        {
            _tester = tester;
            _userRightsEvaluator = userRightsEvaluator;
            _spcdataprovidersettings = spcdataprovidersettings;
            _applicationDirectories = applicationdirectories;

            VerifyIfScriptsAreAvailable();
        }

        public static UIElement GetImageProcessingControl(string scriptname, IConcentricityData concentricitydata)
        {
            return null;
        }

        /// <summary>
        /// Returns the plain wizard as a UserControl, not as a window.
        /// </summary>
        public static UIElement GetConcentricityCorrectionWizard()
        {
            if (_tester != null)
            {
                var wizardsettingsviewmodel = new ViewModelConcentricityCorretionWizard(_tester, _tester.CurrentlyActiveSensorAssembly);
                return new ViewConcentricityCorrectionWizard { DataContext = wizardsettingsviewmodel };
            }

            return null;
        }

        /// <summary>
        /// Wires the views both ways: the imprint view model keeps both windows, and the
        /// information view model keeps the imprint window and its view model. The information
        /// window is returned, so it is shown first.
        /// </summary>
        public static UIElement GetConcentricityCorrectionWithImprintWizard()
        {
            if (_tester != null)
            {
                var wizardsettingsviewmodel = new ViewModelConcentricityCorrectionWithImprintWizard(_tester, _tester.CurrentlyActiveSensorAssembly);

                var viewconcentricitycorrectionwithimprintwizard = new ViewConcentricityCorrectionWithImprintWizard { DataContext = wizardsettingsviewmodel };

                wizardsettingsviewmodel.viewConcentricityCorrectionWithImprintWizard = viewconcentricitycorrectionwithimprintwizard;


                var viewmodelconcentricitycorrectionwithimprintinformationwizard = new ViewModelConcentricityCorrectionWithImprintInformationWizard()
                {
                    Wizard = viewconcentricitycorrectionwithimprintwizard,
                    _imprintWizardViewModel = wizardsettingsviewmodel
                };


                var viewconcentricitycorrectionwithimprintinformationwizard = new ViewConcentricityCorrectionWithImprintInformationWizard { DataContext = viewmodelconcentricitycorrectionwithimprintinformationwizard };

                wizardsettingsviewmodel.viewConcentricityCorrectionWithImprintInformationWizard = viewconcentricitycorrectionwithimprintinformationwizard;

                return viewconcentricitycorrectionwithimprintinformationwizard;
            }

            return null;
        }

        /// <summary>
        /// Reuses the plain wizard view model and view, wrapped in the information window; unlike
        /// the imprint variant, no imprint view model is passed to it.
        /// </summary>
        public static UIElement GetConcentricityCorrectionWithComputerVisionWizard()
        {
            if (_tester != null)
            {
                var wizardsettingsviewmodel = new ViewModelConcentricityCorretionWizard(_tester, _tester.CurrentlyActiveSensorAssembly);

                var viewcontroller = new ViewConcentricityCorrectionWizard { DataContext = wizardsettingsviewmodel };


                var viewmodelconcentricitycorrectionwithimprintinformationwizard = new ViewModelConcentricityCorrectionWithImprintInformationWizard()
                {
                    Wizard = viewcontroller
                };


                var viewconcentricitycorrectionwithimprintinformationwizard = new ViewConcentricityCorrectionWithImprintInformationWizard { DataContext = viewmodelconcentricitycorrectionwithimprintinformationwizard };

                return viewconcentricitycorrectionwithimprintinformationwizard;
            }

            return null;
        }

        public static IUserRightsEvaluator GetUserRightsEvaluator()
        {
            return _userRightsEvaluator;
        }

        /// <summary>
        /// Returns the full path to the script inside the Halcon directory; if that directory is
        /// null, Path.Combine throws ArgumentNullException.
        /// </summary>
        public static string GetPullScriptName()
        {
            return Path.Combine(GetScriptDirectory(), pullScriptName);
        }
        public static string GetShearScriptName()
        {
            return Path.Combine(GetScriptDirectory(), shearScriptName);
        }

        /// <summary>
        /// Returns null if no picture directory is configured or it does not exist on disk.
        /// Otherwise it returns the ConcentricityWizard subfolder and creates it if needed, so
        /// "Pics" becomes "Pics\ConcentricityWizard".
        /// </summary>
        public static string GetPictureDirectory()
        {
            var pictureDir = _applicationDirectories?.PictureDir;

            if (pictureDir != null && Directory.Exists(pictureDir))
            {
                pictureDir = Path.Combine(pictureDir, concentricityDirectoryName);

                if (!Directory.Exists(pictureDir))
                {
                    Directory.CreateDirectory(pictureDir);
                }

                return pictureDir;
            }

            return null;
        }

        public static void MakeZippedBackup(string scriptname)
        {
            string scriptDir = GetScriptDirectory();

            string pictureDir = GetPictureDirectory();

            // The script is copied into the picture folder, overwriting any earlier copy, so that
            // the archive holds the pictures together with the script used.
            string tempfile = Path.Combine(pictureDir, Path.GetFileName(scriptname));
            File.Copy(scriptname, tempfile, true);

            // The archive goes to the script directory and is named "Concentricity_" plus a
            // 14-digit local timestamp. Two backups within the same second get the same name, and
            // CreateFromDirectory throws if that archive already exists.
            ZipFile.CreateFromDirectory(pictureDir,
                Path.Combine(scriptDir,
                    string.Format("{0}{1}.zip", "Concentricity_", string.Format("{0:yyyyMMddHHmmss}", DateTime.Now))));

            // Removes the temporary copy so the picture folder keeps only pictures.
            File.Delete(tempfile);
        }

        /// <summary>
        /// The parts are joined by plain concatenation, so resourcedirectory must already end with
        /// a separator.
        /// </summary>
        private static Uri GetResourceLink(string resourcefilename, string resourcedirectory)
        {
            return new Uri(resourcedirectory + "Resources/" + resourcefilename, UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Both scripts are extracted into the Halcon directory on each call to Set.
        /// </summary>
        private static void VerifyIfScriptsAreAvailable()
        {
            var scriptdirectory = _applicationDirectories.HalconDir;

            var targetdirectory = Utils.TypeToResourceDirectoryInPackNotation(typeof(ViewModelConcentricityCorretionWizard));

            Utils.ExtractResource(GetResourceLink(pullScriptName, targetdirectory), scriptdirectory, false);
            Utils.ExtractResource(GetResourceLink(shearScriptName, targetdirectory), scriptdirectory, false);
        }

        private static string GetScriptDirectory()
        {
            return _applicationDirectories?.HalconDir;
        }
    }
}
