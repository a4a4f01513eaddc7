/*
 * Defines the automation step that turns on automatic hooking. When it runs, it hands its
 * parameter set to the active run settings. Its editor is a dedicated edit control. In the
 * automation map it is drawn as a zero-size marker at its position.
 */
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using WELRORA.CondorSigma;

namespace AutomationModel
{
    [System.Serializable]
    public class AutoHookEntry : AutomationEntry
    {
        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Autohook; }
        }

        private AutoHookParameters _autoHookParameters = new AutoHookParameters { EnableAutoHook = true };

        public AutoHookParameters AutoHookParameters
        {
            get
            {
                return _autoHookParameters;
            }
            set
            {
                // Assigning the same instance does nothing and raises no change event.
                if (this._autoHookParameters != value)
                {
                    _autoHookParameters = value;
                    // The incoming object itself is changed, so the caller's instance also ends up
                    // with EnableAutoHook set to true.
                    _autoHookParameters.EnableAutoHook = true; // forced
                    OnPropertyChanged("AutoHookParameters");
                }
            }
        }

        public AutoHookEntry()
        {
            CommandType = (int)AutomationCommand.Autohook;
        }

        public override void Execute(bool safeZHeight = true)
        {
            // The run settings get this instance itself, so later edits to these parameters are
            // seen by the active run.
            GetActiveRunSettings().ActiveAutohookParameters = AutoHookParameters;
        }

        internal override System.Collections.Generic.List<FrameworkElement> GetVisualisation(ref Position position, Position parentPosition)
        {
            // Zero width and height mark this as a point element; Automation.GetVisualisation
            // enlarges such elements to a centred 10×10 box.
            var rect = new System.Windows.Shapes.Rectangle
            {
                Width = 0,
                Height = 0,
                Stroke = Brushes.Blue,
                StrokeThickness = 3,
                Margin =
                     new Thickness(position.x, position.y, 0,
                     0),
                Tag = this
            };

            return new System.Collections.Generic.List<FrameworkElement> { rect };
        }

        public override UIElement GetEditControl()
        {
            return new UsercontrolEditAutoHookCommand(this);
        }

        public override string ToString()
        {
            return $"Auto hook entry, {AutoHookParameters}";
        }
    }
}
