/*
 * Status-line control that shows and switches the machine's remote-service state: online local or
 * online remote, loadport manual or automatic access, and Secs/Gem communication enable. The
 * constructor copies the current state from the remote service into the CoreCondorSigma instance,
 * which is also the DataContext. It then subscribes to the service's change events so later
 * changes flow into the same properties. Button handlers log the operator action, run the service
 * call off the UI thread with Task.Run and report failures through Utils.HandleException. Busy is
 * raised while online-local, online-remote and unload operations run, and a context-menu item
 * opens a non-modal window with wafer loader controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
  public partial class UserControlStatusLineWaferLoader : UserControl, INotifyPropertyChanged
  {
    /// <summary>
    /// Set at construction to the Secs/Gem enable state at that moment; while true, the next
    /// enabled-to-disabled transition skips the host warning, and any such transition clears it.
    /// Example: enabled at load gives true, so the first disable shows nothing and sets false, and
    /// a later disable shows the warning.
    /// </summary>
    private bool _secsGemEnabledDuringLoadThenSkipFirstMessage;
    private bool _busy;

    /// <summary>
    /// Raises PropertyChanged only when the value actually changes. Set true at the start of
    /// online-local, online-remote and unload operations and back to false when they end, including
    /// on failure.
    /// </summary>
    public bool Busy
    {
      get { return _busy; }
      set
      {
        if (_busy != value)
        {
          _busy = value;
          OnPropertyChanged("Busy");
        }
      }
    }

    public CoreCondorSigma CoreCondorSigma { get; private set; }

    /// <summary>
    /// Default null; the value is handed to the wafer loader's manual-control element when the
    /// loader window opens.
    /// </summary>
    public static readonly DependencyProperty UserRightsEvaluatorProperty = DependencyProperty.Register("UserRightsEvaluator", typeof(IUserRightsEvaluator), typeof(UserControlStatusLineWaferLoader), new FrameworkPropertyMetadata(null));

    public IUserRightsEvaluator UserRightsEvaluator
    {
      get { return (IUserRightsEvaluator)GetValue(UserRightsEvaluatorProperty); }
      set { SetValue(UserRightsEvaluatorProperty, value); }
    }

    public UserControlStatusLineWaferLoader()
    {
      InitializeComponent();
      // A context menu is not part of the control's visual tree, so it is given the control's name
      // scope here so that names declared in the XAML resolve from inside the menu.
      foreach (DependencyObject dependencyObject in new DependencyObject[] { contextMenuWaferloaderControls })
        NameScope.SetNameScope(dependencyObject, NameScope.GetNameScope(this));
    }

    /// <summary>
    /// The parameterless constructor runs first for InitializeComponent. Without a remote service
    /// no events are subscribed and the CoreCondorSigma state flags keep their existing values.
    /// </summary>
    public UserControlStatusLineWaferLoader(in CoreCondorSigma coreCondorSigma, in IUserRightsEvaluator userRightsEvaluator) : this()
    {
      UserRightsEvaluator = userRightsEvaluator;
      CoreCondorSigma = coreCondorSigma;
      IRemoteService remoteService = CoreCondorSigma.RemoteService;
      if (remoteService != null)
      {
        remoteService.OnlineStateChanged += OnlineStateChanged;
        remoteService.OnlineRemoteStateChanged += OnlineRemoteStateChanged;
        remoteService.OnlineRemoteIsLockedStateChanged += OnlineRemoteIsLockedStateChanged;
        remoteService.LoadportManualAccessModeChanged += OnLoadportManualAccessModeChanged;
        remoteService.SecsGemConnectionEnabledChanged += OnSecsGemConnectionEnabledChanged;
        CoreCondorSigma.IsOnline = remoteService.IsOnline;
        CoreCondorSigma.OnlineRemote = remoteService.OnlineRemote;
        CoreCondorSigma.OnlineRemoteIsLocked = remoteService.OnlineRemoteIsLocked;
        CoreCondorSigma.IsLoadportUsed = remoteService.IsLoadportUsed;
        CoreCondorSigma.LoaderAccessManualMode = remoteService.LoadportManualAccessMode;
        CoreCondorSigma.SecsGemConnectionEnable = remoteService.IsSecsGemConnectionEnabled;
      }
      // Read after the optional copy above, so it reflects the service's enable state when a
      // service exists.
      _secsGemEnabledDuringLoadThenSkipFirstMessage = CoreCondorSigma.SecsGemConnectionEnable;
      // Bindings in the XAML resolve against CoreCondorSigma, so the state flags set above and in
      // the event handlers drive the display.
      DataContext = coreCondorSigma;
    }

    /// <summary>
    /// Names come in the order GetAutomationRecipes returns them; duplicates are kept.
    /// </summary>
    private List<string> GetRecipeNames()
    {
      List<AutomationRecipe> recipes = CoreCondorSigma.GetAutomationRecipes();
      List<string> names = new List<string>();
      foreach (AutomationRecipe recipe in recipes)
        names.Add(recipe.Name);
      return names;
    }

    /// <summary>
    /// When the service reports offline, the control immediately tries to return to online local
    /// and stores that attempt's success; otherwise IsOnline becomes true. Because this is async
    /// void, the awaited work finishes after the event has returned.
    /// </summary>
    private async void OnlineStateChanged(object sender, EventArgs e)
    {
      if (sender is IRemoteService remoteService)
        CoreCondorSigma.IsOnline = !remoteService.IsOnline ? await GoOnlineLocalAsync().ConfigureAwait(false) : remoteService.IsOnline;
    }

    private void OnlineRemoteStateChanged(object sender, EventArgs e)
    {
      if (sender is IRemoteService remoteService)
        CoreCondorSigma.OnlineRemote = remoteService.OnlineRemote;
    }

    private void OnlineRemoteIsLockedStateChanged(object sender, EventArgs e)
    {
      if (sender is IRemoteService remoteService)
        CoreCondorSigma.OnlineRemoteIsLocked = remoteService.OnlineRemoteIsLocked;
    }

    private void OnLoadportManualAccessModeChanged(object sender, EventArgs e)
    {
      if (sender is IRemoteService remoteService)
        CoreCondorSigma.LoaderAccessManualMode = remoteService.LoadportManualAccessMode;
    }

    private void OnSecsGemConnectionEnabledChanged(object sender, EventArgs e)
    {
      if (sender is IRemoteService remoteService)
      {
        // Warns only on a transition from enabled to disabled, and only when the
        // host-not-available message is turned on.
        if (CoreCondorSigma.EnableHostNotAvailableMessage && CoreCondorSigma.SecsGemConnectionEnable && !remoteService.IsSecsGemConnectionEnabled)
        {
          if (!_secsGemEnabledDuringLoadThenSkipFirstMessage)
            Utils.MessageBoxImpl.MessageBoxShow("No Secs/Gem host connected warning", false);
          _secsGemEnabledDuringLoadThenSkipFirstMessage = false;
        }
        // Copied after the check so the comparison above sees the previous value.
        CoreCondorSigma.SecsGemConnectionEnable = remoteService.IsSecsGemConnectionEnabled;
      }
    }

    /// <summary>
    /// Returns true when the service's switch to local control completes and false when it throws.
    /// In both cases automation is marked as not under remote control and joysticks are enabled
    /// again, so the operator regains manual control even after a failure. Busy is cleared inside
    /// the background lambda; the outer catch covers failures raised outside it.
    /// </summary>
    private async Task<bool> GoOnlineLocalAsync()
    {
      Utils45.OperatorLogSend(this, "GoOnlineLocalAsync");
      try
      {
        Busy = true;
        return await Task.Run(async () =>
        {
          try
          {
            Utils45.LogStartBackgroundTask(null, "GoOnlineLocalAsync");
            await CoreCondorSigma.RemoteService.GoOnlineLocalAsync().ConfigureAwait(false);
            CoreCondorSigma.AutomationExecutionEngine?.IndicateAutomationUnderRemoteControl(false);
            CoreCondorSigma.EnableJoysticks(true, false);
            Utils.ReportProgress("The Sigma is now controlled locally");
            Busy = false;
            return true;
          }
          catch (Exception ex)
          {
            CoreCondorSigma.AutomationExecutionEngine?.IndicateAutomationUnderRemoteControl(false);
            CoreCondorSigma.EnableJoysticks(true, false);
            Busy = false;
            Utils.HandleException(ex, false);
            return false;
          }
        }).ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        Utils.HandleException(ex, false);
        Busy = false;
        return false;
      }
    }

    /// <summary>
    /// Joysticks are disabled before the remote switch. On failure they are re-enabled and the
    /// online flags are reread from the service, so the display follows the service's state.
    /// MachineBusy is set here but restored by the caller.
    /// </summary>
    private async Task GoOnlineRemoteAsync()
    {
      try
      {
        CoreCondorSigma.MachineBusy = true;
        Utils45.LogStartBackgroundTask(null, "btnOnlineRemote_Click");
        CoreCondorSigma.EnableJoysticks(false, false);
        await CoreCondorSigma.RemoteService.GoOnlineRemoteAsync(true).ConfigureAwait(false);
        CoreCondorSigma.AutomationExecutionEngine?.IndicateAutomationUnderRemoteControl(true);
        Utils.ReportProgress("The Sigma is now controlled remotely");
      }
      catch (Exception ex)
      {
        Utils.HandleException(ex, false);
        CoreCondorSigma.EnableJoysticks(true, false);
        CoreCondorSigma.IsOnline = CoreCondorSigma.RemoteService.IsOnline;
        CoreCondorSigma.OnlineRemote = CoreCondorSigma.RemoteService.OnlineRemote;
        CoreCondorSigma.OnlineRemoteIsLocked = CoreCondorSigma.RemoteService.OnlineRemoteIsLocked;
      }
    }

    private async void btnOnlineRemote_Click(object sender, RoutedEventArgs e)
    {
      Utils45.OperatorLogSend(this, "btnOnlineRemote_Click");
      // Saved so the finally block restores the value that GoOnlineRemoteAsync overwrites, whether
      // or not the switch succeeds.
      bool machineBusy = CoreCondorSigma.MachineBusy;
      try
      {
        Busy = true;
        // Only machines whose SimpleInlineMachine is a recipe selector require a recipe choice.
        // Cancelling the dialog aborts without going remote, and finally still resets Busy and
        // MachineBusy.
        if (CoreCondorSigma.SimpleInlineMachine is IRecipeSelector recipeSelector)
        {
          IEnumerable<string> recipeNames = GetRecipeNames();
          WindowSelectString window = new WindowSelectString(ref recipeNames, recipeSelector.SelectedRecipe, "Select one of the available recipes") { Owner = Window.GetWindow(this), MinWidth = 300 };
          if (window.ShowDialog() == true)
            recipeSelector.SelectedRecipe = window.SelectedString;
          else
            return;
        }
        // GoOnlineRemoteAsync handles its own exceptions, so the catch below mainly covers errors
        // from building or showing the recipe dialog.
        await Task.Run(GoOnlineRemoteAsync).ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        Utils.HandleException(ex, false);
        CoreCondorSigma.EnableJoysticks(true, false);
        CoreCondorSigma.IsOnline = CoreCondorSigma.RemoteService.IsOnline;
        CoreCondorSigma.OnlineRemote = CoreCondorSigma.RemoteService.OnlineRemote;
        CoreCondorSigma.OnlineRemoteIsLocked = CoreCondorSigma.RemoteService.OnlineRemoteIsLocked;
      }
      finally
      {
        CoreCondorSigma.MachineBusy = machineBusy;
        Busy = false;
      }
    }

    private async void btnOnlineLocal_Click(object sender, RoutedEventArgs e)
    {
      // The success flag is discarded here; IsOnline is not set by this handler.
      await GoOnlineLocalAsync().ConfigureAwait(false);
    }

    private async void btnLoadportAutoMode_Click(object sender, RoutedEventArgs e)
    {
      Utils45.OperatorLogSend(this, "btnLoadportAutoMode_Click");
      try
      {
        await Task.Run(async () =>
        {
          // The local flag follows only a confirmed change; a false result leaves it as it is.
          if (await CoreCondorSigma.RemoteService.ChangeLoaderAccessModeAsync(false).ConfigureAwait(false))
            CoreCondorSigma.LoaderAccessManualMode = false;
        }).ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        Utils.HandleException(ex, false);
      }
    }

    private async void btnLoadportManualMode_Click(object sender, RoutedEventArgs e)
    {
      Utils45.OperatorLogSend(this, "btnLoadportManualMode_Click");
      try
      {
        await Task.Run(async () =>
        {
          // Mirrors the auto-mode handler, with manual access requested.
          if (await CoreCondorSigma.RemoteService.ChangeLoaderAccessModeAsync(true).ConfigureAwait(false))
            CoreCondorSigma.LoaderAccessManualMode = true;
        }).ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        Utils.HandleException(ex, false);
      }
    }

    private async void btnCommunicationEnableState_Click(object sender, RoutedEventArgs e)
    {
      Utils45.OperatorLogSend(this, "btnCommunicationEnableState_Click");
      try
      {
        await Task.Run(async () =>
        {
          // Nothing is set locally; SecsGemConnectionEnable is updated only when the service
          // raises SecsGemConnectionEnabledChanged.
          await CoreCondorSigma.RemoteService.ChangeSecsGemConnectionEnableModeAsync(true).ConfigureAwait(false);
        }).ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        Utils.HandleException(ex, false);
      }
    }

    private async void btnCommunicationDisableState_Click(object sender, RoutedEventArgs e)
    {
      Utils45.OperatorLogSend(this, "btnCommunicationDisableState_Click");
      try
      {
        await Task.Run(async () =>
        {
          // Same as the enable handler, with false; the resulting change event can then trigger
          // the host warning in OnSecsGemConnectionEnabledChanged.
          await CoreCondorSigma.RemoteService.ChangeSecsGemConnectionEnableModeAsync(false).ConfigureAwait(false);
        }).ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        Utils.HandleException(ex, false);
      }
    }

    private void miShowWaferloaderRelatedStateAndControls_Click(object sender, RoutedEventArgs e)
    {
      Utils45.OperatorLogSend(this, "miShowWaferloaderRelatedStateAndControls_Click");
      try
      {
        // The expander content is null when no wafer loader exists, which leaves it empty.
        UIElement[] elements = new UIElement[]
        {
          new Expander
          {
            Background = Utils.HalfTransparent,
            HorizontalAlignment = HorizontalAlignment.Left,
            Header = "Wafer loader configuration parameters",
            Margin = new Thickness(3),
            Content = CoreCondorSigma.WaferLoader?.GetUIElementManualControl(UserRightsEvaluator),
            IsExpanded = false
          },
          new GroupBox
          {
            Background = Utils.HalfTransparent,
            HorizontalAlignment = HorizontalAlignment.Left,
            Header = "Wafer related state and control",
            Margin = new Thickness(3),
            Content = new UserControlWaferLoaderRelatedTesterControls(CoreCondorSigma)
          }
        };
        StackPanel stackPanel = new StackPanel();
        foreach (UIElement element in elements)
          stackPanel.Children.Add(element);
        // Show rather than ShowDialog, so the window stays open alongside its owner.
        Utils.GetSimpleWindowClose("Wafer table and wafer loader", stackPanel, Window.GetWindow(this), true).Show();
      }
      catch (Exception ex)
      {
        Utils.HandleException(ex, false);
      }
    }

    private async void btnUnloadWafer_Click(object sender, RoutedEventArgs e)
    {
      Utils45.OperatorLogSend(this, "btnUnloadWafer_Click");
      try
      {
        Busy = true;
        // Runs on the UI thread, with the owning window, before the unload starts in the
        // background.
        CoreCondorSigma.WaferLoader?.SolveAnyIssues(Window.GetWindow(this));
        // LongRunning asks the default scheduler for a dedicated thread, since the synchronous
        // unload call holds that thread until it finishes.
        await Task.Factory.StartNew(() =>
        {
          Utils45.LogStartBackgroundTask("Unload (wafer, strip)", "btnUnloadWafer_Click");
          CoreCondorSigma.WrapAroundJoyStick(() =>
          {
            CoreCondorSigma.UnloadSubstrate(true, false);
          }, true, true, false);
        }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default).ConfigureAwait(false);
      }
      catch (JoystickControlException ex)
      {
        // Joystick control failures go through the expected-exception path instead of the general
        // handler.
        Utils.HandleExpectedException(ex, false, false);
      }
      catch (Exception ex)
      {
        Utils.HandleException(ex, false);
      }
      finally
      {
        Busy = false;
      }
    }

    private void btnViewMessagesFromHost_Click(object sender, RoutedEventArgs e)
    {
      Utils45.OperatorLogSend(this, "btnViewMessagesFromHost_Click");
      try
      {
        IWaferLoader waferLoader = CoreCondorSigma.WaferLoader;
        // GetLastMessageAndClear is called only when a loader exists; otherwise the click does
        // nothing.
        if (waferLoader != null)
          Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), waferLoader.GetLastMessageAndClear(), false);
      }
      catch (Exception ex)
      {
        Utils.HandleException(ex, false);
      }
    }

    /// <summary>
    /// CallerMemberName fills in the name when it is omitted; Busy passes it explicitly.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string name = "")
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public event PropertyChangedEventHandler PropertyChanged;
  }
}
