/*
 * Edits a SetDigitalIOEntry. It loads the provider names offered by the entry's tester and lists
 * the digital outputs of the entry's chosen provider, each paired with its position. The
 * constructor builds the output list once and then listens to the entry's PropertyChanged, so
 * choosing another provider rebuilds the list. An exception during construction is passed to
 * Utils.HandleException instead of propagating.
 */
using AutomationModel.Entries;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    internal class ViewModelSetDigitalIO : SimpleINotifyPropertyChangedImplementation
    {
        private IServicesForAutomation servicesForAutomation;

        private SetDigitalIOEntry _setDigitalIOEntry;
        public SetDigitalIOEntry SetDigitalIOEntry
        {
            get { return _setDigitalIOEntry; }
            set
            {
                if (_setDigitalIOEntry != value)
                {
                    _setDigitalIOEntry = value;
                    OnPropertyChanged(nameof(SetDigitalIOEntry));
                }
            }
        }

        private List<string> _digitalIOProviders;
        public List<string> DigitalIOProviders
        {
            get { return _digitalIOProviders; }
            set
            {
                if (_digitalIOProviders != value)
                {
                    _digitalIOProviders = value;
                    OnPropertyChanged(nameof(DigitalIOProviders));
                }
            }
        }

        private List<OutputSelectionHelper> _outputSelectionHelpers;
        public List<OutputSelectionHelper> OutputSelectionHelpers
        {
            get { return _outputSelectionHelpers; }
            set
            {
                if (_outputSelectionHelpers != value)
                {
                    _outputSelectionHelpers = value;
                    OnPropertyChanged(nameof(OutputSelectionHelpers));
                }
            }
        }

        public ViewModelSetDigitalIO(SetDigitalIOEntry setDigitalIOEntry)
        {
            try
            {
                // This must be assigned before UpdateAssociatedFunctions below, which reads the
                // outputs through this service; if it is null, the provider list stays unset.
                servicesForAutomation = setDigitalIOEntry.GetTester();

                // update the digital io providers
                if (servicesForAutomation != null)
                {
                    DigitalIOProviders = servicesForAutomation.GetAllDigitalIOProviders();
                }

                // initialize
                SetDigitalIOEntry = setDigitalIOEntry;

                // update the outputs helper
                UpdateAssociatedFunctions(SetDigitalIOEntry?.ProviderName);

                // subscribe to property changed
                SetDigitalIOEntry.PropertyChanged += SetDigitalIOEntry_PropertyChanged;
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
        }

        // In case the property of the entry changes 
        private void SetDigitalIOEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ProviderName changes rebuild the output list; other property changes on the
            // entry are ignored.
            if (e.PropertyName == nameof(SetDigitalIOEntry.ProviderName))
            {
                UpdateAssociatedFunctions(SetDigitalIOEntry?.ProviderName);
            }
        }

        // updates the function collections associated with the provider name were said
        // function is called.
        private void UpdateAssociatedFunctions(string providerName)
        {
            // A null or empty name sets the list to null rather than to an empty list; when
            // outputs exist, a freshly built list replaces the old one and the change is raised.
            if (!string.IsNullOrEmpty(providerName))
            {
                OutputSelectionHelpers = GetAssociatedFunctions(providerName);
            }
            else
            {
                OutputSelectionHelpers = null;
            }
        }

        // returns the lists output selection helpers for the Provider.
        private List<OutputSelectionHelper> GetAssociatedFunctions(string providerName)
        {
            // A null result from the service yields null, not an empty list. Example: outputs [A,
            // B] become (0, A) and (1, B).
            var digitalOutputs = servicesForAutomation.GetDigitalOutputs(providerName);

            if (digitalOutputs == null)
            {
                return null;
            }

            var list = new List<OutputSelectionHelper>();
            for (int i = 0; i < digitalOutputs.Count; i++)
            {
                list.Add(new OutputSelectionHelper() { Index = i, DigitalOutput = digitalOutputs[i] });
            }

            return list;
        }
    }

    /// <summary>
    /// Pairs a digital output with its zero-based position in the provider's output list, as built
    /// by GetAssociatedFunctions.
    /// </summary>
    public class OutputSelectionHelper
    {
        public int Index { get; set; }
        public IDigitalOutput DigitalOutput { get; set; }
    }
}
