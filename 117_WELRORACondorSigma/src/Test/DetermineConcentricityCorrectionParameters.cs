/*
 * Offers three named ways to determine concentricity correction parameters, each returning
 * Parameter1 = 2, plus a selector that picks a wizard by display name. The selector compares the
 * given name with With Computer Vision, then With Imprint, and otherwise falls back to the manual
 * entry, whose Wizard is null. It keeps the given name even when nothing matched, and its own
 * DetermineParameters throws NotSupportedException.
 */
using System;
using WELRORA.ConcentricityCorrectionWizard;
using WELRORA.SigmaInterfaces;

namespace Test
{
    public class DetermineConcentricityCorrectionParametersManually : IDetermineConcentricityCorrectionParameters
    {
        public string Name => "Manually";

        public System.Windows.UIElement Wizard => null;

        public ConcentricityCorrectionParameters DetermineParameters()
        {
            return new ConcentricityCorrectionParameters()
            {
                Parameter1 = 2,
            };
        }
    }

    public class DetermineConcentricityCorrectionParametersWithImprint : IDetermineConcentricityCorrectionParameters
    {
        public string Name => "With Imprint";

        public System.Windows.UIElement Wizard => ConcentricityCorrectionWizard.GetConcentricityCorrectionWithImprintWizard();

        public ConcentricityCorrectionParameters DetermineParameters()
        {
            return new ConcentricityCorrectionParameters()
            {
                Parameter1 = 2,
            };
        }
    }

    public class DetermineConcentricityCorrectionParametersWithComputerVision : IDetermineConcentricityCorrectionParameters
    {
        public string Name => "With Computer Vision";

        public System.Windows.UIElement Wizard => ConcentricityCorrectionWizard.GetConcentricityCorrectionWithComputerVisionWizard();

        public ConcentricityCorrectionParameters DetermineParameters()
        {
            return new ConcentricityCorrectionParameters()
            {
                Parameter1 = 2,
            };
        }
    }


    public class DetermineConcentricityCorrectionParameters : IDetermineConcentricityCorrectionParameters
    {
        public string Name { get; set; }

        public System.Windows.UIElement Wizard { get; set; }

        public DetermineConcentricityCorrectionParameters(string correctionName)
        {
            GetSelectedConcentricityCorrectionWizard(correctionName);
        }

        /// <summary>
        /// All three instances are created on each call, but Wizard is read only from the matching
        /// one, so only that wizard factory runs; e.g. With Imprint calls only
        /// GetConcentricityCorrectionWithImprintWizard.
        /// </summary>
        private void GetSelectedConcentricityCorrectionWizard(string correctionName)
        {
            var determine_original = new DetermineConcentricityCorrectionParametersManually();
            var determine_imprint = new DetermineConcentricityCorrectionParametersWithImprint();
            var determine_vision = new DetermineConcentricityCorrectionParametersWithComputerVision();

            if (determine_vision.Name == correctionName)
            {
                Wizard = determine_vision.Wizard;
            }
            else if (determine_imprint.Name == correctionName)
            {
                Wizard = determine_imprint.Wizard;
            }
            else
            {
                // Any unmatched name, including null or Manually, ends up here and leaves Wizard
                // null.
                Wizard = determine_original.Wizard;
            }

            Name = correctionName;
        }

        public ConcentricityCorrectionParameters DetermineParameters()
        {
            throw new NotSupportedException();
        }
    }
}
