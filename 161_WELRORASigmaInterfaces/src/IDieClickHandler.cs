/*
 * Click handling for dies: select a die, make a reference point, get die and defect positions, and
 * move to a point. IDieClickHandler adds a defect's absolute location relative to the die origin.
 */
using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    public interface IDieClickHandler : IDieClickHandler1
    {
        Point GetAbsLocationRelativeToDieOriginOfDefect(IDefect defect);
    }

    public interface IDieClickHandler1
    {
        void SelectDie(IDie die);

        void MakeReferencePoint(int index, IDie die);
        Point GetAbsolutePositionOfDieAndMarkDieAsSelected(IDie die);
        Point GetPositionOfDefectWithinDie(IDefect defect);
        void MoveToPosition(Point position);
    }
}
