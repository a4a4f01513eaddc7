/*
 * Drives a three-lamp stacklight and a buzzer through digital outputs. Pins handed to
 * SetDigitalOutputs are matched to the four functions by their Function text. SetState then
 * collapses the segment colors into on/off writes for the red, orange and green lamps and can
 * start the buzzer for a limited time. The buzzer timer is a static field guarded by a static
 * lock, so it is shared by every instance. Changes to Buzzing raise BuzzingValueChanged, which the
 * status bar view model listens to. The outputs must be assigned before SetState, Clear or
 * ExecuteOutputFunction write to them.
 */
using System;
using System.Timers;
using System.Windows;
using System.Collections.Generic;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SimpleStacklight
{
    /// <summary>
    /// Class Stacklight.
    /// </summary>
    public class SimpleStacklight : SimpleINotifyPropertyChangedImplementation, IDigitalOutputConsumer, IStacklightMef
    {
        /// <summary>
        /// Only the newest timer counts: BuzzerOn replaces it, and StopBuzzingEvent ignores any
        /// timer that is no longer stored here.
        /// </summary>
        static System.Timers.Timer buzzerTimer;
        static readonly object buzzerLock = new object();
        private bool buzzing;
        IDigitalOutput redLight;
        IDigitalOutput orangeLight;
        IDigitalOutput greenLight;
        IDigitalOutput buzzer;
        public event EventHandler BuzzingValueChanged;

        public string TypeName { get => this.GetType().Name; }
        public string Name { get => "IO Controlled Stacklight"; }

        public bool Buzzing
        {
            get { return this.buzzing; }

            set
            {
                // The event fires only on a real change, so listeners hear about each on/off
                // switch once.
                if (this.buzzing != value)
                {
                    this.buzzing = value;
                    OnBuzzingValueChanged();
                }
            }
        }


        public IDigitalOutput RedLight
        {
            get { return this.redLight; }
            set
            {
                if (redLight != value)
                {
                    redLight = value;
                    OnPropertyChanged();
                }
            }
        }

        public IDigitalOutput OrangeLight
        {
            get { return this.orangeLight; }
            set
            {
                if (orangeLight != value)
                {
                    orangeLight = value;
                    OnPropertyChanged();
                }
            }
        }

        public IDigitalOutput GreenLight
        {
            get { return this.greenLight; }
            set
            {
                if (greenLight != value)
                {
                    greenLight = value;
                    OnPropertyChanged();
                }
            }
        }

        public IDigitalOutput Buzzer
        {
            get { return this.buzzer; }
            set
            {
                if (buzzer != value)
                {
                    buzzer = value;
                    OnPropertyChanged();
                }
            }
        }

        public IEnumerable<string> GetAssociatedFunctions()
        {
            return new List<string> { "SimpleStacklight.RedLight", "SimpleStacklight.OrangeLight", "SimpleStacklight.GreenLight", "SimpleStacklight.Buzzer" };
        }

        public IList<string> GetNamesOfOutputs()
        {
            return new List<string> { "RedLight", "OrangeLight", "GreenLight", "Buzzer" };
        }


        /// <summary>
        /// The pin must be an IOPin, because the cast throws otherwise. A Function that matches
        /// none of the four names is ignored.
        /// </summary>
        private void SetDigitalOutput(IDigitalOutput pin)
        {
            switch (((IOPin)pin).Function)
            {
                case "RedLight": this.RedLight = pin; break;
                case "OrangeLight": this.OrangeLight = pin; break;
                case "GreenLight": this.GreenLight = pin; break;
                case "Buzzer": this.Buzzer = pin; break;
                default: break;
            }
        }

        /// <summary>
        /// If two pins carry the same function, the later one in the list replaces the earlier.
        /// </summary>
        public void SetDigitalOutputs(IList<IDigitalOutput> pins)
        {
            foreach (var pin in pins)
            {
                SetDigitalOutput(pin);
            }

        }

        /// <summary>
        /// Any name other than the four outputs throws a SimpleStacklightException tagged
        /// ConfigurationErrorDigitalIO.
        /// </summary>
        public void ExecuteOutputFunction(string function, bool value)
        {
            switch (function)
            {
                case "RedLight": this.RedLight.Write(value); break;
                case "OrangeLight": this.OrangeLight.Write(value); break;
                case "GreenLight": this.GreenLight.Write(value); break;
                case "Buzzer": this.Buzzer.Write(value); break;
                default: throw new SimpleStacklightException(@"Function '" + function + "' unknown in '" + GetType().Name + "'", ApplicationErrorSimpleStacklightModule.ConfigurationErrorDigitalIO);
            }
        }

        /// <summary>
        /// Each call creates a new view and view model, and each view model subscribes to
        /// BuzzingValueChanged.
        /// </summary>
        public UIElement UIElementStatusBar()
        {
            return new StatusbarItemView() { DataContext = new StatusbarItemViewModel(this) };
        }


        /// <summary>
        /// Lamps are written first, then the buzzer starts if requested. When BuzzerOn is false,
        /// the buzzer is not touched here.
        /// </summary>
        public void SetState(IStacklightState StacklightState)
        {
            var InMef = new List<SegmentColors>();
            foreach (var StacklightSegment in StacklightState.Segments)
            {
                InMef.Add(StacklightSegment.SegmentColor);
            }     
            
            this.SetStacklightColors(InMef);

            if (StacklightState.BuzzerOn)
            {
                // The cast binds before the multiplication. If BuzzerTime holds a fraction, e.g.
                // 2.5, it becomes 2 and then 2000 ms.
                int time = (int)StacklightState.BuzzerTime*1000;
                this.BuzzerOn(time);
            }
        }


        /// <summary>
        /// A zero or negative time falls back to 1000 ms. Each call stops and disposes any running
        /// timer and starts a fresh one, so the countdown restarts. For example, a 3000 ms call
        /// followed by a 5000 ms call one second later keeps the buzzer on for about 6 s in all.
        /// </summary>
        void BuzzerOn(int timeInMs)
        {
            if (timeInMs <= 0)
            {
                timeInMs = 1000; //Default=1000ms
            }

            lock (buzzerLock)
            {
                if (buzzerTimer != null)
                {
                    buzzerTimer.Stop();
                    buzzerTimer.Dispose();
                }
                buzzerTimer = new System.Timers.Timer(timeInMs);
                buzzerTimer.Elapsed += new ElapsedEventHandler(StopBuzzingEvent);
                buzzerTimer.Start();
                this.Buzzing = true;
                this.Buzzer.Write(true);
            }
        }



        /// <summary>
        /// The firing timer is stopped and disposed first. Under the lock, a timer that has since
        /// been replaced returns early, so an older timer cannot cut short a newer buzz. This
        /// handler runs on a thread-pool thread.
        /// </summary>
        private void StopBuzzingEvent(object source, ElapsedEventArgs e)
        {
            var timer = (System.Timers.Timer)source;
            timer.Stop();
            timer.Dispose();
            lock (buzzerLock)
            {
                if (timer != buzzerTimer)
                {
                    return;
                }
                this.Buzzer.Write(false);
                this.Buzzing = false;
            }
        }

        /// <summary>
        /// Writes false to all four outputs, but leaves Buzzing unchanged. A pending buzzer timer
        /// will still fire later and write false again.
        /// </summary>
        public void Clear()
        {
            this.RedLight.Write(false);
            this.OrangeLight.Write(false);
            this.GreenLight.Write(false);
            this.Buzzer.Write(false);
        }

        /// <summary>
        /// Segments are OR-ed per lamp. RedBlinking lights red steadily here, and any other color
        /// value changes nothing. Example: [Green, RedBlinking] gives red on, orange off, green on.
        /// </summary>
        private void SetStacklightColors(List<SegmentColors> colors)
        {

            bool red = false;
            bool yellow = false;
            bool green = false;

            foreach (var color in colors)
            {
                switch (color)
                {
                    case SegmentColors.Green: green = true; break;
                    case SegmentColors.Red: red = true; break;
                    case SegmentColors.Yellow: yellow = true; break;
                    case SegmentColors.RedBlinking: red = true; break;
                }
            }


            this.RedLight.Write(red);
            this.OrangeLight.Write(yellow);
            this.GreenLight.Write(green);
        }

        /// <summary>
        /// Setting the interval to 1 ms makes the running timer elapse almost at once.
        /// StopBuzzingEvent then switches the buzzer off and clears Buzzing by its usual path.
        /// </summary>
        public void StopBuzzing()
        {
            buzzerTimer.Interval = 1;
        }

        /// <summary>
        /// May be raised from the timer's thread-pool thread when StopBuzzingEvent clears Buzzing.
        /// </summary>
        public void OnBuzzingValueChanged()
        {
            BuzzingValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Stacklight Exception handling.
    /// </summary>
    public class SimpleStacklightException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.Stacklight;

        /// <summary>
        /// The base exception gets the Stacklight category and the enum's numeric value as its
        /// error code.
        /// </summary>
        internal SimpleStacklightException(string message, ApplicationErrorSimpleStacklightModule error) : base(message, ErrorCategory.Stacklight, (int)error)
        {
        }
    }

}
