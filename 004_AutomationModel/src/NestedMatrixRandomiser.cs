using AutomationModel.Entries;
using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
	/// <summary>
	/// Running a test list and using AvailableBinning() for the available locations will only give results from 
	/// the current location of its parent (the matrix element before the use matrix instruction).
	/// To enable true randomisation when nested we need to run through all the instructions and 
	/// save the available locations of each of the ancestors (parents and their parents) then
	/// recursively calculate the valid locations.
	/// </summary>
	public class NestedMatrixRandomiser
	{
		/// <summary>
		/// Starts with one empty path, so the first expansion yields one path per location.
		/// </summary>
		List<List<MatrixLocation>> availableLocations = new List<List<MatrixLocation>>() { new List<MatrixLocation>() };
		List<MatrixElementEntry> ancestorElements;

		public NestedMatrixRandomiser(MatrixElementEntry matrixElement)
		{
			// since useMatrix elements can nest in parents, we must go up the hierarchical structure
			// until there are no more useMatrix elements in the root matrix. getting available locations
			// from a useMatrix parent will only reflect the current location in the parent, not all
			// possible locations in his parent. therefore a "random in parent" has no siblings.
			ancestorElements = matrixElement.GetAncestorElements();
			foreach (var ancestorElement in ancestorElements)
			{
				// Builds the cartesian product of each ancestor's allowed cells, so each path
				// holds one location per ancestor in root-to-leaf order.
				availableLocations = ExpandLocations(availableLocations, AvailableLocationsForMatrix(ancestorElement));
			}

			//this will remove the combination of ancestors where a sibling was already visited from the list of random combinations
			List<List<MatrixLocation>> unavailableLocations = new List<List<MatrixLocation>>();
			foreach (var path in availableLocations)
			{
				if (AlreadySelectedInSibling(ancestorElements, path))
				{
					unavailableLocations.Add(path);
				}

			}
			// Contains compares list references, and these are the same list objects as in
			// availableLocations.
			availableLocations.RemoveAll(l => unavailableLocations.Contains(l));
		}

		public void Randomise()
		{
			//initial set of all nested locations that lead from root to matrix of interest (top layer only)
			var randomLocation = GetRandomLocation();
			List<List<MatrixLocation>> allLocations = new List<List<MatrixLocation>>() { new List<MatrixLocation>() };

			for (int i = 0; i < randomLocation.Count; i++)
			{
				//lowest level in the stack for this set
				List<MatrixLocation> len = new List<MatrixLocation>();

				//if the "all index" is set
				// then store all x locations as combination with the y of the randomly selected index
				if (ancestorElements[i].Column == 0)
				{
					for (int j = 0; j < ancestorElements[i].Matrix.NrColumns; j++)
					{
						len.Add(new MatrixLocation(j, randomLocation[i].Y));
					}
				}
				//if the "all index" is set for a row (0)
				//store all y over the x of the randomly selected index
				else if (ancestorElements[i].Row == 0)
				{
					for (int j = 0; j < ancestorElements[i].Matrix.NrRows; j++)
					{
						len.Add(new MatrixLocation(randomLocation[i].X, j));
					}
				}
				//if not all index for colum or row:
				//store all x with index -2 (random not visited)
				//the x is the randomly selected random not visited index, y has no meaning (i.e. any location will do)
				else if (ancestorElements[i].Column == MatrixConstants.RandomNot)
				{
					len.Add(new MatrixLocation(MatrixConstants.RandomNot, randomLocation[i].Y));
				}
				//store all y with index -2 (random not visited)
				//the y is the randomly selected random not visited index, x has no meaning (i.e. any location will do)
				else if (ancestorElements[i].Row == MatrixConstants.RandomNot)
				{
					len.Add(new MatrixLocation(randomLocation[i].X, MatrixConstants.RandomNot));
				}
				//if not "all" and not "random not", just store the location
				else
				{
					len.Add(randomLocation[i]);
				}

				allLocations = ExpandLocations(allLocations, len);
			}
			foreach (var location in allLocations)
			{
				// The active indices are set per path only while the location is recorded, then
				// reset to 0.
				StoreLocation(location);

			}
		}

		private List<MatrixLocation> GetRandomLocation()
		{
			// Every combination has been used by a sibling or excluded.
			if (availableLocations.Count == 0)
			{
				throw new RunAutomationException("There are no more possible random locations.", AutomationApplicationErrors.NoValidMatrixRowOrColumn);
			}
			var index = Utils.Random.Next(availableLocations.Count);
			return availableLocations[index];
		}

		//store the location for the semat 2.0 matrix as a remote location (allows numbering without adjusting the matrix and not losing track
		private void StoreLocation(List<MatrixLocation> location)
		{
			for (int i = 0; i < ancestorElements.Count; i++)
			{
				//calculate the new x and y values for the master
				ancestorElements[i].Matrix.CurrentActiveColumn = location[i].X;
				ancestorElements[i].Matrix.CurrentActiveRow = location[i].Y;

				//store the new location for monitoring purposes
				if (ancestorElements[i].Locations == null)
				{
					ancestorElements[i].Locations = new List<MatrixLocation>() { location[i] };
				}
				else
				{
					if (!ancestorElements[i].Locations.Any(l => l.X == location[i].X && l.Y == location[i].Y))
					{
						ancestorElements[i].Locations.Add(location[i]);
					}
				}
			}

			for (int i = 0; i < ancestorElements.Count; i++)
			{
				//reset these locations. We will store visited locations for monitoring.
				ancestorElements[i].Matrix.CurrentActiveColumn = 0;
				ancestorElements[i].Matrix.CurrentActiveRow = 0;
			}
		}

		//expand the number of possible layers by multiplying the number of existing sets by the number of new locations
		//adding one each time (the random location for this stack) and storing that as a new set
		private List<List<MatrixLocation>> ExpandLocations(List<List<MatrixLocation>> existingLocations, List<MatrixLocation> newLocations)
		{
			List<List<MatrixLocation>> newList = new List<List<MatrixLocation>>();
			foreach (var existingLocation in existingLocations)
			{
				foreach (var location in newLocations)
				{
					List<MatrixLocation> newEntry = new List<MatrixLocation>();
					newEntry.AddRange(existingLocation);
					newEntry.Add(location);
					newList.Add(newEntry);
				}
			}
			return newList;
		}

		//get all the available locations of the matrix for a specific row and column setting
		private List<MatrixLocation> AvailableLocationsForMatrix(MatrixElementEntry matrixElement)
		{
			List<MatrixLocation> availableLocations = new List<MatrixLocation>();
			for (int x = 0; x < matrixElement.Matrix.NrColumns; x++)
			{
				for (int y = 0; y < matrixElement.Matrix.NrRows; y++)
				{
					// A Column or Row of 0 or below means any index is allowed, and a positive
					// value is 1-based, so 2 matches x == 1.
					if (matrixElement.Column <= 0 || matrixElement.Column == x + 1)
					{
						if (matrixElement.Row <= 0 || matrixElement.Row == y + 1)
						{
							availableLocations.Add(new MatrixLocation(x, y));
						}
					}
				}
			}
			return availableLocations;
		}

		//check if the hierarchical locations we want to select do not contain any locations that
		//cannot be selected because of use of "random not" on one or more of the matrices
		private bool AlreadySelectedInSibling(List<MatrixElementEntry> entries, List<MatrixLocation> matrixLocations)
		{
			//store all the locations
			for (int i = 0; i < entries.Count; i++)
			{
				// This leaves the matrices' active cells set to the tested path, and the
				// constructor relies on StoreLocation resets only later.
				entries[i].Matrix.CurrentActiveColumn = matrixLocations[i].X;
				entries[i].Matrix.CurrentActiveRow = matrixLocations[i].Y;
			}

			//get all the matrices in the same matrix as the last entry (the lowest level)
			var subElementsInParent = entries.Last().GetParent().GetSubmatrixElements().Where(e => e.Name == entries.Last().Name);

			//chek if the random is set
			if (subElementsInParent.Any(e => e.RandomInParent == false))
			{
				// Mixing is rejected because only 'Random in parent' siblings record the Locations
				// that this check reads.
				throw new RunAutomationException("A Use Matrix entry with 'Random in parent' can not have siblings that are not 'Random in parent'.", AutomationApplicationErrors.NoValidMatrixRowOrColumn);
			}

			//check if any of its siblings would have visited the locations in "Locations" where
			//the locations would be the same as the current location if the lowest level, provided
			//its parents locations are the same as ours for the tested use matrix step
			//if true, we cannot randomise to this combination of locations in its parents.
			return subElementsInParent.Any(e => e.Locations != null && e.Locations.Contains(matrixLocations.Last()));
		}
	} 
}
