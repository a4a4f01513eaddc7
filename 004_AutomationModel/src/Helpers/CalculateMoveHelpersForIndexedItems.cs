/*
 * Works out an entry's position in an indexed automation tree by walking backwards from it through
 * earlier items and into containers. A running PositionWithIsRelative is fed through each entry's
 * own CalculatePosition until the result is no longer relative. CalculateMove starts the walk,
 * CalculatePositionFromIndexedAutomation covers the top level,
 * CalculatePositionFromIndexedContainer descends one level per call, and
 * CalculatePositionFromIndexedItem applies one entry, optionally corrected by one or two
 * fiducials. That correction calls CalculateMove with fiducials ignored, which ends the recursion.
 * RefreshPosition maps the other way, from a current position to an offset.
 */
using AutomationModel.Entries;
using AutomationModel.ViewModels;
using System.Windows;
using WELRORA.MoveApi;

namespace AutomationModel.Helpers;

public static class CalculateMoveHelpersForIndexedItems
{
    #region CalculateMove
    /// <summary>
    /// Starts from an empty PositionWithIsRelative and returns only its Position. It yields null
    /// when the entry is null, when the entry has no indexed automation parent, or when the walk
    /// returns null.
    /// </summary>
    public static Position CalculateMove(IndexedAutomationEntry indexedentry, bool ignorefiducials = false)
    {
        if (indexedentry != null)
        {
            var indexedautomation = IndexedAutomationHelpers.GetIndexedAutomationParent(indexedentry);
            if (indexedautomation != null)
            {
                var result = CalculatePositionFromIndexedAutomation(indexedentry, indexedautomation, new PositionWithIsRelative(), ignorefiducials);
                return result?.Position;
            }
        }
        return null;
    }
    #endregion

    #region RefreshPosition
    /// <summary>
    /// Returns curpos minus the entry's position computed without fiducials. When the nearest
    /// fiducial entry is a SetFiducialEntry with a valid measurement, curpos is first taken back
    /// into unmeasured coordinates: its offset from the measured fiducial start is rotated back and
    /// added to the fiducial entry's own unmeasured position.
    /// </summary>
    public static Position RefreshPosition(IndexedAutomationEntry indexedentry, Position curpos)
    {
        Position movepos = CalculateMove(indexedentry, true);
        var fiducial = FindFiducialHelpers.FindIndexedEntryWithFiducialFromIndexedEntry(indexedentry, false);
        if (fiducial != null)
        {
            if (fiducial.Item is SetFiducialEntry setfiducial)
            {
                Position movepos1 = CalculateMove(fiducial, true);
                var newfiducial = setfiducial.GetFiducialPosition(setfiducial.Name);
                if (newfiducial is { FiducialOk: true })
                {
                    Position movefromhere = Position.Subtract(curpos, newfiducial.StartPosition);
                    movefromhere = newfiducial.RotationCorrection.CalculateFiducialToOriginalPosition(movefromhere);
                    return Position.Subtract(Position.Add(movepos1, movefromhere), movepos);
                }

                // The fiducial has no valid measurement, so a Yes/No warning is shown with No as
                // the default. No returns null, and Yes falls through to the uncorrected
                // subtraction below.
                MessageBoxResult msgBoxResult = WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(AutomationModel.ViewModels.GenericRunSettings.ParentWindow, Resources.FiducialNotExecutedWarning, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No, false);
                if (msgBoxResult == MessageBoxResult.No)
                    return null;
            }
        }
        return Position.Subtract(curpos, movepos);
    }
    #endregion

    #region Functions
    /// <summary>
    /// Applies one entry to the running position. It returns null only for a null input, and an
    /// entry without an Item passes a copy through unchanged. With fiducials enabled it runs two
    /// fiducial lookups, one with false (fiducial 1) and one with true (fiducial 2). When the
    /// lookups find different entries, both fiducials are combined; otherwise the single one found
    /// is used. Any case without a valid measurement falls back to an uncorrected
    /// CalculatePosition.
    /// </summary>
    private static PositionWithIsRelative CalculatePositionFromIndexedItem(IndexedAutomationEntry indexedentry, PositionWithIsRelative poswithisrelative, bool ignorefiducials)
    {
        if (poswithisrelative != null)
        {
            var automationentry = indexedentry.Item;
            if (automationentry != null)
            {
                if (!ignorefiducials)
                {
                    var fiducial = FindFiducialHelpers.FindIndexedEntryWithFiducialFromIndexedEntry(indexedentry, false);
                    var setfiducial = FindFiducialHelpers.FindIndexedEntryWithFiducialFromIndexedEntry(indexedentry, true);
                    if (setfiducial != null && fiducial != setfiducial)
                    {
                        if (fiducial.Item is SetFiducialEntry setfiducial1)
                        {
                            if (setfiducial.Item is SetFiducialEntry setfiducial2)
                            {
                                // These calls pass ignorefiducials true, so the nested walks never
                                // re-enter this fiducial branch.
                                Position movepos2 = CalculateMove(setfiducial, true);
                                Position movepos1 = CalculateMove(fiducial, true);
                                Position movepos = CalculateMove(indexedentry, true);
                                var fiducialnew2 = setfiducial.Parent.Item.GetFiducialPosition(setfiducial2.Name);
                                var fiducialnew1 = fiducial.Parent.Item.GetFiducialPosition(setfiducial1.Name);
                                if (fiducialnew2 is { FiducialOk: true })
                                {
                                    // positionOriginal2 is where fiducial 2's rotation correction
                                    // places fiducial 1's unmeasured offset from fiducial 2.
                                    // measuredposition1 is fiducial 1's actual offset from
                                    // fiducial 2's start, using fiducial 1's unmeasured position
                                    // when it has no valid measurement.
                                    var measuredposition2 = Position.Subtract(movepos1, movepos2);
                                    Position positionOriginal2 = fiducialnew2.RotationCorrection.CalculateOriginalToFiducialPosition(measuredposition2);

                                    var measuredposition1 = Position.Subtract(fiducialnew1 is { FiducialOk: true } ? fiducialnew1.StartPosition : movepos1, fiducialnew2.StartPosition);
                                    var result = automationentry.CalculatePosition(poswithisrelative, fiducialnew2, Position.Subtract(movepos, movepos2));
                                    // The entry is corrected through fiducial 2 and then shifted
                                    // by the gap between where fiducial 1 was found and where
                                    // fiducial 2 predicts it.
                                    result.Position = Position.Add(result.Position, Position.Subtract(measuredposition1, positionOriginal2));

                                    return result;
                                }

                                // Fiducial 2 has no valid measurement, so fiducial 1 alone
                                // corrects the entry, with the offset taken from fiducial 1's
                                // unmeasured position.
                                if (fiducialnew1 is { FiducialOk: true })
                                    return automationentry.CalculatePosition(poswithisrelative, fiducialnew1, Position.Subtract(movepos, movepos1));
                            }
                        }
                    }
                    else if (fiducial != null)
                    {
                        if (fiducial.Item is SetFiducialEntry setfiducialentry)
                        {
                            Position movepos1 = CalculateMove(fiducial, true);
                            Position movepos = CalculateMove(indexedentry, true);
                            var fiducialnew = fiducial.Parent.Item.GetFiducialPosition(setfiducialentry.Name);
                            if (fiducialnew is { FiducialOk: true })
                                return automationentry.CalculatePosition(poswithisrelative, fiducialnew, Position.Subtract(movepos, movepos1));
                        }
                    }
                }

                // Reached whenever no fiducial applies or none has a valid measurement.
                return automationentry.CalculatePosition(poswithisrelative, null, null);
            }

            var sameposition = new PositionWithIsRelative(poswithisrelative);
            return sameposition;
        }
        return null;
    }
    /// <summary>
    /// Top-level walk: starting at the entry's level-0 index, it steps backwards through the
    /// automation's items and stops once the result is no longer relative. An empty item list, or
    /// an index at or beyond the item count, returns an unchanged copy of the input.
    /// </summary>
    private static PositionWithIsRelative CalculatePositionFromIndexedAutomation(IndexedAutomationEntry indexedentry, IndexedAutomation indexedautomation, PositionWithIsRelative poswithisrelative, bool ignorefiducials)
    {
        int level = 0;
        if (indexedentry != null && indexedautomation != null && poswithisrelative != null)
        {
            var result = new PositionWithIsRelative(poswithisrelative);
            var containeritems = indexedautomation.ContainerItems;
            if (containeritems is { Count: > 0 })
            {
                int currentindex = IndexedAutomationHelpers.GetCurrentIndexForLevel(indexedentry.GetIndex(), level);
                if (currentindex < containeritems.Count)
                {
                    for (int i = currentindex; i >= 0; i--)
                    {
                        var item = containeritems[i];
                        if (item != null)
                        {
                            if (item is IndexedAutomationEntryContainer container)
                            {
                                result = CalculatePositionFromIndexedItem(item, result, ignorefiducials);
                                // The container entry itself gave an absolute position and is the
                                // target, so its contents are not visited.
                                if (result.IsChanged && !result.IsRelative && indexedentry.Index == item.Index)
                                    break;

                                // The container on the target's own path receives the target, so
                                // the descent follows the target's index. Earlier containers pass
                                // themselves, and with uselastifnotfound their last item is taken.
                                // A result that is still relative keeps the walk going backwards.
                                result = CalculatePositionFromIndexedContainer(i == currentindex ? indexedentry : item, container, result, level + 1, ignorefiducials, true);
                                if (result.IsRelative)
                                    continue;

                                break;
                            }

                            result = CalculatePositionFromIndexedItem(item, result, ignorefiducials);
                            if (!result.IsRelative)
                                break;
                        }
                    }
                }
            }
            return result;
        }
        return null;
    }
    /// <summary>
    /// Descends one level by picking the item at the entry's index for this level and applying it.
    /// For a subcontainer, the subcontainer entry is applied first. If that leaves the result
    /// unchanged, earlier non-container siblings are applied backwards, and the walk then recurses
    /// one level deeper without the last-item fallback.
    /// </summary>
    private static PositionWithIsRelative CalculatePositionFromIndexedContainer(IndexedAutomationEntry indexedentry, IndexedAutomationEntryContainer indexedcontainer, PositionWithIsRelative poswithisrelative, int level, bool ignorefiducials, bool uselastifnotfound)
    {
        if (indexedentry != null && indexedcontainer != null && poswithisrelative != null)
        {
            var result = new PositionWithIsRelative(poswithisrelative);
            var containeritems = indexedcontainer.ContainerItems;
            if (containeritems is { Count: > 0 })
            {
                int currentindex = IndexedAutomationHelpers.GetCurrentIndexForLevel(indexedentry.GetIndex(), level);
                // int.MaxValue from GetCurrentIndexForLevel is read as no index at this level, and
                // only then does the fallback pick the last item.
                if (uselastifnotfound && currentindex == int.MaxValue)
                    currentindex = containeritems.Count - 1;

                if (currentindex < containeritems.Count)
                {
                    var item = containeritems[currentindex];
                    if (item != null)
                    {
                        if (item is IndexedAutomationEntryContainer subcontainer)
                        {
                            result = CalculatePositionFromIndexedItem(item, result, ignorefiducials);
                            if (!result.IsChanged)
                                if (currentindex >= 1)
                                {
                                    for (int i = currentindex - 1; i >= 0; i--)
                                    {
                                        var previousItem = containeritems[i];
                                        if (previousItem != null && previousItem is not IndexedAutomationEntryContainer)
                                        {
                                            result = CalculatePositionFromIndexedItem(previousItem, result, ignorefiducials);
                                            if (result.IsChanged)
                                            {
                                                // The backwards scan stops at the first sibling that
                                                // changed the result and whose entry reports
                                                // CanCalculatePosition. Other siblings are applied
                                                // and the scan goes on.
                                                if (previousItem.Item is IAutomationEntryWithPosition previousEntry)
                                                    if (previousEntry.CanCalculatePosition())
                                                        break;
                                            }
                                        }
                                    }
                                }
                            result = CalculatePositionFromIndexedContainer(indexedentry, subcontainer, result, level + 1, ignorefiducials, false);
                        }
                        else
                            result = CalculatePositionFromIndexedItem(item, result, ignorefiducials);
                    }
                }
            }
            return result;
        }
        return null;
    }
    #endregion
}
