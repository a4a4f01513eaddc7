using AutomationModel.Entries;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;

namespace AutomationModel
{
    /// <summary>
    /// A reference for other libraries to get the automation model library.
    /// </summary>
    public class Model
    {
        public void SetResourceCulture(User user)
        {
            var culture = user?.Culture;
            // With no user or no culture set, the resources fall back to the invariant culture.
            if (culture == null)
            {
                Resources.Culture = System.Globalization.CultureInfo.InvariantCulture;
                return;
            }

            Resources.Culture = culture;
        }
        public Automation GetAutomation(byte[] storedautomation, ITester tester)
        {
            Automation automation;
            // A null byte array means a new recipe, which is tied to the given tester.
            if (storedautomation == null)
            {
                automation = new Automation();
                //The tester is set to the automation as new automation because it is sent to the Host as a new automation
                automation.SetTester(tester);
            }
            else
                automation = Automation.GetAutomationFromByteArray(storedautomation, tester);


            return automation;
        }
    }
}
