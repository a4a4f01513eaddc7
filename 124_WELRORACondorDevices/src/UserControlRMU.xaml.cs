namespace WELRORA.CondorDevices
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using WELRORA.Interfaces;
    using WELRORA.Lib;
    using WELRORA.UtilsManaged;

    /// <summary>
    /// user control for RMU.
    /// </summary>
    public partial class UserControlRMU : UserControl
    {
        /// <summary>
        /// object representing RMU.
        /// </summary>
        private RMU rmu;

        /// <summary>
        /// event used to synchronize sensor selection with loop doing rotation test,
        /// </summary>
        private AutoResetEvent sensorChangeCompleted = new AutoResetEvent(false);

        /// <summary>
        /// signalled by the test that is to stop,
        /// </summary>
        private volatile bool abortRequested;

        /// <summary>
        /// contains id for sensor during rotation test.
        /// </summary>
        private int selected;

        /// <summary>
        /// initializes a new instance of the UserControlRMU class.
        /// </summary>
        /// <param name="mu">MU reference</param>
        /// <param name="machineParameters">used by adc user control to build ui</param>
        public UserControlRMU(RMU mu, MachineParameters machineParameters)
        {
            this.InitializeComponent();

            if (mu != null)
            {
                this.rmu = mu;
                this.DataContext = mu;

                this.userControlAdc.Adc = mu.iAdc;

                this.userControlBaseMU.Mu = mu;

                IHead head = mu.iHead;
                this.userControlBaseMU.Head = head;

                if (head != null)
                {
                    this.headInfoRmuOnly.DataContext = head;

                    // detect changes on head
                    head.CurrentlyActiveSensorChanged += this.controllerBoardHead_CurrentlyActiveSensorChanged;
                }
            }

            this.userControlAdc.MachineParameters = machineParameters;

            // The buttons and the list are filled on load, because the change event only fires on
            // later changes.
            this.Loaded += (s, e) => this.VisiblyUpdateActiveSensor();
            // Leaving the visual tree ends a running rotation test. The head subscription is not
            // removed here.
            this.Unloaded += (s, e) => this.abortRequested = true;
        }

        /// <summary>
        /// generates list consisting of SensorInfoWithActive, see class below.
        /// </summary>
        /// <returns>list from sensorinfo with active indicator</returns>
        private List<SensorInfoWithActive> GetCollectionOfSensorInfoWithActive()
        {
            // Incremented here and decremented on both return paths, so the trace indentation
            // stays balanced.
            Debug.IndentLevel++;
            if (this.rmu != null)
            {
                IHead iHead = this.rmu.iHead;
                MUInfoRMU muInfoRmu = this.rmu.MuInfoRMU;

                var list = new List<SensorInfoWithActive>();

                // concat sensors with information if sensor is active
                if (iHead != null)
                {
                    SensorInfo activeSensorInfo = iHead.CurrentlyActiveSensor;

                    // muInfoRmu and its sensorsInfo are used without null checks here, unlike in
                    // GetIndexCurrentlyActiveSensor.
                    foreach (SensorInfo info in muInfoRmu.sensorsInfo)
                    {
                        bool active = false;

                        // Sensors are matched by serial number, not by reference, since
                        // CurrentlyActiveSensor may be a different object from the list entry.
                        if (activeSensorInfo != null && info.SerialNumber == activeSensorInfo.SerialNumber)
                        {
                            active = true;
                        }

                        list.Add(new SensorInfoWithActive { SensorInfo = info, SensorIsActive = active });
                    }
                }

                // Every exit undoes the IndentLevel increment made at the start of the method.
                Debug.IndentLevel--;
                return list;
            }

            Debug.IndentLevel--;
            return null;
        }

        /// <summary>
        /// updates ui acc to active sensor.
        /// </summary>
        private void VisiblyUpdateActiveSensor()
        {
            // make note
            Trace.WriteLine(Utils.Timestamp + " VisiblyUpdateActiveSensor");

            // obtain list of sensors and wether or not they are active
            List<SensorInfoWithActive> list = this.GetCollectionOfSensorInfoWithActive();

            // update list of sensors
            this.listViewSensors.DataContext = list;

            // A null list means there is no RMU. The list view is cleared before returning and the
            // buttons keep their previous content.
            if (list == null)
            {
                return;
            }

            // find optocouplerValue of active sensor if any
            int optocouplerValue = 1;

            // search for the bottom sensor in list, and it's optocoupler value
            var rmuSensors = new List<Button> { this.btnRmuBottom, this.btnRmuRight, this.btnRmuTop, this.btnRmuLeft };

            // save current
            SensorInfoWithActive currentSensorInfoWithActive = null;

            for (int c = 0; c < list.Count; c++)
            {
                SensorInfoWithActive current = list[c];
                if (current != null && current.SensorIsActive)
                {
                    currentSensorInfoWithActive = current;
                    optocouplerValue = current.SensorInfo.OptocouplerValue;
                    break;
                }
            }

            // if no sensor was active, abort
            if (currentSensorInfoWithActive == null)
            {
                // The buttons are left as they were, since there is nothing to orient them by.
                Trace.WriteLine("no sensor marked active!");
                return;
            }

            // make note
            Trace.WriteLine(string.Format("bottom sensor is '{0}' of type '{1}'", currentSensorInfoWithActive.SensorInfo.Name, currentSensorInfoWithActive.SensorInfo.SensorType));

            // place rmu content so that it correspond to currently active sensor
            for (int c = 0; c < rmuSensors.Count; c++)
            {
                // A null value means the previous step found no sensor for that optocoupler value,
                // as happens when fewer than four sensors are fitted.
                if (currentSensorInfoWithActive != null)
                {
                    // set tooltip
                    rmuSensors[c].ToolTip = currentSensorInfoWithActive.SensorInfo.HumanReadableTypeName + "sensor named '" + currentSensorInfoWithActive.SensorInfo.Name  + "'";

                    // work around selectSensorBySensorInfo
                    rmuSensors[c].Tag = currentSensorInfoWithActive;

                    // find our name in prior list
                    for (int p = 0; p < list.Count; p++)
                    {
                        // This looks for the index of the entry holding the current button's
                        // optocoupler value, so the caption is that sensor's position in the list.
                        // If no entry matches, the button keeps its old caption.
                        if (list[p].SensorInfo.OptocouplerValue == optocouplerValue)
                        {
                            rmuSensors[c].Content = p.ToString();
                            break;
                        }
                    }
                }
                else
                {
                    rmuSensors[c].ToolTip = "no sensor";
                    rmuSensors[c].Tag = null;
                    rmuSensors[c].Content = string.Empty;
                }

                // clockwise calculation of next optocoupler
                switch (optocouplerValue)
                {
                    case 1:
                        optocouplerValue = 2;
                        break;
                    case 2:
                        optocouplerValue = 4;
                        break;
                    case 4:
                        optocouplerValue = 8;
                        break;
                    case 8:
                        optocouplerValue = 1;
                        break;
                    default:
                        {
                            // it has "unexpected value"
                            throw new ApplicationException(
                                "optocoupler had unexpected value ('" + optocouplerValue + "'), while 1, 2, 4 or 8 expected");
                        }
                }

                // find next sensor
                currentSensorInfoWithActive = null;

                foreach (SensorInfoWithActive info in list)
                {
                    if (info.SensorInfo.OptocouplerValue == optocouplerValue)
                    {
                        currentSensorInfoWithActive = info;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// implements action to be taken when sensor has been changed on the KSM.
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
        private void controllerBoardHead_CurrentlyActiveSensorChanged(object sender, EventArgs e)
        {
            // The head may raise this event from a non-UI thread, so the refresh is queued to the
            // dispatcher. The signal is set only after the refresh, which lets the rotation test
            // continue only once the display shows the new sensor.
            Action action = () =>
                {
                    this.VisiblyUpdateActiveSensor();

                    // notify case we are performing rotation test
                    this.sensorChangeCompleted.Set();
                };

            // delegate to dispatcher thread
            this.QueueInvoke(action);
        }

        /// <summary>
        /// handler for double click in list and select from context menu.
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
        private void MenuItem_SelectClick(object sender, RoutedEventArgs e)
        {
            Utils.LogFunctionCall(this, MethodBase.GetCurrentMethod().Name);

            // rmu is used without a null check; if the control was built with a null RMU, this
            // throws.
            IHead iHead = this.rmu.iHead;

            if (iHead != null)
            {
                SensorInfoWithActive info = this.listViewSensors.SelectedItem as SensorInfoWithActive;

                if (info != null)
                {
                    SensorInfo sensorInfo = info.SensorInfo;

                    if (sensorInfo != null)
                    {
                        // This only requests the change. The list and the buttons are refreshed
                        // once the head raises CurrentlyActiveSensorChanged.
                        iHead.SelectSensorBySensorInfo(sensorInfo.OptocouplerValue);
                    }
                }
            }
        }

        /// <summary>
        /// handler for click on button representing current sensor.
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
        private void btnRmuSelect_Click(object sender, RoutedEventArgs e)
        {
            Utils.LogFunctionCall(this, MethodBase.GetCurrentMethod().Name);

            var button = sender as Button;

            if (button != null)
            {
                IHead iHead = this.rmu.iHead;

                if (iHead != null)
                {
                    SensorInfoWithActive info = button.Tag as SensorInfoWithActive;

                    if (info != null)
                    {
                        SensorInfo sensorInfo = info.SensorInfo;

                        if (sensorInfo != null)
                        {
                            // given optocoupler value provoke sensor change that shall be notified from the Condor callback
                            iHead.SelectSensorBySensorInfo(sensorInfo.OptocouplerValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// finds index of currently active sensor.
        /// </summary>
        /// <returns>index</returns>
        private int GetIndexCurrentlyActiveSensor()
        {
            if (this.rmu != null)
            {
                IHead iHead = this.rmu.iHead;
                MUInfoRMU muInfoRmu = this.rmu.MuInfoRMU;

                if (iHead != null)
                {
                    SensorInfo activeSensorInfo = iHead.CurrentlyActiveSensor;

                    if (activeSensorInfo != null)
                    {
                        var sensorsInfo = muInfoRmu.sensorsInfo;
                        if (sensorsInfo != null)
                        {
                            for (int c = 0; c < sensorsInfo.Count; c++)
                            {
                                SensorInfo info = sensorsInfo[c];

                                if ((info != null) && (info.SerialNumber == activeSensorInfo.SerialNumber))
                                {
                                    // found
                                    return c;
                                }
                            }
                        }
                    }
                }
            }

            // default to first if undefined
            return 0;
        }

        /// <summary>
        /// runs periodically in a separate thread.
        /// </summary>
        private void RotationTestStart()
        {
            if (this.rmu != null)
            {
                IHead iHead = this.rmu.iHead;
                MUInfoRMU muInfoRmu = this.rmu.MuInfoRMU;

                if (iHead != null)
                {
                    var sensorsInfo = muInfoRmu.sensorsInfo;

                    if (sensorsInfo != null)
                    {
                        // obtain currently active sensor
                        this.selected = this.GetIndexCurrentlyActiveSensor();

                        // Cleared here rather than in the click handler, so a Stop pressed before
                        // this line is overridden and the test still starts.
                        this.abortRequested = false;

                        // perform endles selection until aborted
                        while (!this.abortRequested)
                        {
                            // Advances before selecting, so the first sensor chosen is the one
                            // after the active one. The modulo wraps the index back to 0 after the
                            // last entry; an empty sensorsInfo list would throw
                            // DivideByZeroException here.
                            this.selected = (this.selected + 1) % sensorsInfo.Count;
                            SensorInfo info = sensorsInfo[this.selected];

                            if (info != null)
                            {
                                // given optocoupler value provoke sensor change that shall be notified from the Condor callback
                                iHead.SelectSensorBySensorInfo(info.OptocouplerValue);
                            }

                            // don't proceed until sensor has been changed or fail.
                            this.sensorChangeCompleted.WaitOne(TimeSpan.FromSeconds(10));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// handler for rotation test start button.
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
        private void RotationTestStart_Click(object sender, RoutedEventArgs e)
        {
            Utils.LogFunctionCall(this, MethodBase.GetCurrentMethod().Name);

            // define device loop
            Action action = () =>
            {
                this.RotationTestStart();
            };

            // offload to other thread
            action.BeginInvoke(null, null);
        }

        /// <summary>
        /// handler for rotation test stop button.
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
        private void RotationTestStop_Click(object sender, RoutedEventArgs e)
        {
            Utils.LogFunctionCall(this, MethodBase.GetCurrentMethod().Name);

            // ask task
            this.abortRequested = true;
        }
    }

    /// <summary>
    /// helper class containing sensor info together with indication if sensor is active.
    /// </summary>
    public class SensorInfoWithActive
    {
        /// <summary>
        /// gets or sets sensor info.
        /// </summary>
        public SensorInfo SensorInfo { get; set; }

        /// <summary>
        /// gets or sets whether sensor is active or not.
        /// </summary>
        public bool SensorIsActive { get; set; }
    }
}
