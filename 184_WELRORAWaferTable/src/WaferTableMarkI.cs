/*
 * Extends the base wafer table with a digital input that reports where the manual handle of the
 * work holder sits, and blocks loader-related steps while that handle is unsafe. Once
 * SetDigitalInput assigns the pin, its change event keeps WaferHandleInPositionSafeForLoader equal
 * to the inverse of the input. AssertWaferHandleSafe runs before the base checks in each
 * overridden IWaferTable step, unless a persisted bypass setting is on. A static constructor
 * upgrades and traces user settings, and Initialize applies vacuum to the work holder on a
 * background task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WaferTable.Properties;

namespace WELRORA.WaferTable
{
   public class WaferTableMarkI : WaferTable, IHasWaferHandle, IPeripheral, ISupportsSanityCheck, ISupportsReportConfiguration, ISupportsGetOverView, ILaunchableAssemblyBase
   {
      /// <summary>
      /// Set by SetDigitalInput and unhooked in ClearDigitalInputs.
      /// </summary>
      private IDigitalInput _waferHandleSafeInv;
      /// <summary>
      /// Stays false until a pin is assigned, so every assert throws until then unless bypassed.
      /// </summary>
      private bool _waferHandleInPositionSafeForLoader;
      

      #region APP.CONFIG SETTINGS

      /// <summary>
      /// Runs once per process before first use of the type, so the settings upgrade and the trace
      /// happen once.
      /// </summary>
      static WaferTableMarkI()
      {
         UpgradeUserSettings();
      }

      private static void UpgradeUserSettings()
      {
         Settings settings = Settings.Default;
         // Upgrade runs only while the flag is set; clearing and saving it stops the upgrade from
         // repeating on the next start.
         if (settings.UpgradeSettings)
         {
            settings.Upgrade();
            settings.UpgradeSettings = false;
            settings.Save();
         }
         System.Diagnostics.Trace.WriteLine("App.config (" + settings.GetType().FullName + "):");
         System.Diagnostics.Trace.WriteLine(GetAppConfig());
      }

      private static string GetAppConfig()
      {
         Settings settings = Settings.Default;
         StringBuilder sb = new StringBuilder();
         // Left-aligns the name in 40 characters, e.g. the bypass name padded with spaces, then ":
         // True".
         string formatString = @"{0,-40}: {1}";

         // Only the bypass is listed, and only when True, so with default settings the traced
         // block is empty.
         if (settings.ByPassWaferPinsWaferHandleSafe)
            sb.AppendLine(String.Format(formatString, nameof(settings.ByPassWaferPinsWaferHandleSafe), settings.ByPassWaferPinsWaferHandleSafe));

         return sb.ToString();
      }

      #endregion
      #region IPeripheral

      public override string Name
      {
         get { return "Wafertable mark I"; }
      }

      public override UIElement UIElementManualControl => new UserControlWaferTableMarkI(this);

      /// <summary>
      /// Filters ON if the work holder is in a position from where a wafer loader can move out without collision
      /// </summary>
      public IDigitalInput WaferHandleSafeInv
      {
         get => _waferHandleSafeInv;
         // PropertyChanged is raised only on a real change, also for a different pin.
         set
         {
            if (_waferHandleSafeInv != value)
            {
               _waferHandleSafeInv = value;
               OnPropertyChanged(nameof(WaferHandleSafeInv));
            }
         }
      }

      public bool WaferHandleInPositionSafeForLoader
      {
         get => _waferHandleInPositionSafeForLoader;
         // Only the input-change handler and SetDigitalInput write this flag.
         private set
         {
            if (_waferHandleInPositionSafeForLoader != value)
            {
               _waferHandleInPositionSafeForLoader = value;
               OnPropertyChanged(nameof(WaferHandleInPositionSafeForLoader));
            }
         }
      }

      /// <summary>
      /// This property allows to execute all commands even when the handle for manual operation (rotating and lifting the work holder) is in a position that could block a wafer loader.
      /// Setting ByPassWaferPinsWaferHandleSafe to True could lead to crashing the work holder.
      /// </summary>
      public bool ByPassWaferPinsWaferHandleSafe
      {
         // Backed by user settings instead of a field, so the value survives restarts; the setter
         // saves at once.
         get => Settings.Default.ByPassWaferPinsWaferHandleSafe;
         set
         {
            if (Settings.Default.ByPassWaferPinsWaferHandleSafe != value)
            {
               Settings.Default.ByPassWaferPinsWaferHandleSafe = value;
               Settings.Default.Save();
               OnPropertyChanged(nameof(ByPassWaferPinsWaferHandleSafe));
            }
         }
      }

      #region CONFIGURE

      public override IEnumerable<string> GetAssociatedFunctions()
      {
         List<string> functions = base.GetAssociatedFunctions().ToList();
         // Qualified with TypeName, unlike GetNamesOfInputs, which adds the bare name.
         functions.Add(TypeName + "." + nameof(WaferHandleSafeInv));

         return functions;
      }

      #endregion

      #region ENUMERATE AND UN-HOOK INPUTS

      public override IList<string> GetNamesOfInputs()
      {
         List<string> results = new List<string>();
         results.AddRange(base.GetNamesOfInputs());
         // The bare name matches the pin.Function value that SetDigitalInput switches on.
         results.Add(nameof(WaferHandleSafeInv));
         return results;
      }

      private void WaferHandleSafeInv_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
      {
         // Input ON means unsafe: Value true gives false, Value false gives true.
         WaferHandleInPositionSafeForLoader = !e.Value;
      }

      public override void ClearDigitalInputs()
      {
         // Unsubscribing before the base clears its inputs stops this pin from driving the flag
         // afterwards.
         if (WaferHandleSafeInv != null)
            WaferHandleSafeInv.DigitalInputChanged -= WaferHandleSafeInv_DigitalInputChanged;
         base.ClearDigitalInputs();
      }

      public override void SetDigitalInput(IDigitalInput pin)
      {
         switch (pin.Function)
         {
            // Subscribes, then reads the current value, so the flag is right at once instead of
            // after the next change.
            case nameof(WaferHandleSafeInv):
               WaferHandleSafeInv = pin;
               WaferHandleSafeInv.DigitalInputChanged += WaferHandleSafeInv_DigitalInputChanged;
               WaferHandleInPositionSafeForLoader = !WaferHandleSafeInv.Value;
               break;
            default:
               base.SetDigitalInput(pin);
               break;
         }
      }

      #endregion
      #endregion

      #region IWaferTable

      public override void PrepareToReleaseWafer(bool liftWafer, CancellationToken cancellationToken)
      {
         // Checked both before and after the base release, so a handle moved during the release is
         // also caught.
         AssertWaferHandleSafe();
         base.PrepareToReleaseWafer(liftWafer, cancellationToken);
         AssertWaferHandleSafe();
      }

      public override void CheckConditionsForPreparingToAcceptAWaferBeforeMovingToWaferLoadPosition(CancellationToken cancellationToken)
      {
         AssertWaferHandleSafe();
         base.CheckConditionsForPreparingToAcceptAWaferBeforeMovingToWaferLoadPosition(cancellationToken);
      }

      public override void CheckConditionsForPreparingToAcceptAWaferWhenAlreadyAtWaferLoadPosition()
      {
         AssertWaferHandleSafe();
         base.CheckConditionsForPreparingToAcceptAWaferWhenAlreadyAtWaferLoadPosition();
      }

      public override void CheckConditionsForAcceptingAWafer()
      {
         AssertWaferHandleSafe();
         base.CheckConditionsForAcceptingAWafer();
      }

      public override void CheckConditionsForExecuteRecipe()
      {
         AssertWaferHandleSafe();
         base.CheckConditionsForExecuteRecipe();
      }

      /// <summary>
      /// The base is not called here; only the handle check runs.
      /// </summary>
      public override void WaferHasBeenRemoved()
      {
         AssertWaferHandleSafe();
      }

      public override void CheckConditionsForGiveControlToWaferLoader(bool ignoreWaferPresent)
      {
         AssertWaferHandleSafe();
         base.CheckConditionsForGiveControlToWaferLoader(ignoreWaferPresent);
      }

      private void AssertWaferHandleSafe()
      {
         // With the bypass on, no step is blocked, whatever the handle position.
         if (ByPassWaferPinsWaferHandleSafe)
            return;

         // Throws with code UNABLE_TO_MOVE_TO_WAFER_LOAD_POSITION, which aborts the calling step
         // before its base checks run.
         if (!WaferHandleInPositionSafeForLoader)
            throw new WaferLoaderRelatedExceptionWithTwoLetterAbbreviation("HU",
                                                                           "The Sigma's handle for manually operation of the work holder is in unsafe position. Move the handle towards you and retry",
                                                                           SubstrateLoadingErrors.UNABLE_TO_MOVE_TO_WAFER_LOAD_POSITION);
      }

      #endregion

      public UIElement UserControl
      {
         get { return new UserControlWaferTableMarkI(this); }
      }

      #region ILaunchableAssembly

      /// <param name="cancellationToken">Means nothing in this implementation</param>
      public void Initialize(CancellationToken cancellationToken)
      {
         // Copies the inversion setting to the chuck output before any vacuum is commanded.
         base.VacuumChuck12Inch.Inverted = VacuumOutputInverted;
         
         // Initialize returns at once; exceptions thrown in the task are handled there and never
         // reach the caller.
         Task.Run(() =>
         {
            Utils45.LogStartBackgroundTask();
            try
            {
               ConfigureForAutomaticOperation(false);
            }
            catch (Exception ex)
            {
               Utils.HandleException(ex, false);
            }
         });
      }

      public void SanityCheck()
      {
      }

      public void ReportConfiguration(XmlWriter writer)
      {
      }
      #endregion

      #region ISupportsGetOverView

      public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
      {
         // A ref argument cannot take this inside a class, so it is copied into a local first.
         IPeripheral peripheral = this;
         UserControlPeripheralOverview control = new UserControlPeripheralOverview(ref peripheral, ref userRightsEvaluator);
         return control;
      }
      #endregion

      public override void ConfigureForAutomaticOperation(bool automaticOperation)
      {
         // Only the non-automatic case acts; passing true does nothing here.
         if (!automaticOperation)
         {
            System.Diagnostics.Trace.WriteLine("This system has a non-removable workholder (with its own mechanism for vacuum) that "
                                               + "should get vacuum from the system at startup");

            System.Diagnostics.Trace.WriteLine("Apply vacuum to workholder so wafers can be loaded manually as well (using the handle)");

            try
            {
               // Only a WaferTableException is reported here without a rethrow; other exceptions
               // go to the caller, such as the catch in Initialize.
               HoldWaferToWorkholder(true, false, default);
            }
            catch (WaferTableException ex)
            {
               Utils.HandleException(ex, false);
            }
         }
      }
   }
}
