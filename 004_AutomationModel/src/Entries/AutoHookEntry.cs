/*
 * Configures auto-hook behaviour for an automation run. The entry holds one AutoHookParameters
 * object, which starts with auto-hook enabled and is stored when the entry is serialized. The
 * entry also holds a UI element for editing it, which is not stored. Executing the entry only
 * copies that object into the active run settings.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.CondorSigma;

namespace AutomationModel.Entries
{
    [Serializable]
    public class AutoHookEntry : AutomationEntry
    {
        /// <summary>
        /// A new entry starts with auto-hook enabled, so an entry added without editing turns
        /// auto-hook on when it runs.
        /// </summary>
        private AutoHookParameters _autoHookParameters = new AutoHookParameters() { EnableAutoHook = true };
        private UIElement _autoHookParametersContent;

        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Autohook; }
        }

        public AutoHookParameters AutoHookParameters
        {
            get { return _autoHookParameters; }
            set
            {
                // Uses reference comparison, so assigning the same instance raises no change
                // notification, while a different object with equal values does.
                if (_autoHookParameters != value)
                {
                    _autoHookParameters = value;
                    OnPropertyChanged(nameof(AutoHookParameters));
                }
            }
        }

        /// <summary>
        /// A WPF element cannot be XML-serialized, so this editor content is excluded and lives
        /// only in memory.
        /// </summary>
        [XmlIgnore]
        public UIElement AutoHookParametersContent
        {
            get
            {
                return _autoHookParametersContent;
            }

            set
            {
                if (_autoHookParametersContent != value)
                {
                    _autoHookParametersContent = value;
                    OnPropertyChanged(nameof(AutoHookParametersContent));
                }
            }
        }

        public AutoHookEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.AutoHook;
        }

        /// <summary>
        /// The three arguments are ignored. The same parameter instance is handed over, not a copy.
        /// </summary>
        public override System.Threading.Tasks.Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            RunSettings runsettings = GetActiveRunSettings();
            runsettings.ActiveAutohookParameters = AutoHookParameters;

            return System.Threading.Tasks.Task.CompletedTask;
        }

        public override string ToString()
        {
            // The text depends on how AutoHookParameters formats itself.
            return string.Format("Auto hook entry, {0}", AutoHookParameters);
        }
    }
}
