/*
 * Holds one editable grading-rule row for data binding and converts it to and from a
 * dash-separated string. Every setter raises a change notification only when the value actually
 * changes. Setting TestResultValue also updates TestResultIsForce. The constructor fills the
 * operator and And/Or choice lists and records whether the row has index 0. StringToRuleRow reads
 * the field layout that RuleRowToString writes. Both pick the pull layout or the comparison layout
 * by the same test on the pull flag and the force result, and both depend on FirstRow for where
 * the fields start.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses.AutogradingSettings
{
    public class GradingRuleRow : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Choices for the first comparison. The constructor fills this list, and OperatorTwo, with
        /// five comparison strings followed by an empty string.
        /// </summary>
        private ObservableCollection<String> _operatorOne;
        public ObservableCollection<String> OperatorOne
        {
            get { return this._operatorOne; }
            set
            {
                if (_operatorOne != value)
                {
                    this._operatorOne = value;
                    this.OnPropertyChanged("OperatorOne");
                }
            }
        }
        /// <summary>
        /// True only for the row built with index 0. StringToRuleRow reads it to know the string
        /// has no leading And/Or field, so each field index there is one lower than for later rows.
        /// </summary>
        public bool FirstRow { get; set; }
        private String operatorOneSelected;
        public String OperatorOneSelected
        {
            get { return this.operatorOneSelected; }
            set
            {
                if (this.operatorOneSelected != value)
                {
                    this.operatorOneSelected = value;
                    this.OnPropertyChanged("OperatorOneSelected");
                }
            }
        }
        private ObservableCollection<String> _operatorTwo;
        public ObservableCollection<String> OperatorTwo
        {
            get { return this._operatorTwo; }
            set
            {
                if (_operatorTwo != value)
                {
                    this._operatorTwo = value;
                    this.OnPropertyChanged("OperatorTwo");
                }
            }
        }
        private String operatorTwoSelected;
        public String OperatorTwoSelected
        {
            get { return this.operatorTwoSelected; }
            set
            {
                if (this.operatorTwoSelected != value)
                {
                    this.operatorTwoSelected = value;
                    this.OnPropertyChanged("OperatorTwoSelected");
                }
            }
        }
        private ObservableCollection<String> andOrOperator;
        public ObservableCollection<String> AndOrOperator
        {
            get { return this.andOrOperator; }
            set
            {
                if (andOrOperator != value)
                {
                    this.andOrOperator = value;
                    this.OnPropertyChanged("AndOrOperator");
                }
            }
        }
        private String andOrOperatorSelected;
        public String AndOrOperatorSelected
        {
            get { return this.andOrOperatorSelected; }
            set
            {
                if (this.andOrOperatorSelected != value)
                {
                    this.andOrOperatorSelected = value;
                    this.OnPropertyChanged("AndOrOperatorSelected");
                }
            }
        }

        private String textBoxOne;
        public String TextBoxOne
        {
            get { return textBoxOne; }
            set
            {
                if (textBoxOne != value)
                {
                    textBoxOne = value;
                    this.OnPropertyChanged("TextBoxOne");
                }
            }
        }

        private String textBoxTwo;
        public String TextBoxTwo
        {
            get { return textBoxTwo; }
            set
            {
                if (textBoxTwo != value)
                {
                    textBoxTwo = value;
                    this.OnPropertyChanged("TextBoxTwo");
                }
            }
        }

        /// <summary>
        /// In the pull layout this is written by ToString as "True" or "False", which Boolean.Parse
        /// accepts when reading it back.
        /// </summary>
        private bool _isThere;
        public bool IsThere
        {
            get { return this._isThere; }
            set
            {
                if (this._isThere != value)
                {
                    this._isThere = value;
                    this.OnPropertyChanged("IsThere");
                }
            }
        }

        private String _testResultValue;
        public String TestResultValue
        {
            get { return _testResultValue; }
            set
            {
                if (value != _testResultValue)
                {
                    _testResultValue = value;
                    // Only the exact text "ForcePeakValue" sets the force flag. That flag makes
                    // both serialization methods use the comparison layout even when the pull flag
                    // is set. The flag changes before this property's own notification is raised.
                    if (value == "ForcePeakValue")
                    {
                        TestResultIsForce = true;
                    }
                    else
                    {
                        TestResultIsForce = false;
                    }

                    this.OnPropertyChanged("TestResultValue");

                }
            }
        }

        private bool _testResultIsForce;
        public bool TestResultIsForce
        {
            get { return _testResultIsForce; }
            set
            {
                if (value != _testResultIsForce)
                {
                    _testResultIsForce = value;
                    this.OnPropertyChanged("TestResultIsForce");
                }
            }
        }

        public int RuleIndex { get; set; }

        /// <summary>
        /// Index 0 makes this the first row; any other value, including a negative one, gives a
        /// later row.
        /// </summary>
        public GradingRuleRow(int index)
        {
            SetOperators();
            SetAndOr();
            if (index == 0)
            {
                FirstRow = true;
            }
            else
            {
                FirstRow = false;
            }
            RuleIndex = index;
        }

        private void SetOperators()
        {
            // Fresh collections replace any earlier ones, so each setter raises its notification
            // before the items are added.
            OperatorOne = new ObservableCollection<string>();
            OperatorTwo = new ObservableCollection<string>();

            OperatorOne.Add(">");
            OperatorOne.Add("<");
            OperatorOne.Add(">=");
            OperatorOne.Add("<=");
            OperatorOne.Add("=");
            OperatorOne.Add("");

            OperatorTwo.Add(">");
            OperatorTwo.Add("<");
            OperatorTwo.Add(">=");
            OperatorTwo.Add("<=");
            OperatorTwo.Add("=");
            OperatorTwo.Add("");
        }

        private void SetAndOr()
        {
            AndOrOperator = new ObservableCollection<string>();

            AndOrOperator.Add("And");
            AndOrOperator.Add("Or");
        }

        /// <summary>
        /// Builds the row with a trailing dash after every field. The pull layout (pull flag set
        /// and not a force result) is [AndOr-]TestResult-IsThere-. Otherwise the comparison layout
        /// is [AndOr-]TestResult-Op1-Text1-[Op2-Text2-]. For example, a later row with And,
        /// ForcePeakValue, &lt;= and 10 and no second operator gives
        /// "And-ForcePeakValue-&lt;=-10-".
        /// </summary>
        public String RuleRowToString(bool isPullMethod)
        {
            StringBuilder gradingRuleRowStringBuilder = new StringBuilder();
            if (isPullMethod && !TestResultIsForce)
            {
                // The And/Or prefix is written whenever one is selected, whatever FirstRow says.
                // StringToRuleRow expects it only on rows that are not the first.
                if (AndOrOperatorSelected != null)
                {
                    gradingRuleRowStringBuilder.Append(AndOrOperatorSelected + "-");
                }

                gradingRuleRowStringBuilder.Append(TestResultValue + "-");
                gradingRuleRowStringBuilder.Append(IsThere.ToString() + "-");
            }
            else
            {
                if (AndOrOperatorSelected != null)
                {
                    gradingRuleRowStringBuilder.Append(AndOrOperatorSelected + "-");
                }

                gradingRuleRowStringBuilder.Append(TestResultValue + "-" + OperatorOneSelected + "-" + TextBoxOne + "-");
                // The second comparison is added only when its operator is selected; the text
                // after it is written even when empty.
                if (OperatorTwoSelected != null)
                {
                    gradingRuleRowStringBuilder.Append(OperatorTwoSelected + "-" + textBoxTwo + "-");
                }
            }

            return gradingRuleRowStringBuilder.ToString();
        }

        /// <summary>
        /// The split runs before the whitespace check, so value must not be null. An empty or
        /// whitespace string leaves the row unchanged.
        /// </summary>
        public void StringToRuleRow(String value, bool isPullMethod)
        {
            String[] values = value.Split('-');

            if (!String.IsNullOrWhiteSpace(value))
            {
                if (FirstRow)
                {
                    // Later rows start with the And/Or field, so their result is at index 1; the
                    // first row has it at index 0.
                    TestResultValue = values[0];
                }
                else
                {
                    TestResultValue = values[1];
                }

                // Picks the layout from the result just read, mirroring the test in
                // RuleRowToString. Example: the later row "Or-Foo-True-" splits into Or, Foo, True
                // and an empty last item, giving And/Or "Or", result "Foo" and IsThere true.
                if (isPullMethod && TestResultValue != "ForcePeakValue")
                {
                    if (!FirstRow)
                    {
                        AndOrOperatorSelected = values[0];
                        IsThere = Boolean.Parse(values[2]);
                    }
                    else
                    {
                        IsThere = Boolean.Parse(values[1]);
                    }
                }
                else
                {
                    if (!String.IsNullOrWhiteSpace(value))
                    {
                        if (!FirstRow)
                        {
                            AndOrOperatorSelected = values[0];
                            OperatorOneSelected = values[2];
                            TextBoxOne = values[3];
                            // The trailing dash after TextBoxOne guarantees that index 4 exists.
                            // "And-ForcePeakValue-<=-10-" splits into five items with an empty
                            // last one, so the second operator and text keep their current values.
                            if (!(String.IsNullOrWhiteSpace(values[4])))
                            {
                                OperatorTwoSelected = values[4];
                                TextBoxTwo = values[5];
                            }
                        }
                        else
                        {
                            // Same fields shifted down by one, because the first row carries no
                            // And/Or field.
                            OperatorOneSelected = values[1];
                            TextBoxOne = values[2];
                            if (!(String.IsNullOrWhiteSpace(values[3])))
                            {
                                OperatorTwoSelected = values[3];
                                TextBoxTwo = values[4];
                            }
                        }
                    }
                }
            }
        }
    }
}
