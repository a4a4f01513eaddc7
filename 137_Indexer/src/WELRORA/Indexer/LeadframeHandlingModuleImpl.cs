/*
 * Drives a leadframe handling module through two digital outputs, one clamping the mask and one
 * clamping the grippers, and reads one digital input that reports whether a leadframe is present.
 * Configuration hands in pins through SetDigitalInputs and SetDigitalOutputs, which route each pin
 * by its Function string to a property and throw a module exception for any string they do not
 * know. Clamp calls write an output only when its current value differs, then wait half a second
 * on the caller's cancellation token. Changes on the input pin reach an event handler that updates
 * LeadframeDetected, which raises PropertyChanged and signals an auto-reset event. A context menu
 * on the overview tree node opens a manual-control window built on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;



namespace WELRORA.Indexer
{
   /// <summary>
   /// Exception class for specific exceptions occurring in LeadframeHandlingModuleImpl.
   /// </summary>
   [Serializable]
   public class LeadframeHandlingModuleException : WELRORAApplicationException
   {
       /// <summary>
       /// Every instance of this exception reports under the leadframe handling module category.
       /// </summary>
       private const ErrorCategory errorCategory = ErrorCategory.LeadframeHandlingModule;

       /// <summary>
       /// The enum value is cast to int as the error code, so ConfigurationErrorDigitalIO becomes
       /// code 2.
       /// </summary>
       internal LeadframeHandlingModuleException(string message, ApplicationErrorsLeadframeHandlingModule error)
           : base(message, errorCategory, (int)error)
       {
       }
   }



    public class LeadframeHandlingModuleImpl : SimpleINotifyPropertyChangedImplementation, IPeripheral, ISupportsSanityCheck, ISupportsReportConfiguration, ISupportsGetOverView, ILaunchableAssemblyBase, IWorkholderForLeadframes, IWorkholder, ILaunchableAssembly, IDigitalInputConsumer, IDigitalIOPortConsumer, IIOPortConsumer, IInputConsumer, IDigitalOutputConsumer, IOutputConsumer, IDisposable
    {
        private const string legacyName = "LeadframeIndexerImpl";



        /// <summary>
        /// Stays null until an input pin with function "LeadframeDetectedInput" is assigned, and is
        /// then created as an AutoResetEvent, so each signal releases one waiting thread; Dispose
        /// disposes it and sets it back to null.
        /// </summary>
        public System.Threading.EventWaitHandle LeadframeDetectedChanged { get; private set; }

        /// <summary>
        /// Each read builds a new control bound to this instance, so callers never share one view.
        /// </summary>
        public UIElement UserControl
        {
            get
            {
                return new UserControlLeadframeIndexer(this);
            }
        }

        public string Name
        {
            get
            {
                return "Leadframe handling module";
            }
        }

        public string TypeName
        {
            get
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// Always false, consistent with ClampLeadframeWithVacuum ignoring its request.
        /// </summary>
        public bool IsVacuumOn
        {
            get
            {
                return false;
            }
        }



        private bool _leadframeDetected;
        public bool LeadframeDetected
        {
            get
            {
                return _leadframeDetected;
            }

            // Acts only on a real change, so repeated input events carrying the same value neither
            // signal the wait handle nor raise PropertyChanged; the null check covers changes made
            // before the event exists.
            private set
            {
                if (_leadframeDetected != value)
                {
                    _leadframeDetected = value;
                    if (LeadframeDetectedChanged != null) LeadframeDetectedChanged.Set();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Assigned by SetDigitalInput; ClearDigitalInputs unsubscribes from this pin before a new
        /// list is applied.
        /// </summary>
        IDigitalInput _leadframeDetectedInput;
        public IDigitalInput LeadframeDetectedInput
        {
            get
            {
                return _leadframeDetectedInput;
            }

            set
            {
                if (_leadframeDetectedInput != value)
                {
                    _leadframeDetectedInput = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Remains null until SetDigitalOutputs supplies a pin with a matching function, so it must
        /// be assigned before any clamp call or ExecuteOutputFunction.
        /// </summary>
        IDigitalOutput _doClampMask;
        public IDigitalOutput DoClampMask
        {
            get
            {
                return _doClampMask;
            }

            set
            {
                if (_doClampMask != value)
                {
                    _doClampMask = value;
                    OnPropertyChanged();
                }
            }
        }

        IDigitalOutput _doClampGrippers;
        public IDigitalOutput DoClampGrippers
        {
            get
            {
                return _doClampGrippers;
            }

            set
            {
                if (_doClampGrippers != value)
                {
                    _doClampGrippers = value;
                    OnPropertyChanged();
                }
            }
        }



        public LeadframeHandlingModuleImpl()
        {
        }



        #region IWorkholder

        /// <summary>
        /// Compares the pin's current value with the requested state and writes only on a
        /// difference, then waits up to 0.5 s for the actuator; a cancelled token ends the wait
        /// early without throwing. For example, clamp true while the output already reads true only
        /// writes a trace line.
        /// </summary>
        public void ClampGrippers(bool clamp, CancellationToken cancellationToken)
        {
            LogSend(string.Format("{0}({1}: {2})", Utils45.GetNameOfCallingFunction(), "clamp", clamp));

            if (DoClampGrippers.Value != clamp)
            {
                DoClampGrippers.Write(clamp);
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.5));
            }
            else
            {
                Trace.WriteLine("Grippers already in right position?");
            }
        }

        /// <summary>
        /// Follows the same compare, write and wait scheme as ClampGrippers, but logs nothing when
        /// the output is already in position.
        /// </summary>
        public void ClampMask(bool clamp, CancellationToken cancellationToken)
        {
            LogSend(string.Format("{0}({1}: {2})", Utils45.GetNameOfCallingFunction(), "clamp", clamp));

            if (DoClampMask.Value != clamp)
            {
                DoClampMask.Write(clamp);
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.5));
            }
        }

        /// <summary>
        /// Only logs the call; this module has no vacuum output to switch.
        /// </summary>
        public void ClampLeadframeWithVacuum(bool clamp, CancellationToken cancellationToken)
        {
            LogSend(string.Format("{0}({1}: {2})", Utils45.GetNameOfCallingFunction(), "clamp", clamp));
            Trace.WriteLine("  .. ignoring. Not applicable for this type ('" + GetType().Name + "')");
        }

        /// <summary>
        /// Releases vacuum, then mask, then grippers. The clamp waits return early on cancellation
        /// without throwing, so the check after each step is what stops the sequence before the
        /// next output is written.
        /// </summary>
        public void UnclampLeadframeFromWorkholder(CancellationToken cancellationToken)
        {
            ClampLeadframeWithVacuum(false, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            ClampMask(false, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            ClampGrippers(false, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
        }

        #endregion



        public void Initialize(CancellationToken cancellationToken)
        {
        }



        /// <summary>
        /// The menu item's IsEnabled is bound one way to IsSupervisor, so it follows changes in the
        /// user's rights while the tree is shown.
        /// </summary>
        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            TreeViewItem treeViewItem = new TreeViewItem()
            {
                Header = Name,
                Tag = this
            };

            ContextMenu contextMenu = new ContextMenu();

            // The evaluator is kept in Tag so the click handler can reach the parent window.
            MenuItem menuItemControlManually = new MenuItem()
            {
                Header = "Control manually",
                Tag = userRightsEvaluator
            };

            menuItemControlManually.Click += new RoutedEventHandler(MenuItemControlManually_Click);

            Binding bindingIsSupervisor = new Binding("IsSupervisor") { Source = userRightsEvaluator, Mode = BindingMode.OneWay };
            menuItemControlManually.SetBinding(MenuItem.IsEnabledProperty, bindingIsSupervisor);

            contextMenu.Items.Add(menuItemControlManually);

            treeViewItem.ContextMenu = contextMenu;

            return treeViewItem;
        }

        private void MenuItemControlManually_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Any failure, including a Tag that is not an evaluator, goes to HandleException
                // instead of escaping the UI event; the window opens without blocking through
                // Show.
                Window window = ((sender as MenuItem).Tag as IUserRightsEvaluator).ParentWindow;
                Utils.GetSimpleWindowClose("Manually control leadframe handling module", UserControl, window, true).Show();
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        /// <summary>
        /// Writes one element carrying the full runtime type name as its "type" attribute and the
        /// display name as a Name child.
        /// </summary>
        public void ReportConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("LeadframeHandlingModule");
            writer.WriteAttributeString("type", GetType().FullName);
            writer.WriteElementString("Name", Name);
            writer.WriteEndElement();
        }

        public void SanityCheck()
        {
        }



        /// <summary>
        /// Prefixes come from the runtime type name, giving for example
        /// "LeadframeHandlingModuleImpl.DoClampMask", so a subclass reports its own prefix.
        /// </summary>
        public IEnumerable<string> GetAssociatedFunctions()
        {
            return new List<string>()
            { 
                TypeName + ".LeadframeDetectedInput",
                TypeName + ".DoClampMask",
                TypeName + ".DoClampGrippers"
            };
        }



        #region IDigitalInputConsumer members relating to function names

        public IList<string> GetNamesOfInputs()
        {
            return new List<string>()
            {
                "LeadframeDetectedInput"
            };
        }

        /// <summary>
        /// Detaches the handler only; the pin reference itself is kept.
        /// </summary>
        public void ClearDigitalInputs()
        {
            if (LeadframeDetectedInput != null) LeadframeDetectedInput.DigitalInputChanged -= LeadframeDetectedInput_DigitalInputChanged;
        }

        /// <summary>
        /// Copies the pin's current value before creating the event, so the initial state is
        /// correct without waiting for the first change.
        /// </summary>
        private void SetDigitalInput(IDigitalInput pin)
        {
            switch (pin.Function)
            {
                case "LeadframeDetectedInput":
                    LeadframeDetectedInput = pin;
                    LeadframeDetectedInput.DigitalInputChanged += LeadframeDetectedInput_DigitalInputChanged;
                    LeadframeDetected = this.LeadframeDetectedInput.Value;
                    LeadframeDetectedChanged = new AutoResetEvent(false);
                    break;
                default:
                    throw new LeadframeHandlingModuleException("Function '" + pin.Function + "' unknown in '" + GetType().Name + "'", ApplicationErrorsLeadframeHandlingModule.ConfigurationErrorDigitalIO);
            }
        }

        /// <summary>
        /// Clears first so reconfiguring leaves no handler on the previous pin; an unknown function
        /// throws partway, leaving pins earlier in the list already applied.
        /// </summary>
        public void SetDigitalInputs(IList<IDigitalInput> pins)
        {
            ClearDigitalInputs();

            foreach (IDigitalInput pin in pins)
            {
                SetDigitalInput(pin);
            }
        }



        private void SetDigitalOutput(IDigitalOutput pin)
        {
            switch (pin.Function)
            {
                case "DoClampGrippers":
                    DoClampGrippers = pin;
                    break;
                case "DoClampMask":
                    DoClampMask = pin;
                    break;
                default:
                    throw new LeadframeHandlingModuleException("Function '" + pin.Function + "' unknown in '" + GetType().Name + "'", ApplicationErrorsLeadframeHandlingModule.ConfigurationErrorDigitalIO);
            }
        }

        /// <summary>
        /// Has no clearing step, so an output missing from the list keeps its previous assignment.
        /// </summary>
        public void SetDigitalOutputs(IList<IDigitalOutput> pins)
        {
            foreach (IDigitalOutput pin in pins)
            {
                SetDigitalOutput(pin);
            }
        }



        public IList<string> GetNamesOfOutputs()
        {
            return new List<string>()
            {
                "DoClampGrippers",
                "DoClampMask"
            };
        }

        /// <summary>
        /// Writes straight to the pin, without the compare and half-second wait used by ClampMask
        /// and ClampGrippers.
        /// </summary>
        public void ExecuteOutputFunction(string function, bool value)
        {
            switch (function)
            {
                case "DoClampMask":
                    DoClampMask.Write(value);
                    break;
                case "DoClampGrippers":
                    DoClampGrippers.Write(value);
                    break;
                default:
                    throw new LeadframeHandlingModuleException("Function '" + function + "' unknown in '" + GetType().Name + "'", ApplicationErrorsLeadframeHandlingModule.ConfigurationErrorDigitalIO);
            }
        }

        #endregion



        /// <summary>
        /// Runs on whatever thread the pin raises its event on and forwards the new value to
        /// LeadframeDetected.
        /// </summary>
        void LeadframeDetectedInput_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            LogReceive(string.Format("{0}(value: {1})", Utils45.GetNameOfCallingFunction(), e.Value));
            this.LeadframeDetected = e.Value;
        }









        #region trace

        /// <summary>
        /// "&gt;" marks calls going out to the hardware, while "&lt;" in LogReceive marks input
        /// changes coming in.
        /// </summary>
        private static void LogSend(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " > LeadframeHandlingModule." + msg);
        }

        private static void LogReceive(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " < LeadframeHandlingModule." + msg);
        }

        #endregion



        #region IDisposable
        /// <summary>
        /// Set once disposal has run, so repeated Dispose calls do nothing.
        /// </summary>
        protected bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The only resource released is the wait handle, and only when called from Dispose rather
        /// than a finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (LeadframeDetectedChanged != null) LeadframeDetectedChanged.Dispose();
                    LeadframeDetectedChanged = null;
                }

                _disposed = true;
            }
        }
        #endregion
    }
}
