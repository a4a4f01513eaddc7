/*
 * Defines two configurable triggers, one for start of testing and one for stop of testing, each of
 * which can start an external program with arguments. Settings are kept as XML in one fixed file
 * under Utils.BaseDir. Save writes the whole object, and Read loads a copy and copies each
 * trigger's values onto the live triggers by list position. Sending a start or stop trigger first
 * runs Initialize if it has not run yet, which reads the file, and then calls Launch on that
 * trigger. The four other trigger events are accepted and do nothing, and a tree view item offers
 * a supervisor-enabled Edit menu that opens the settings control in a window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;

using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;


namespace WELRORA.DoTriggerImplByCallingExternalApplication
{
  [Serializable]
  public class DoTriggerByCallingExternalApplication : IDoTrigger, IPeripheral
  {
    /// <summary>
    /// Save and Read both combine this name with Utils.BaseDir, so they use the same path.
    /// </summary>
    private const string defaultFileName = "TriggerByCallingExternalApplication.xml";

    #region constructors

    public DoTriggerByCallingExternalApplication()
    {
    }

    #endregion constructors


    #region UserControl

    // serialization of UserControl is not supported 
    [XmlIgnore]
    // => need for following declaration
    [NonSerialized]
    private UIElement _userControl;

    public UIElement UserControl
    {
      get
      {
        // Created on first access and cached, so every caller and every Edit window gets the same
        // control instance.
        if (_userControl == null)
        {
          _userControl = new UserControlDoTriggerByCallingExternalApplication(this);
        }

        return _userControl;
      }
    }

    #endregion UserControl


    #region interface IDoTrigger

    public SingleTrigger SingleTriggerStartTesting
    {
      get;
      set;
    } =
      new SingleTrigger
      {
        Description = "Start testing"
      };

    public SingleTrigger SingleTriggerStopTesting
    {
      get;
      set;
    } =
      new SingleTrigger
      {
        Description = "Stop testing"
      };

    /// <summary>
    /// Set only after Read returns, so if Read throws this stays false and the next send tries to
    /// read again.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// read last settings 
    /// </summary>
    /// <param name="cancellationToken"></param>
    public void Initialize(CancellationToken cancellationToken)
    {
      Read();

      initialized =
        true;
    }

    public void SendTriggerStartTesting(CancellationToken cancellationToken)
    {
      if (!initialized)
      {
        // Loads saved settings on the first send even if the host never called Initialize; the
        // token is passed on but Read does not use it.
        Initialize(cancellationToken);
      }

      // The null-conditional call means a trigger property set to null is skipped without error.
      SingleTriggerStartTesting?.Launch();
    }

    public void SendTriggerStopTesting(CancellationToken cancellationToken)
    {
      if (!initialized)
      {
        Initialize(cancellationToken);
      }

      SingleTriggerStopTesting?.Launch();
    }

    /// <summary>
    /// not supported  
    /// </summary>
    /// <param name="a"></param>
    public void SendTriggerForceExceeded(CancellationToken a)
    {
    }

    /// <summary>
    /// not supported  
    /// </summary>
    /// <param name="a"></param>
    public void SendTriggerStopSignalReceived(CancellationToken a)
    {
    }

    /// <summary>
    /// not supported  
    /// </summary>
    /// <param name="a"></param>
    public void SendTriggerSensorTemperatureTooHigh(CancellationToken a)
    {
    }

    /// <summary>
    /// not supported  
    /// </summary>
    /// <param name="a"></param>
    public void SendTriggerSensorTemperatureOk(CancellationToken a)
    {
    }

    #endregion interface IDoTrigger
  

    #region save and read

    [XmlIgnore]
    public List<SingleTrigger> AllTriggers
    {
      get
      {
        // A new list is built on each get, always in the order start then stop; Read pairs
        // triggers by this index, and XmlIgnore keeps the list from being written a second time
        // besides the two properties.
        return
          new List<SingleTrigger>
          {
            SingleTriggerStartTesting,
            SingleTriggerStopTesting
          };
      }
    }

    public void Save()
    {
      // The cached user control is excluded from the XML by its XmlIgnore field attribute.
      Utils.ToFile(Path.Combine(Utils.BaseDir, defaultFileName), this);
    }

    public void Read()
    {
      DoTriggerByCallingExternalApplication lastSettings = Utils.FromFile<DoTriggerByCallingExternalApplication>(Path.Combine(Utils.BaseDir, defaultFileName));
      // Example: i = 0 copies the loaded start-testing values, i = 1 the stop-testing values.
      for (int i = 0; i < AllTriggers.Count; i++)
      {
        // Update copies values into the existing objects rather than replacing them, so anything
        // holding these triggers, such as their cached controls, keeps the same instances.
        AllTriggers[i].Update(lastSettings.AllTriggers[i]);
      }
    }

    #endregion save and read


    #region ILaunchableAssemblyBase

    [XmlIgnore]
    public string Name
    {
      get
      {
        return
          "Trigger by calling an external application";
      }
    }

    [XmlIgnore]
    UIElement ILaunchableAssemblyBase.UserControl
    {
      get
      {
        return UserControl;
      }
    }

    public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
    {
      TreeViewItem treeViewItem =
        new TreeViewItem
        {
          Header = Name,
          Tag = this
        };

      ContextMenu contextMenu =
        new ContextMenu();
      treeViewItem.ContextMenu = contextMenu;

      // The evaluator travels in Tag so the click handler can reach its ParentWindow.
      MenuItem menuItem =
        new MenuItem
        {
          Header = "Edit ...",
          Tag = userRightsEvaluator
        };
      menuItem.Click += menuItemControlManually_Click;
      // enable only for supervisor
      Binding binding =
        new Binding
        {
          Source = userRightsEvaluator,
          Path = new PropertyPath("IsSupervisor"),
          Mode = BindingMode.OneWay
        };
      menuItem.SetBinding(MenuItem.IsEnabledProperty, binding);
      contextMenu.Items.Add(menuItem);

      return
        treeViewItem;
    }


    private void menuItemControlManually_Click(object sender, RoutedEventArgs e)
    {
      Utils45.OperatorLogSend(this, "menuItemControlManually_Click");

      try
      {
        // The sender is the menu item from GetOverView; if the sender or its Tag has another type,
        // the as-casts give null and the resulting NullReferenceException is caught below.
        Window parentWindow =
          ((sender as MenuItem).Tag as IUserRightsEvaluator).ParentWindow;

        // Opens the shared cached control without blocking, since Show is used and not ShowDialog.
        Utils.GetSimpleWindowClose("Edit trigger possibilities", UserControl, parentWindow, true).Show();
      }
      catch (Exception ex)
      {
        // Handled here instead of being left to the WPF event handler caller.
        Utils.HandleException(ex, false);
      }
    }

    #endregion ILaunchableAssemblyBase


    #region ISupportsReportConfiguration

    public void ReportConfiguration(System.Xml.XmlWriter writer)
    {
    }

    #endregion ISupportsReportConfiguration


    #region ISupportsSanityCheck

    /// <summary>
    /// nothing to do
    /// </summary>
    public void SanityCheck()
    {
    }

    #endregion ISupportsSanityCheck
  }


  /// <summary>
  /// Holds one trigger's description, enable flag, program path and arguments, and starts the
  /// program when launched.
  /// </summary>
  [Serializable]
  public class SingleTrigger : SimpleINotifyPropertyChangedImplementation
  {
    #region properties

    [XmlIgnore]
    // serialization of UserControl is not supported 
    // => need for following declaration
    [NonSerialized]
    private System.Windows.Controls.UserControl _userControl;

    public System.Windows.Controls.UserControl UserControl
    {
      get
      {
        if (_userControl == null)
        {
          _userControl = new UserControlSingleTrigger(this);
        }

        return _userControl;
      }
    }

    public string Description
    {
      get;
      set;
    }

    private bool _enable;

    public bool Enable
    {
      get
      {
        return
          _enable;
      }

      set
      {
        // Notifies only on a real change, so an Update with equal values raises no event;
        // Description and Arguments are auto-properties and never notify.
        if (_enable != value)
        {
          _enable = value;
          OnPropertyChanged("Enable");
        }
      }
    }

    private string _application;

    public string Application
    {
      get
      {
        return
          _application;
      }

      set
      {
        if (_application != value)
        {
          _application = value;
          OnPropertyChanged("Application");
        }
      }
    }

    public string Arguments
    {
      get;
      set;
    }

    #endregion properties

    /// <summary>
    /// Copies all four settings; Enable and Application go through their setters and so raise
    /// change notifications when they differ.
    /// </summary>
    internal void Update(SingleTrigger source)
    {
      Description =
        source.Description;

      Enable =
        source.Enable;

      Application =
        source.Application;

      Arguments =
        source.Arguments;
    }

    /// <summary>
    /// launch trigger
    /// </summary>
    public void Launch()
    {
      // Example: with Enable true but Application empty or null, nothing is logged and nothing is
      // started.
      if (Enable && (!String.IsNullOrEmpty(Application)))
      { 
        // Application and Arguments are each wrapped in quotes in the log text.
        LogSend($"'{Application}' '{Arguments}'");

        Utils.Launch(Application, Arguments, false, false, false);
      }
    }

    private static void LogSend(string msg)
    {
      // Each line reads as the Utils.Timestamp value, then "> Trigger." and the message.
      Trace.WriteLine($"{Utils.Timestamp} > Trigger.{msg}");
    }
  }
}
