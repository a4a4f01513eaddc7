/*
 * Position helpers for automation entries: one returns a new copy of a position, and the other
 * computes where a move lands, either by adding the move to the current position or by mapping an
 * offset through a measured fiducial.
 */
using AutomationModel.Entries;
using WELRORA.MoveApi;

namespace AutomationModel.Helpers;

public static class CalculateMoveHelpersForAutomationEntries
{
    public static PositionWithIsRelative ReturnSamePositionForCalculation(PositionWithIsRelative poswithisrelative)
    {
        if (poswithisrelative == null)
            return null;

        return new PositionWithIsRelative(poswithisrelative);
    }

    public static PositionWithIsRelative CalculateMovementPosition(PositionWithIsRelative curpos, PositionWithIsRelative movepos, FiducialPosition fiducialposition, Position calculatedoffset)
    {
        if (curpos == null)
            return null;
        if (movepos == null)
            return null;

        if (fiducialposition == null || !fiducialposition.FiducialOk || calculatedoffset == null)
            return PositionWithIsRelative.Add(curpos, movepos);

        // In this branch curpos and movepos only serve as null checks; the result is anchored at
        // the fiducial's start position.
        Position positionOriginal = fiducialposition.RotationCorrection.CalculateOriginalToFiducialPosition(calculatedoffset);
        return new PositionWithIsRelative(Position.Add(fiducialposition.StartPosition, positionOriginal), false);
    }
}
