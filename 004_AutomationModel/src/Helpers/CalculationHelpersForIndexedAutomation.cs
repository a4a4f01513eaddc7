/*
 * Computes and stores absolute start and end points for entries in an indexed automation tree,
 * multiplying every coordinate by 1000000. A leaf takes its points from its item's own start and
 * end or from its move position. A container takes the bounding box of its move position and its
 * children's stored points, or of its move position plus its item's maximum offset. After a
 * container is recalculated, its ancestors are recalculated up the Parent chain, so children must
 * hold current points before their container is computed. CalculateIndexedEntryContainerAfterLoad
 * orders this bottom-up for a loaded tree, and CalculateIndexedEntriesForAutomationEntry refreshes
 * only the nodes that hold one entry.
 */
using AutomationModel.Entries;
using System;
using System.Linq;
using WELRORA.MoveApi;

namespace AutomationModel.Helpers
{
   public static class CalculationHelpersForIndexedAutomation
    {
        /// <summary>
        /// Null input is ignored. The end point is cleared first, so an entry whose inputs give no
        /// end point ends up with none. The start point is only ever overwritten, so an earlier
        /// start remains when no new one is computed.
        /// </summary>
        public static void CalculateStartAndEndPositionForContainerItem(IndexedAutomationEntry indexedentry)
        {
            if (indexedentry is null) return;

            indexedentry.AbsoluteEndPoint = null;

            if(indexedentry is IndexedAutomationEntryContainer c)
            {
                Position p = CalculateMoveHelpersForIndexedItems.CalculateMove(c, false);
                if (p is not null)
                {
                    //5.10 check for offset item & add offset if any below here
                    if(c.Item is IHaveOffset ioi)
                    {
                        // Offset items span the move position p and p plus the maximum offset, and
                        // their children are ignored. For example, p (1.5, 2) and offset (-0.5, 1)
                        // give newp (1, 3), so start (1000000, 2000000) and end (1500000,
                        // 3000000).
                        Position offset = ioi.GetMaxOffset();
                        Position newp = Position.Add(p, offset);

                        double minx = p.x < newp.x ? p.x : newp.x;
                        double miny = p.y < newp.y ? p.y : newp.y;
                        double maxx = p.x > newp.x ? p.x : newp.x;
                        double maxy = p.y > newp.y ? p.y : newp.y;

                        minx *= 1000000;
                        miny *= 1000000;
                        maxx *= 1000000;
                        maxy *= 1000000;

                        c.AbsoluteStartPoint = new BaseXYVector() { x = minx, y = miny };
                        c.AbsoluteEndPoint = new BaseXYVector() { x = maxx, y = maxy };

                        // Skips merging the children's bounds but still runs the ancestor cascade
                        // at done.
                        goto done;
                    }
                }

                // Only children with a stored start point, or a stored end point, take part; both
                // kinds of point feed one shared box.
                var istartnotnull = c.ContainerItems.Where(i => i.AbsoluteStartPoint is not null);
                var iendnotnull = c.ContainerItems.Where(i => i.AbsoluteEndPoint is not null);

                // When no move position was found, all four bounds start as null and only child
                // points can fill them.
                double? minimumx = p?.x;
                double? minimumy = p?.y;
                double? maximumx = p?.x;
                double? maximumy = p?.y;

                if (minimumx != null) minimumx *= 1000000;
                if (minimumy != null) minimumy *= 1000000;
                if (maximumx != null) maximumx *= 1000000;
                if (maximumy != null) maximumy *= 1000000;

                if (istartnotnull != null && istartnotnull.Count() > 0)
                {
                    //get the smallest x & y
                    double minx = istartnotnull.Min(e => e.AbsoluteStartPoint.x);
                    double miny = istartnotnull.Min(e => e.AbsoluteStartPoint.y);
                    //get the largest x & y
                    double maxx = istartnotnull.Max(e => e.AbsoluteStartPoint.x);
                    double maxy = istartnotnull.Max(e => e.AbsoluteStartPoint.y);

                    // A lifted comparison against a null bound is false, so a child value replaces
                    // a null bound; otherwise the smaller or larger value wins.
                    minimumx = minimumx < minx ? minimumx : minx;
                    minimumy = minimumy < miny ? minimumy : miny;
                    maximumx = maximumx > maxx ? maximumx : maxx;
                    maximumy = maximumy > maxy ? maximumy : maxy;
                }

                if (iendnotnull != null && iendnotnull.Count() > 0)
                {
                    //get the smallest x & y
                    double minx = iendnotnull.Min(e => e.AbsoluteEndPoint.x);
                    double miny = iendnotnull.Min(e => e.AbsoluteEndPoint.y);
                    //get the largest x & y
                    double maxx = iendnotnull.Max(e => e.AbsoluteEndPoint.x);
                    double maxy = iendnotnull.Max(e => e.AbsoluteEndPoint.y);

                    minimumx = minimumx < minx ? minimumx : minx;
                    minimumy = minimumy < miny ? minimumy : miny;
                    maximumx = maximumx > maxx ? maximumx : maxx;
                    maximumy = maximumy > maxy ? maximumy : maxy;
                }

                // With neither a move position nor any child point, the container keeps its
                // earlier start point and, having been cleared above, gets no end point.
                if (minimumx.HasValue && minimumy.HasValue)
                {
                    c.AbsoluteStartPoint = new BaseXYVector() { x = (double)minimumx.Value, y = (double)minimumy.Value };
                }
                if (maximumx.HasValue && maximumy.HasValue)
                {
                    c.AbsoluteEndPoint = new BaseXYVector() { x = (double)maximumx.Value, y = (double)maximumy.Value };
                }
                done:
                IndexedAutomationEntryContainer parent = c.Parent;
                // Recomputing the parent, and through it every ancestor, keeps each enclosing box
                // in step with this container's new box.
                if (parent is not null)
                {
                    CascadeParentContainerUpdates(parent);
                }
            }
            else
            {
                // Leaves do not cascade, so a recalculated leaf leaves its parent's box unchanged
                // until the parent is recalculated too.
                if (indexedentry.Item is IAutomationEntryWithEndPoint ip)
                {
                    // A null start position would throw on the next line; a null end position
                    // leaves the end point cleared.
                    Position startpoint = ip.CalculateStartPosition(indexedentry, false);
                    Position endpoint = ip.CalculateEndPosition(indexedentry, false);

                    indexedentry.AbsoluteStartPoint = new BaseXYVector() { x = startpoint.x * 1000000, y = startpoint.y * 1000000 };
                    if (endpoint is not null)
                    {
                        indexedentry.AbsoluteEndPoint = new BaseXYVector() { x = endpoint.x * 1000000, y = endpoint.y * 1000000 };
                    }
                }
                else if (indexedentry.Item is IAutomationEntryWithPosition ipwp)
                {
                    // Positioned items are single points: the start is the move position, and the
                    // end is always null.
                    Position p = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, false);
                    if (p is not null)
                    {
                        indexedentry.AbsoluteStartPoint = new BaseXYVector() { x = p.x * 1000000, y = p.y * 1000000 };
                    }
                    indexedentry.AbsoluteEndPoint = null;
                }
            }
        }

        /// <summary>
        /// Walks the whole subtree depth-first. Each entry whose Item equals the given entry is
        /// recalculated along with its parent container, which cascades to all ancestors. The
        /// scanned container is that parent, so it may be recalculated once per match.
        /// </summary>
        public static void CalculateIndexedEntriesForAutomationEntry(IndexedAutomationEntryContainer indexedautomation, AutomationEntry entry)
        {
            if (indexedautomation is null || entry is null) return;

            var ic = indexedautomation.ContainerItems;
            if (ic is not null && ic.Count > 0)
            {
                var eq = ic.Where(i => i.Item.Equals(entry));
                if(eq != null && eq.Count() > 0)
                {
                    foreach(var q in eq)
                    {
                        CalculateStartAndEndPositionForContainerItem(q);
                        CalculateStartAndEndPositionForContainerItem(q.Parent);
                    }
                }

                // Recurses into every child container so that matches at any depth are found.
                var cs = ic.OfType<IndexedAutomationEntryContainer>();
                if(cs != null && cs.Count() > 0)
                {
                    foreach(var c in cs)
                    {
                        CalculateIndexedEntriesForAutomationEntry(c, entry);
                    }
                }
            }
        }

        /// <summary>
        /// A post-order walk for a loaded tree: each child container's own children are computed
        /// before that container, so its box merges current points. Each container recalculation
        /// also cascades up the Parent chain, so ancestors are recomputed several times during one
        /// load.
        /// </summary>
        public static void CalculateIndexedEntryContainerAfterLoad(IndexedAutomationEntryContainer container)
        {
            if (container is null) return;

            var ic = container.ContainerItems;
            if (ic is not null && ic.Count > 0)
            {
                foreach (var i in ic)
                {
                    if (i is IndexedAutomationEntryContainer c)
                    {
                        CalculateIndexedEntryContainerAfterLoad(c);
                        CalculateStartAndEndPositionForContainerItem(c);
                    }
                    else
                    {
                        CalculateStartAndEndPositionForContainerItem(i);
                    }
                }

                // Only a root IndexedAutomation recalculates itself here; nested containers are
                // handled by their parent's loop.
                if (container is IndexedAutomation ia)
                {
                    CalculateStartAndEndPositionForContainerItem(ia);
                }
            }
        }

        /// <summary>
        /// Recalculates the container and then each ancestor in turn. The recalculation call
        /// already cascades to the parent, so higher ancestors are recomputed more than once.
        /// </summary>
        private static void CascadeParentContainerUpdates(IndexedAutomationEntryContainer container)
        {
            if (container is not null)
            {
                CalculateStartAndEndPositionForContainerItem(container);

                IndexedAutomationEntryContainer parent = container.Parent;
                if (parent is not null)
                {
                    CascadeParentContainerUpdates(parent);
                }
            }
        }
    }
}
