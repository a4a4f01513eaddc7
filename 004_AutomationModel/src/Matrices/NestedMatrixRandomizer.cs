/*
 * Picks random positions for a matrix element nested inside a chain of ancestor matrices. The
 * constructor builds every combination of one location per ancestor level. It then drops
 * combinations whose innermost location a same-named sibling already holds. Randomize draws one
 * combination, widens levels that stand for a whole row or column into all their cells, and
 * records each resulting path on the ancestors' Locations lists. Combination lists are always
 * indexed in the same order as ancestorElements.
 */
using AutomationModel.Entries;
using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.UtilsManaged;

namespace AutomationModel.Matrices
{
    public class NestedMatrixRandomizer
    {
        private readonly List<MatrixElementEntry> ancestorElements;
        /// <summary>
        /// Starts as one empty combination, so the first ExpandLocations call yields one
        /// single-location list per cell of the outermost ancestor.
        /// </summary>
        private readonly List<List<MatrixLocation>> availableLocations = new List<List<MatrixLocation>> { new List<MatrixLocation>() };

        public NestedMatrixRandomizer(MatrixElementEntry matrixElement)
        {
            ancestorElements = matrixElement.GetAncestorElements();
            foreach (var entry in ancestorElements)
            {
                availableLocations = ExpandLocations(availableLocations, AvailableLocationsForMatrix(entry));
            }

            var badRandomElementsForSibling = new List<List<MatrixLocation>>();
            foreach (var list in availableLocations)
            {
                if (AlreadySelectedInSibling(ancestorElements, list))
                {
                    badRandomElementsForSibling.Add(list);
                }
            }
            // RemoveAll matches by list reference, which works because the rejected lists are the
            // same instances taken from availableLocations.
            availableLocations.RemoveAll(badRandomElementsForSibling.Contains);
        }

        public void Randomize()
        {
            var location = GetRandomLocation();
            List<List<MatrixLocation>> locations = new List<List<MatrixLocation>> { new List<MatrixLocation>() };

            for (int i = 0; i < location.Count; i++)
            {
                List<MatrixLocation> matrixLocations = new List<MatrixLocation>();

                // A Column of 0 widens the chosen row to every column of that level's matrix; e.g.
                // chosen (1,2) in a 3-column matrix gives (0,2), (1,2) and (2,2). Column is tested
                // before Row, so when both are 0 the chosen row is kept across all columns.
                if (ancestorElements[i].Column == 0)
                {
                    for (int j = 0; j < ancestorElements[i].Matrix.NrColumns; j++)
                    {
                        matrixLocations.Add(new MatrixLocation(j, location[i].Y));
                    }
                }
                else if (ancestorElements[i].Row == 0)
                {
                    for (int j = 0; j < ancestorElements[i].Matrix.NrRows; j++)
                    {
                        matrixLocations.Add(new MatrixLocation(location[i].X, j));
                    }
                }
                else if (ancestorElements[i].Column == -2)
                {
                    // A Column of -2 keeps the chosen row but stores -2 as X instead of a real
                    // column; a Row of -2 does the same for Y.
                    matrixLocations.Add(new MatrixLocation(-2, location[i].Y));
                }
                else if (ancestorElements[i].Row == -2)
                {
                    matrixLocations.Add(new MatrixLocation(location[i].X, -2));
                }
                else
                {
                    matrixLocations.Add(location[i]);
                }

                locations = ExpandLocations(locations, matrixLocations);
            }

            foreach (var loc in locations)
            {
                StoreLocation(loc);
            }
        }

        private List<MatrixLocation> GetRandomLocation()
        {
            if (availableLocations.Count == 0)
            {
                throw new RunAutomationException("There are no more possible random locations.", AutomationApplicationErrors.NoValidMatrixRowOrColumn);
            }
            // The drawn combination stays in availableLocations, so later calls on the same
            // instance can draw it again.
            int RandomNumber = Utils.Random.Next(availableLocations.Count);
            return availableLocations[RandomNumber];
        }

        private void StoreLocation(List<MatrixLocation> location)
        {
            // Each ancestor's matrix is positioned at its part of the path before its Locations
            // list is updated, and duplicates are detected by X and Y. Afterwards all active rows
            // and columns go back to 0.
            for (int i = 0; i < ancestorElements.Count; i++)
            {
                ancestorElements[i].Matrix.CurrentActiveColumn = location[i].X;
                ancestorElements[i].Matrix.CurrentActiveRow = location[i].Y;

                if (ancestorElements[i].Locations == null)
                {
                    ancestorElements[i].Locations = new List<MatrixLocation> { location[i] };
                }
                else if (!ancestorElements[i].Locations.Any(l => l.X == location[i].X && l.Y == location[i].Y))
                {
                    ancestorElements[i].Locations.Add(location[i]);
                }
            }
            for (int i = 0; i < ancestorElements.Count; i++)
            {
                ancestorElements[i].Matrix.CurrentActiveColumn = 0;
                ancestorElements[i].Matrix.CurrentActiveRow = 0;
            }
        }

        private List<List<MatrixLocation>> ExpandLocations(List<List<MatrixLocation>> existingLocations, List<MatrixLocation> newLocations)
        {
            // Cartesian product: [[a]] with [b, c] gives [[a, b], [a, c]], each as a fresh list.
            // If either input is empty, the result is empty.
            var expandedLocations = new List<List<MatrixLocation>>();
            foreach (var existingLocation in existingLocations)
            {
                foreach (var newLocation in newLocations)
                {
                    var joinedLocations = new List<MatrixLocation>();
                    joinedLocations.AddRange(existingLocation);
                    joinedLocations.Add(newLocation);
                    expandedLocations.Add(joinedLocations);
                }
            }
            return expandedLocations;
        }

        private List<MatrixLocation> AvailableLocationsForMatrix(MatrixElementEntry matrixElement)
        {
            var locations = new List<MatrixLocation>();
            for (int i = 0; i < matrixElement.Matrix.NrColumns; i++)
            {
                for (int j = 0; j < matrixElement.Matrix.NrRows; j++)
                {
                    // Column and Row are 1-based filters compared against i + 1 and j + 1, and 0
                    // or below lets every column or row through. E.g. Column 2 in a 3x2 matrix
                    // yields (1,0) and (1,1).
                    if (matrixElement.Column <= 0 || matrixElement.Column == i + 1)
                    {
                        if (matrixElement.Row <= 0 || matrixElement.Row == j + 1)
                        {
                            locations.Add(new MatrixLocation(i, j));
                        }
                    }
                }
            }
            return locations;
        }

        private bool AlreadySelectedInSibling(List<MatrixElementEntry> entries, List<MatrixLocation> matrixLocations)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                // Positions every ancestor matrix at the candidate combination before the sibling
                // lookup runs.
                entries[i].Matrix.CurrentActiveColumn = matrixLocations[i].X;
                entries[i].Matrix.CurrentActiveRow = matrixLocations[i].Y;
            }

            var siblings = entries.Last().GetParent().GetSubmatrixElements().Where(e => e.Name == entries.Last().Name);
            // Throws when any element that shares the last entry's name among its parent's
            // submatrix elements is not random in parent.
            if (siblings.Any(e => !e.RandomInParent))
            {
                throw new RunAutomationException("A Use Matrix entry with 'Random in parent' can not have siblings that are not 'Random in parent'.", AutomationApplicationErrors.NoValidMatrixRowOrColumn);
            }
            // The candidate is rejected only if a sibling's Locations contains its innermost
            // location; outer levels are not compared.
            return siblings.Any(e => e.Locations != null && e.Locations.Contains(matrixLocations.Last()));
        }
    }
}
