/*
 * Lets a user choose which measurement curves to plot and then shows them. GetGraphCheckBoxes
 * builds check boxes that carry enum flags in their Tag. GetWhatToShowFromListOfCheckBoxes ORs the
 * checked tags into a mask and saves it to user settings, which seed the next panel.
 * ShowGraphFromInMemorySamples asks the imported IMeasurementResultsAgainstTime for one element
 * per set flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;

namespace WELRORA.ForceGraphDataVisualizer
{
	/// <summary>
	/// Members are bit values, so several graphs combine into one mask; that int is what settings
	/// and check box tags hold.
	/// </summary>
	[Flags]
	public enum GraphsToShowAgainstTime
	{
		xPos = 0x1,
		yPos = 0x2,
		zPos = 0x4,
		Force = 0x8,
		ForceWithoutCorrelationFactor = 0x10,
		RawForceCounts = 0x20,
		dFdt = 0x40,
		xPosCount = 0x100,
		xPosSin = 0x200,
		xPosCos = 0x400,
		yPosCount = 0x1000,
		yPosSin = 0x2000,
		yPosCos = 0x4000,
		zPosCount = 0x10000,
		zPosSin = 0x20000,
		zPosCos = 0x408000
	}

	public class HelperClassShowSelectionOfMeasurementDataGraphically
	{
		/// <summary>
		/// Stays null when no export is found or composition fails, and then no graphs are added.
		/// </summary>
		[Import(AllowDefault = true)]
		private IMeasurementResultsAgainstTime measurementResultsAgainstTime;

		public HelperClassShowSelectionOfMeasurementDataGraphically(CompositionContainer compositionContainer)
		{
			// Without a caller's container, parts come from WELRORA.*.dll files under a folder
			// relative to the working directory; if the folder is missing, the catalog stays
			// empty.
			if (compositionContainer == null)
			{
				List<string> imageLoadPath = new List<string>
				{
					".\\Components\\AllViewGraphsImplementations"
				};
				AggregateCatalog aggregateCatalog = new AggregateCatalog();
				foreach (string item in imageLoadPath)
				{
					if (Directory.Exists(item))
					{
						aggregateCatalog.Catalogs.Add(new DirectoryCatalog(item, "WELRORA.*.dll"));
					}
				}
				compositionContainer = new CompositionContainer(aggregateCatalog);
				compositionContainer.ComposeExportedValue(compositionContainer);
			}
			try
			{
				compositionContainer.SatisfyImportsOnce(this);
			}
			catch (CompositionException ex)
			{
				// The error is reported but not rethrown, so construction still completes.
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// Tags must hold the ints set by GetGraphCheckBoxes, and non-checkbox children are
		/// skipped. For example, ticking xPos (1) and Force (8) gives 9, which is saved for the
		/// next panel.
		/// </summary>
		public static GraphsToShowAgainstTime GetWhatToShowFromListOfCheckBoxes(UIElementCollection uiElementCollection)
		{
			GraphsToShowAgainstTime graphsToShowAgainstTime = (GraphsToShowAgainstTime)0;
			foreach (object item in uiElementCollection)
			{
				CheckBox checkBox = item as CheckBox;
				if (checkBox != null && checkBox.IsChecked.GetValueOrDefault())
				{
					graphsToShowAgainstTime = (GraphsToShowAgainstTime)((int)graphsToShowAgainstTime | (int)checkBox.Tag);
				}
			}
			Properties.Settings.Default.GraphsToShow = (int)graphsToShowAgainstTime;
			Properties.Settings.Default.Save();
			return graphsToShowAgainstTime;
		}

		public static UIElement GetGraphCheckBoxes(bool offerToShowDetailedPositionInfo)
		{
			// A stored 0 (the default, or nothing ticked last time) falls back to the z position
			// graphs.
			GraphsToShowAgainstTime graphsToShowAgainstTime = (Properties.Settings.Default.GraphsToShow == 0) ? (GraphsToShowAgainstTime.zPos | GraphsToShowAgainstTime.zPosCount | GraphsToShowAgainstTime.zPosSin | GraphsToShowAgainstTime.zPosCos) : ((GraphsToShowAgainstTime)Properties.Settings.Default.GraphsToShow);
			WrapPanel wrapPanel = new WrapPanel();
			FieldInfo[] fields = typeof(GraphsToShowAgainstTime).GetFields();
			foreach (FieldInfo fieldInfo in fields)
			{
				// Reflection also returns the enum's backing field, value__, which is not a flag.
				if (!(fieldInfo.Name == "value__"))
				{
					int graphFlag = EnumUtils.ToIntegral<int>(fieldInfo.GetValue(null));
					// This breaks the loop rather than skipping the field, so with detail off,
					// every field from the first value above RawForceCounts (0x20) onward is
					// omitted.
					if (!offerToShowDetailedPositionInfo && graphFlag > (int)GraphsToShowAgainstTime.RawForceCounts)
					{
						break;
					}
					CheckBox child = new CheckBox
					{
						Content = fieldInfo.Name,
						Tag = graphFlag,
						Margin = new Thickness(3.0),
						IsChecked = (((int)graphsToShowAgainstTime & graphFlag) != 0)
					};
					wrapPanel.Children.Add(child);
				}
			}
			return wrapPanel;
		}

		public void ShowGraphFromInMemorySamples(Window parent, GraphsToShowAgainstTime graphsToShow, string fileName, IList<ForceGraphData> measurementSamples)
		{
			StackPanel stackPanel = new StackPanel();
			FieldInfo[] fields = typeof(GraphsToShowAgainstTime).GetFields();
			foreach (FieldInfo fieldInfo in fields)
			{
				if (!(fieldInfo.Name == "value__"))
				{
					GraphsToShowAgainstTime graphsToShowAgainstTime = (GraphsToShowAgainstTime)EnumUtils.ToIntegral<int>(fieldInfo.GetValue(null));
					// Elements are added in enum field order, one per set flag.
					if ((graphsToShow & graphsToShowAgainstTime) != 0 && measurementResultsAgainstTime != null)
					{
						stackPanel.Children.Add(measurementResultsAgainstTime.GetUIElementMeasurementResultAgainstTime(graphsToShowAgainstTime, measurementSamples));
					}
				}
			}
			ScrollViewer scrollViewer = new ScrollViewer
			{
				Content = stackPanel
			};
			Window simpleWindowClose = Utils.GetSimpleWindowClose(fileName, scrollViewer, parent, true);
			simpleWindowClose.ResizeMode = ResizeMode.CanResizeWithGrip;
			simpleWindowClose.SizeToContent = SizeToContent.WidthAndHeight;
			// The width is capped while the height follows the content.
			simpleWindowClose.MaxWidth = 800.0;
			simpleWindowClose.Show();
		}
	}
}
