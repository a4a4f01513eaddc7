/*
 * Builds a list of joystick functions, each pairing a button caption with a parameterless delegate
 * that calls one of this class's jf handler methods, so a caller can show the captions and run the
 * matching action. JoystickFunction holds one such entry. The list is kept in the
 * joystickFunctions field, which stays null until InitializeJoystickFunctions fills it.
 */
using System.Collections.Generic;
using System;
namespace WELRORA.CondorSigma
{
    class ModifyableJoystick_Attempt1
    {
        /// <summary>
        /// Null until InitializeJoystickFunctions assigns it, so any reader must run after that
        /// call or check for null.
        /// </summary>
        List<JoystickFunction> joystickFunctions;

        void GetDefaultJoystickAssignment()
        {

        }

        void GetJoystickAssignmentMTI()
        {

        }

        /// <summary>
        /// Builds a fresh list on each call and replaces the earlier one, so repeated calls never
        /// duplicate entries.
        /// </summary>
        private void InitializeJoystickFunctions()
        {
            // Each entry wraps its handler in a lambda, so the handler runs only when the entry's
            // Action is invoked, not while the list is built. The list order is the order in which
            // the captions are enumerated.
            joystickFunctions = new List<JoystickFunction>()
            {
                new JoystickFunction()
                    {
                        ButtonText = "Test", Action = () => { jfDoTest();},
                    }, 
                    new JoystickFunction()
                    {
                        ButtonText = "Toggle tweezer", Action = () => { jfToggleTweezer();},
                    }, 
                    new JoystickFunction()
                    {
                        ButtonText = "Move", Action = () => { jfToggleTweezer();},
                    }, 
                    new JoystickFunction()
                    {
                        ButtonText = "Cancel new sample", Action = () => { jfToggleTweezer();},
                    }, 
                    new JoystickFunction()
                    {
                        ButtonText = "Vacuum", Action = () => { jfVacuum();},
                    }, 
                    new JoystickFunction()
                    {
                        ButtonText = "Grade 1", Action = () => { jfGrade1();},
                    }, 
                    new JoystickFunction()
                    {
                        ButtonText = "Grade 2", Action = () => { jfGrade2();},
                    },
                    new JoystickFunction()
                    {
                        ButtonText = "Grade 3", Action = () => { jfGrade3();},
                    }, 
                    new JoystickFunction()
                    {
                        ButtonText = "Grade 4", Action = () => { jfGrade4();},
                    }, 
                    new JoystickFunction()
                    {
                        ButtonText = "Grade 5", Action = () => { jfGrade5();},
                    }, 
                    new JoystickFunction()
                    {
                        ButtonText = "Grading", Action = () => { jfGrading();},
                    }, 
                    new JoystickFunction()
                    {
                        ButtonText = "Park", Action = () => { jfPark();},
                    },
                    new JoystickFunction()
                    {
                        ButtonText = "Lower limit", Action = () => { jfLowerLimit();},
                    }, 
                    new JoystickFunction()
                    {
                        ButtonText = "New sample", Action = () => { jfNewSample();},
                    },
                    new JoystickFunction()
                    {
                        ButtonText = "Delete", Action = () => { jfDelete();},
                    },
                    new JoystickFunction()
                    {
                        ButtonText = "Null", Action = () => { jfNull();},
                    },

            };
        }

        void jfDoTest()
        {

        }

        

        void jfToggleTweezer()
        {

        }

        void jfVacuum()
        {

        }

        void jfGrade1()
        {

        }

        void jfGrade2()
        {

        }

        void jfGrade3()
        {
        }

        void jfGrade4()
        {

        }

        void jfGrade5()
        {

        }

        void jfGrading()
        {

        }

        void jfPark()
        {

        }

        void jfLowerLimit()
        {

        }

        void jfNewSample()
        {

        }

        void jfDelete()
        {

        }

        void jfNull()
        {

        }

        void jfPrintReport()
        {

        }

        void jfCloseSample()
        {

        }

        void jfClearAllMeasurements()
        {

        }

        void jfGotoCameraPosition()
        {

        }


    }

    /// <summary>
    /// Plain holder for one button: the caption, an optional tooltip and the delegate to run when
    /// the button is chosen.
    /// </summary>
    public class JoystickFunction
    {
        public string ButtonText { get; set; }
        /// <summary>
        /// No entry built in InitializeJoystickFunctions sets this, so for those entries it stays
        /// null.
        /// </summary>
        public string ButtonTooltipText { get; set; }
        /// <summary>
        /// A public field rather than a property. A JoystickFunction created without it holds no
        /// delegate, so a caller invoking it should check for null first.
        /// </summary>
        public Action Action;


    }
}
