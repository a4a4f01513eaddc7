using System;
using System.Linq;

using System.Xml.Serialization;
using System.Windows;
using System.Collections.Generic;

using WELRORA.UtilsManaged;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using AutomationModel;
using AutomationModel.Services;


namespace AutomationModel
{
	public class IndexedAutomation : IndexedAutomationEntryContainer
	{
		private int _currentProgressIndex;
		public int CurrentProgressIndex { 
			get { return _currentProgressIndex; }
			set { if (_currentProgressIndex != value) { _currentProgressIndex = value; OnPropertyChanged("CurrentProgressIndex"); } }
		}

		private int _maxProgressIndex;
		public int MaxProgressIndex
		{
			get { return _maxProgressIndex; }
			set { if (_maxProgressIndex != value) { _maxProgressIndex = value; OnPropertyChanged("MaxProgressIndex"); } }
		}

		#region Contructor

		public IndexedAutomation(Automation automation) : base(0, 0, automation)
		{
		}
		#endregion

		#region ExecuteContainer overrides

		/// <summary>
		/// Executes all combined image processing entries.  Combined image processing entries are image processing entries with the "CombinedProcessing" property set to "true".
		/// </summary>
		/// <param name="safeZheight">When true, the zheight will be checked thus preventing a possible tool-collision.</param>
		/// <param name="onlyMatrices">If true only fiducials that are part of a matrix are executed</param>
		/// <param name="includeSubContainers">When true all automation entries (also in subcontainers) of the parent (this) automation container will be executed.  When false only the first level of automation entries will be executed.</param>
		/// <param name="includetestimageprocessing">When true all test image processing entries are executed</param>
		public override void ExecuteImageProcessing(bool safeZheight, bool onlyMatrices, bool includeSubContainers, bool includetestimageprocessing = true)
		{
			// This cast assumes Item is an AutomationEntryContainer; any other type gives a null
			// reference here.
			RunSettings runSettings = (Item as AutomationEntryContainer).GetActiveRunSettings();
			// Old fiducial and image windows are cleared before processing so results from a
			// previous run are not shown.
			runSettings.CleanupFiducialMonitorWindow();
			runSettings.CleanupImageProcessWindow();

			base.ExecuteImageProcessing(safeZheight, onlyMatrices, includeSubContainers, includetestimageprocessing);
		}

		/// <summary>
		/// Executes the entries in the indexed Automation.
		/// </summary>
		/// <exception cref="RunAutomationException">Exception that catches errors that occur during executiong.</exception>
		public override void Execute(bool safeZHeight = false)
		{
			// Resets the static progress counter, even when the method returns early because Item
			// is not an Automation.
			StartExecute();

			string message = null;
			Automation automation = Item as Automation;

			if (automation == null)
			{
				return;
			}

			RunSettings runSettings = automation.ActiveRunSettings;

			ITester tester = automation.GetTester();

			// backup the original edit mode. Set it to unlimited so it will always work, also in small stage mode
			JoystickEditMode origEditMode = runSettings.EditMode;
			// The joystick edit mode is set to Unlimited so moves work in every stage mode; the
			// finally block restores the old mode.
			runSettings.EditMode = JoystickEditMode.Unlimited;

			try
			{
				// Checking first means a badly built automation is refused before anything moves.
				CheckAutomation();

				CurrentProgressIndex = 0;

                // Combined processing for matrix fiducials runs before the entries, with safe
                // z-height on and test image processing off.
                ExecuteImageProcessing(true, true, true, false);

				// The total comes from the automation itself; each EntryExecuted event then adds
				// one to CurrentProgressIndex.
				MaxProgressIndex = automation.CountEntries();
				// Update Progress indication.
				automation.EntryExecuted += Automation_EntryExecuted;

				// Execute indexed automation entries.
				base.Execute(safeZHeight);

				if (automation != null)
				{
					// Only a run that finishes without error is saved. After a
					// RunAutomationException the run number is corrected instead.
					automation.SaveAutomation();
				}
			}
			catch (RunAutomationException runEx)
			{
				// Only RunAutomationException is handled here; any other exception still passes
				// through the finally block and goes to the caller.
				Utils.HandleException(runEx);
				message = runEx.Message;
				automation.CorrectRunNumber(); // so called run-abort, increasing of run-number is prevented (e.g. 9346_0 -> 9346_0)
				automation.SetLogAutomationMessage(runEx.Message);
				runSettings.CleanupFiducialMonitorWindow();
				runSettings.CleanupImageProcessWindow();
			}
			finally
			{
				// The handler is always removed, so a later run does not count each entry twice.
				automation.EntryExecuted -= Automation_EntryExecuted;

				// restore edit mode that maybe was changed
				runSettings.EditMode = origEditMode;

				ResetMatrixLocations();

				TesterServices.UnSpread(tester, runSettings);

				if (message != null)
				{
					// The message box runs through WpfControlExtensions.Invoke, which keeps it on
					// the UI thread when the run is on a worker thread.
					WpfControlExtensions.Invoke(() =>
					{
						WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(
							message,
							"Automation error",
							MessageBoxButton.OK
							);

					});
				}
			}
		}

		void Automation_EntryExecuted(object sender, EventArgs e)
		{
			CurrentProgressIndex++;
		}
		#endregion

		#region Methodes

		/// <summary>
		/// Check which entries are used and prompt if required entries are missing.
		/// </summary>
		public void CheckAutomation()
		{
			bool bContainCombinedIP;
			bool bContainSubContainersWithIP;
			bool bContainTestImageProcessingIP;
			CheckContainer(false, false, false, out bContainCombinedIP, out bContainSubContainersWithIP, out bContainTestImageProcessingIP);

			// Only the test-image-processing flag stops the run; the other two flags from
			// CheckContainer are not checked.
			if (bContainTestImageProcessingIP)
			{
				// Throw exception and execution will be stopted.
				throw new RunAutomationException("This automation uses 'Test Image Processing' or one or more 'Set Fiducial' entries have the 'Combined' option set. Make sure to add the 'Execute combined' entry to the start of the automation!", AutomationApplicationErrors.CheckAutomationError);
			}
		}
		#endregion

		#region MatrixEntries

		public void GetAllMatrixEntries()
		{
			Automation automation = Item as Automation;
		}
		#endregion

		#region Progressreporting

		/// <summary>
		/// This counter is static, so it is shared by all instances and is reset by StartExecute.
		/// </summary>
		private static int _progressIndex;

		public static void StartExecute()
		{
			WELRORA.UtilsManaged.Utils.ClearReportProgress();
			_progressIndex = 0;
		}
		public static int GetProgressIndex()
		{
			return _progressIndex;
		}
		public static void IncrementProgressIndex()
		{
			_progressIndex++;
		}
		#endregion

		#region index helpers
		/// <summary>
		/// An index is a path: one child position per nesting level. Only the last level goes up by
		/// one; when no entry is found, the input index is returned unchanged.
		/// </summary>
		public static List<int> NextIndex(IndexedAutomationEntryContainer indexcontainer, List<int> index)
		{
			if (index == null || indexcontainer == null)
				return null;

			List<int> nextindex = new List<int>(index);
			// An empty index list throws here, because Count - 1 is -1.
			int i = nextindex[nextindex.Count - 1];
			nextindex[nextindex.Count - 1] = i + 1;
			IndexedAutomationEntry nextitem = FromIndexToIndexedEntryItem(indexcontainer, nextindex);
			if (nextitem != null && !ReferenceEquals(nextitem, FromIndexToIndexedEntryItem(indexcontainer, index)))
				return nextindex;
			else
				return index;
		}

		public static List<int> PreviousIndex(IndexedAutomationEntryContainer indexcontainer, List<int> index)
		{
			if (index == null || indexcontainer == null)
				return null;

			List<int> previousindex = new List<int>(index);
			int i = previousindex[previousindex.Count - 1];
			if (i > 0)
			{
				previousindex[previousindex.Count - 1] = i - 1;
			}
			else
			{
				// From the first child, stepping back goes to the parent container. Example: [2,0]
				// becomes [2].
				previousindex.RemoveAt(previousindex.Count - 1);
			}

			var item = FromIndexToIndexedEntryItem(indexcontainer, previousindex);

			if (item != null)
			{
				// Stepping back onto a non-empty previous sibling container enters its last child.
				// Example: [3] becomes [2,k-1] when item 2 has k children.
				if (i > 0 && item as IndexedAutomationEntryContainer != null && (item as IndexedAutomationEntryContainer).ContainerItems.Count > 0)
					previousindex.Add((item as IndexedAutomationEntryContainer).ContainerItems.Count - 1);
				return previousindex;
			}
			else
				return index;
		}

		private static AutomationEntryContainer FromIndexToIndexedEntryParent(IndexedAutomationEntryContainer indexcontainer, List<int> index)
		{
			IndexedAutomationEntry item = FromIndexToIndexedEntryItem(indexcontainer, index);
			if (item != null && item.Item != null)
				return item.Item.GetParent();
			else
				return null;
		}

		public static IndexedAutomationEntry FromIndexToIndexedEntryItem(IndexedAutomationEntryContainer indexcontainer, List<int> index)
		{
			IndexedAutomationEntry item = null;
			IndexedAutomationEntryContainer container = indexcontainer;
			if (container != null)
			{
				// The loop walks containers for every level except the last; the last level picks
				// the entry.
				for (int i = index.Count - 1, j = 0; j <= i; j++)
				{
					int n = index[j];
					if (j < i)
					{
						container = container.ContainerItems[n] as IndexedAutomationEntryContainer;
						if (container == null)
							break;
					}
					else
					{
						// An index past the end falls back to the last item; an empty container
						// gives null.
						if (n < container.ContainerItems.Count)
							item = container.ContainerItems[n];
						else
							item = container.ContainerItems.LastOrDefault();
					}
				}
			}
			return item;
		}

		public static void DeleteItemFromIndex(IndexedAutomationEntryContainer indexcontainer, List<int> index)
		{
			AutomationEntryContainer parentcontainer = FromIndexToIndexedEntryParent(indexcontainer, index);

			if (parentcontainer != null)
			{
				int i = index[index.Count - 1];
				parentcontainer.RemoveAutomationEntry(i);
			}
		}

		/// <summary>
		/// Returns null for an index with one level or none, because top-level items have no parent
		/// index.
		/// </summary>
		private static List<int> GetParentIndex(IndexedAutomationEntryContainer indexcontainer, List<int> index)
		{
			int i = index.Count - 1;
			if (i > 0)
			{
				List<int> preindex = new List<int>(index);
				preindex.RemoveAt(i);
				return preindex;
			}
			return null;
		}
		#endregion
	}
}
