/*
 * Repeats the inherited pattern NrRepeats times. The preview draws the pattern once per repeat,
 * each time with the same copy of the parent position, while position is passed by ref and carried
 * from one pass to the next. After each pass it grows EnclosingRect to the reached position and
 * finally adds a green outline around all passes. GetNrOfRepeats reports NrRepeats, and
 * CountEntries multiplies the inherited count by it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using static WELRORA.CondorSigma.Tools;

namespace AutomationModel
{
    [Serializable]
    public class RepeatPatternEntry : PatternEntry, IAmContainer
    {
        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Repeat_pattern; }
        }

        private int _NrRepeats;

        public int NrRepeats
        {
            get { return _NrRepeats; }
            set
            {
                _NrRepeats = value;
                OnPropertyChanged("NrRepeats");
            }
        }

        private bool _RepeatDuringVerify;

        public bool RepeatDuringVerify
        {
            get { return _RepeatDuringVerify; }
            set
            {
                _RepeatDuringVerify = value; OnPropertyChanged("RepeatDuringVerify");
            }
        }

        public RepeatPatternEntry()
        {
            CommandType = (int)AutomationParameterSetCameraProgram.RepeatPatternFunc;
        }

        internal override List<FrameworkElement> GetVisualisation(ref Position position, Position parentPosition)
        {
            List<FrameworkElement> frameworkElements = new List<FrameworkElement>();
            Position startPosition = new Position(parentPosition);
            // NaN resets the bounds so each preview computes its own outline. With NrRepeats 0 no
            // pass runs and the outline is built from this NaN rect.
            EnclosingRect = new Rect(Double.NaN, Double.NaN, Double.NaN, Double.NaN);
            for (var i = 0; i < NrRepeats; i++)
            {
                frameworkElements.AddRange(base.GetVisualisation(ref position, startPosition));
                UpdateEnclosingRect(position.x, position.y);
            }
            Rectangle rectangle = GetRectangleFromRect(EnclosingRect);
            rectangle.Stroke = Brushes.Green;
            rectangle.StrokeThickness = 3.0;

            // Tags the outline with this entry.
            rectangle.Tag = this;
            frameworkElements.Add(rectangle);

            return frameworkElements;
        }

        public override int GetNrOfRepeats()
        {
            return NrRepeats;
        }

        public override void Execute(bool safeZHeight = true)
        {
            // Runs the PatternEntry behaviour with its default argument, which records the
            // tester's current position as the start.
            base.Execute();
        }

        /// <summary>
        /// Gets the user controll that is used to select and change the values of this entry.
        /// </summary>
        /// <returns></returns>
        public override UIElement GetEditControl()
        {
            StackPanel controlToUse = new StackPanel();
            controlToUse.Orientation = Orientation.Horizontal;
            UserControlEditPattern editPattern = new UserControlEditPattern(this);
            if (editPattern != null)
            {
                // The pattern editor gets a fixed width of 300, and the repeat editor sits to its
                // right in the horizontal panel.
                editPattern.Width = 300;
                controlToUse.Children.Add(editPattern);
                controlToUse.Children.Add(new UserControlEditRepeatPattern(this));
                return controlToUse;
            }

            return null;
        }

        public override int CountEntries()
        {
            // Example: 4 inherited entries with NrRepeats 3 counts as 12.
            return NrRepeats * base.CountEntries();
        }

        public override string ToString()
        {
            return
                string.Format(
                    "Repeat pattern entry: Name {0}, Description: {1}, Repeats: {2}, Repeat during verify: {3}", Name,
                    Description, NrRepeats, RepeatDuringVerify);
        }
    }
}
