/*
 * Describes a user's rights as a set of boolean flags plus the owning window, offers a simple
 * implementation built from an IUser or from fixed presets, and provides WPF value converters that
 * turn such an evaluator into a bool or a Visibility for a required operator level. SimpleUser
 * derives its flags from a single operator level, and the visibility converter delegates to the
 * bool converter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace WELRORA.SigmaInterfaces {
    /// <summary>
    /// What the current user may do, and the window that dialogs opened on its behalf belong to.
    /// </summary>
    public interface IUserRightsEvaluator {
        bool IsDebug { get; }
        bool IsDeveloper { get; }
        bool IsWELRORAUser { get; }
        bool IsEngineer { get; }
        bool IsSupervisor { get; }
        bool IsOperator { get; }
        IUser User { get; }
        Window ParentWindow { get; }
    }

    public class UserRightsEvaluatorSimple : IUserRightsEvaluator {
        public bool IsDebug => false;
        public bool IsDeveloper { get; private set; }
        public bool IsWELRORAUser { get; private set; }
        public bool IsEngineer { get; private set; }
        public bool IsSupervisor { get; private set; }
        public bool IsOperator { get; private set; }
        /// <summary>
        /// Not part of the interface; it is simply the negation of IsOperator.
        /// </summary>
        public bool IsNoOperator => !IsOperator;
        public IUser User { get; private set; }
        public Window ParentWindow { get; private set; }


        /// <summary>
        /// All flags stay at their default false and User stays null, so only the parent window is
        /// recorded.
        /// </summary>
        public static IUserRightsEvaluator Create_UserRightsEvaluatorNothingAllowed(System.Windows.Window parentWindow) {
            return new UserRightsEvaluatorSimple() { ParentWindow = parentWindow };
        }

        /// <summary>
        /// Each flag is copied from user once at creation, so later changes to the user's level are
        /// not seen by this evaluator; user must not be null.
        /// </summary>
        public static IUserRightsEvaluator Create_UserRightsEvaluator(System.Windows.Window parentWindow, IUser user) {
            return new UserRightsEvaluatorSimple() { IsDeveloper = user.IsDeveloper, IsWELRORAUser = user.IsWELRORAUser, IsEngineer = user.IsEngineer,
                                                     IsSupervisor = user.IsSupervisor, IsOperator = user.IsOperator, User = user, ParentWindow = parentWindow };
        }

        /// <summary>
        /// Flags are set literally rather than read from the created user, so IsDeveloper remains
        /// false even though the user's level is DeveloperWelrora.
        /// </summary>
        public static IUserRightsEvaluator Create_UserRightsEvaluatorWELRORAUser(System.Windows.Window parentWindow = null) {
            return new UserRightsEvaluatorSimple() {
                IsWELRORAUser = true, IsEngineer = true, IsSupervisor = true, IsOperator = true, ParentWindow = parentWindow,
                User = new SimpleUser(EnOperatorLevel.DeveloperWelrora) { JoystickSpeedLevel = OperatorJoystickSpeedLevel.FullSpeed }
            };
        }
    }

    public class SimpleUser : IUser {
        public string Name { get; set; }

        public OperatorJoystickSpeedLevel JoystickSpeedLevel { get; set; }

        public CultureInfo Culture { get; }

        public CultureInfo UICulture { get; }

        public EnOperatorLevel OperatorLevel { get; private set; }

        public SimpleUser(EnOperatorLevel level) {
            OperatorLevel = level;
        }
        /// <summary>
        /// Each flag compares the level against a threshold in the enum's numeric order, so one
        /// level enables every flag whose threshold is at or below it.
        /// </summary>
        public bool IsDeveloper { get { return OperatorLevel >= EnOperatorLevel.DeveloperWelrora; } }
        public bool IsWELRORAUser { get { return OperatorLevel >= EnOperatorLevel.ServiceEngineerWelrora; } }
        public bool IsEngineer { get { return OperatorLevel >= EnOperatorLevel.Engineer; } }
        public bool IsSupervisor { get { return OperatorLevel >= EnOperatorLevel.Supervisor; } }
        public bool IsOperator { get { return OperatorLevel >= EnOperatorLevel.Operator; } }
    }

    [ValueConversion(typeof(IUserRightsEvaluator), typeof(bool))]
    public class UserRightsToBoolConverter : IValueConverter {

        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture) {
            var userRightsEvaluator = value as IUserRightsEvaluator;
            // Anything that is not an evaluator, including null, yields false, as does a missing
            // parameter.
            if (userRightsEvaluator == null)
                return false;
            if (parameter == null)
                return false;
            // The binding's ConverterParameter must be a boxed EnOperatorLevel; any other type
            // makes this unboxing cast throw.
            var requiredRight = (EnOperatorLevel)parameter;
            switch (requiredRight) {
                // None needs no right, so it is granted for any evaluator.
                case EnOperatorLevel.None:
                    return true;
                case EnOperatorLevel.Operator:
                    return userRightsEvaluator.IsOperator;
                case EnOperatorLevel.Supervisor:
                    return userRightsEvaluator.IsSupervisor;
                case EnOperatorLevel.Engineer:
                    return userRightsEvaluator.IsEngineer;
                case EnOperatorLevel.ServiceEngineerWelrora:
                    return userRightsEvaluator.IsWELRORAUser;
                case EnOperatorLevel.DeveloperWelrora:
                    return userRightsEvaluator.IsDeveloper;
            }
            return Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture) {
            // Rights cannot be written back from the UI, so the binding source is left unchanged.
            return Binding.DoNothing;
        }
    }

    [ValueConversion(typeof(IUserRightsEvaluator), typeof(Visibility))]
    public class UserRightsToVisibilityConverter : IValueConverter {

        /// <summary>
        /// One shared bool converter instance is reused for every conversion, since it holds no
        /// state.
        /// </summary>
        static UserRightsToBoolConverter userRightsToBoolConverter = new UserRightsToBoolConverter();

        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture) {
            // True maps to Visible and false to Collapsed, so controls without the required right
            // take no layout space.
            return (bool)userRightsToBoolConverter.Convert(value, targetType, parameter, culture) ? Visibility.Visible : Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture) {
            return Binding.DoNothing;
        }
    }

}
