using System.Globalization;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A logged-in user: name, display cultures, operator level, joystick rights and the rights
    /// that follow from the level.
    /// </summary>
    public interface IUser
    {
        string Name { get; }
        OperatorJoystickSpeedLevel JoystickSpeedLevel { get; }
        CultureInfo Culture { get; }
        CultureInfo UICulture { get; }
        EnOperatorLevel OperatorLevel { get; }
        bool IsDeveloper { get; }
        bool IsWELRORAUser { get; }
        bool IsEngineer { get; }
        bool IsSupervisor { get; }
        bool IsOperator { get; }
    }
}
