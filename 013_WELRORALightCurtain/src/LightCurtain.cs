using MvvmFoundation.Wpf;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.SigmaInterfaces;

namespace WELRORA.LightCurtain
{
  /// <summary>
  /// LightCurtain class. Use for signal light curtain.
  /// </summary>
  public class LightCurtain : ObservableObject, ILightCurtain
  {
    private CancellationTokenSource _cancellationTokenSource;

    private Action _onLightCurtainDetectedFailed;

    private volatile bool _isCheckRunning = false;

    private IDigitalInput _inputLightDetected;

    private IDigitalInput _inputLightDetectedRedundant;

    private bool _isLightDetected;

    private bool _isRedundantLightDetected;

    private bool _isActive;

    private Task _lightCurtainTask;

    /// <summary>
    /// Gets the name of this light curtain
    /// </summary>
    public string Name => "Light curtain";

    /// <summary>
    /// Gets the type name of this light curtain
    /// </summary>
    public string TypeName => GetType().Name;

    /// <summary>
    /// Gets and sets the digital input associated to light curtain.
    /// </summary>
    public IDigitalInput InputLightDetected {
      get { return _inputLightDetected; }
      set {
        if (_inputLightDetected != value) {
          _inputLightDetected = value;
          RaisePropertyChanged("InputLightDetected");
        }
      }
    }


    /// <summary>
    /// Gets and sets the digital input associated to redundant light curtain.
    /// </summary>
    public IDigitalInput InputLightDetectedRedundant {
      get { return _inputLightDetectedRedundant; }
      set {
        if (_inputLightDetectedRedundant != value) {
          _inputLightDetectedRedundant = value;
          RaisePropertyChanged("InputLightDetectedRedundant");
        }
      }
    }

    /// <summary>
    /// Gets and sets the sensor status for Light curtain when triggered
    /// </summary>
    public bool IsLightDetected {
      get { return _isLightDetected; }
      private set {
        if (_isLightDetected != value) {
          _isLightDetected = value;
          RaisePropertyChanged("IsLightDetected");
        }
      }
    }

    /// <summary>
    /// Gets and sets the sensor status for redundant Light curtain when triggered
    /// </summary>
    public bool IsRedundantLightDetected {
      get { return _isRedundantLightDetected; }
      private set {
        if (_isRedundantLightDetected != value) {
          _isRedundantLightDetected = value;
          RaisePropertyChanged("IsRedundantLightDetected");
        }
      }
    }

    /// <summary>
    /// Gets and sets the status of operations.
    /// </summary>
    public bool IsActive {
      get { return _isActive; }
      set {
        if (_isActive != value) {
          _isActive = value;
          RaisePropertyChanged("IsActive");
        }
      }
    }

    /// <summary>
    /// Gets the task that the light curtain will run on.
    /// </summary>
    public Task LightCurtainTask { get { return _lightCurtainTask; } set { if (_lightCurtainTask != value) { _lightCurtainTask = value; RaisePropertyChanged("LightCurtainTask"); } } }

    /// <summary>
    /// Initializes light curtain
    /// </summary>
    public void Initialize(Action onLightCurtainDetectedFailed)
    {
      _onLightCurtainDetectedFailed = onLightCurtainDetectedFailed;
      TurnOn();
    }

    /// <summary>
    /// Turns on the light curtain and spawns a task that will 
    /// constantly check if there is a light curtain detected.
    /// </summary>
    public void TurnOn()
    {
      // Setting the flag false makes any running check loop exit, and waiting for that task means
      // its closing IsActive = false lands before the IsActive = true below, not after it.
      TurnOff();
      LightCurtainTask?.Wait();
      _cancellationTokenSource = new CancellationTokenSource();
      // The token is only handed to Task.Run. The loop stops on _isCheckRunning, which is set
      // true here before the new task starts.
      _isCheckRunning = true;
      IsActive = true;
      LightCurtainTask = Task.Run(() => CheckLightCurtain()
      , _cancellationTokenSource.Token);
    }

    /// <summary>
    /// Turns off the light curtain and stop checking whether the sensor
    /// has been triggered.
    /// </summary>
    public void TurnOff()
    {
      _isCheckRunning = false;
    }


    /// <summary>
    /// Returns whether this light curtain is activated
    /// </summary>
    public bool IsOn()
    {
      return IsActive;
    }

    /// <summary>
    /// Returns whether both light curtain sensors detect light. A broken
    /// light curtain means no protection from the light curtain
    /// hence the other subsystems are not safe to move.
    /// </summary>
    public bool IsSafe()
    {
      // Both inputs start false, so the curtain counts as unsafe until both inputs are wired and
      // report light.
      if (IsLightDetected == false ||
        IsRedundantLightDetected == false)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Function keeps checking if there is any detection on the light curtain
    /// in the background and invokes the failure callback if there is.
    /// </summary>
    private void CheckLightCurtain()
    {
      // The flag is set by TurnOn before this task starts, so an early TurnOff call is honoured.
      //Stop checking when this is turned off.
      while (_isCheckRunning)
      {
        // While either beam stays interrupted, the handler is called again on every pass, on the
        // background thread, so the handler must tolerate repeated calls from that thread.
        if (IsLightDetected == false
          || IsRedundantLightDetected == false)
        {
          _onLightCurtainDetectedFailed?.Invoke();
        }
      }
      // IsOn() keeps returning true after TurnOff until the loop has actually exited.
      IsActive = false;
    }

    /// <summary>
    /// Invoked whenever the input for redundant light curtain is changed.
    /// </summary>
    private void InputLightDetectedRedundant_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
    {
      IsRedundantLightDetected = e.Value;
    }

    /// <summary>
    /// Invoked whenever the input for light curtain is changed.
    /// </summary>
    private void InputLightDetected_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
    {
      IsLightDetected = e.Value;
    }

    /// <summary>
    /// These names must be the ones SetDigitalInput matches, with TypeName as a prefix.
    /// </summary>
    public IEnumerable<string> GetAssociatedFunctions()
    {
      return new List<string>()
      {
        TypeName + '.'  + "InputLightDetected",
        TypeName + '.'  + "InputLightDetectedRedundant"
      };
    }

    public IList<string> GetNamesOfInputs()
    {
      return new List<string>()
      {
        "InputLightDetected",
        "InputLightDetectedRedundant"
      };
    }

    public void ClearDigitalInputs()
    {
      // Only the handlers are detached. The input references stay assigned, and the last copied
      // states remain in IsLightDetected and IsRedundantLightDetected.
      if (InputLightDetected != null)
      {
        InputLightDetected.DigitalInputChanged -= InputLightDetected_DigitalInputChanged;
      }
      if (InputLightDetectedRedundant != null)
      {
        InputLightDetectedRedundant.DigitalInputChanged -= InputLightDetectedRedundant_DigitalInputChanged;
      }
    }

    public void SetDigitalInputs(IList<IDigitalInput> input)
    {
      // Unsubscribing first keeps a repeated call from attaching the same handler twice to an
      // input that is passed again.
      ClearDigitalInputs();
      foreach (var value in input)
      {
        SetDigitalInput(value);
      }
    }

    private void SetDigitalInput(IDigitalInput di)
    {
      // Function must match these names exactly. Inputs with any other Function are ignored, and a
      // missing one leaves the previous input in place.
      switch (di.Function)
      {
        case "InputLightDetected":
          InputLightDetected = di;
          InputLightDetected.DigitalInputChanged += InputLightDetected_DigitalInputChanged;
          // The current value is copied now because the change event only reports later
          // transitions.
          IsLightDetected = InputLightDetected.Value;
          break;
        case "InputLightDetectedRedundant":
          InputLightDetectedRedundant = di;
          InputLightDetectedRedundant.DigitalInputChanged += InputLightDetectedRedundant_DigitalInputChanged;
          IsRedundantLightDetected = InputLightDetectedRedundant.Value;
          break;
      }
    }
  }
}
