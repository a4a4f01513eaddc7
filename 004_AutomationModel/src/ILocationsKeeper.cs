/*
 * Small capability interfaces for automation entries. They cover computing start and end positions
 * for an indexed entry, with an option to ignore fiducials, and converting an obsolete entry into
 * a replacement. They also cover reading and writing a position together with its relative flag,
 * selecting an active matrix cell, and preparing matrix locations.
 */
using System.Collections.Generic;
using AutomationModel.Matrices;
using WELRORA.MoveApi;

namespace AutomationModel
{
    public interface IAutomationEntryWithEndPoint
    {
        Position CalculateStartPosition(Entries.IndexedAutomationEntry indexedentry, bool ignorefiducials);
        Position CalculateEndPosition(Entries.IndexedAutomationEntry indexedentry, bool ignorefiducials);
    }

    public interface IObsoletedAutomationEntry
    {
        Entries.AutomationEntry Convert();
    }

    public interface IAutomationEntryWithPosition
    {
        /// <summary>
        /// The position and whether it is relative come back together, so callers should read both
        /// before interpreting the coordinates.
        /// </summary>
        void GetPosition(out Position position, out bool isrelative);
        void SetPosition(Position position, bool isrelative);
        void SetIsRelative(bool isrelative);
        bool CanCalculatePosition();
        bool IsContainer();
    }

    public interface IAutomationEntryWithCellSelection
    {
        void SetCurrentActiveCell(int x, int y);
    }

    public interface IShouldPrepareLocations
    {
        List<MatrixLocation> PrepareLocations(bool onlyMatrices = false);
    }
}
