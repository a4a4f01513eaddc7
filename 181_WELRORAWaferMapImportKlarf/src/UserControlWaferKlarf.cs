/*
 * Shows a KLARF wafer map as an image beside a panel for the selected die, and passes die
 * selection, reference points and moves on to the INotifyDieSelected it was given. A position on
 * the image is scaled to a bitmap pixel, and the map turns that pixel into a die index. The last
 * mouse position is kept so the context menu acts on the point that was clicked. The image is
 * drawn again whenever the map raises PropertyChanged.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.WaferMapImportKlarf
{
	/// <summary>
	/// The KLARF wafer map on screen: the map image beside the clicked die with its defects. A
	/// double click moves to the die, the context menu also sets the reference dies. The image is
	/// drawn again when a die's defects become tested.
	/// </summary>
	public class UserControlWaferKlarf : UserControl, IDieClickHandler
	{
		/// <summary>
		/// The map is drawn as a square bitmap with this many pixels a side. GetDie scales image
		/// coordinates into it: a click at x 150 on an image 600 wide becomes pixel 750.
		/// </summary>
		private const int bitMapSize = 3000;
		private readonly WaferMapFormatKlarf waferMap;
		private readonly INotifyDieSelected notifyDieSelected;
		private readonly Image image = new Image();
		private readonly GroupBox placeHolderSelectedDie = new GroupBox { Header = "Selected die", MinWidth = 150 };
		/// <summary>
		/// Set by a left press, or by a right press before the context menu opens. Read by every
		/// menu action and by GotoDie.
		/// </summary>
		private Point mousePosition;

		public UserControlWaferKlarf(WaferMapFormatKlarf waferMap, INotifyDieSelected notifyDieSelected)
		{
			this.waferMap = waferMap;
			this.notifyDieSelected = notifyDieSelected;

			var contextMenu = new ContextMenu();
			AddMenuItem(contextMenu, "Go to die", (s, e) => GotoDie());
			AddMenuItem(contextMenu, "Set reference point 1", (s, e) => MakeReferencePointAtMouse(1));
			AddMenuItem(contextMenu, "Set reference point 2", (s, e) => MakeReferencePointAtMouse(2));
			image.ContextMenu = contextMenu;
			image.MouseLeftButtonDown += Image_MouseLeftButtonDown;
			// The preview event runs before the menu opens, so the menu items see the point that
			// was right-clicked.
			image.PreviewMouseRightButtonDown += (s, e) => mousePosition = e.GetPosition(image);

			var dockPanel = new DockPanel();
			DockPanel.SetDock(placeHolderSelectedDie, Dock.Left);
			dockPanel.Children.Add(placeHolderSelectedDie);
			dockPanel.Children.Add(image);
			Content = dockPanel;

			DrawMap();
			// The handler may run off the UI thread. BeginInvoke queues the redraw on the
			// control's dispatcher, which owns the image.
			waferMap.PropertyChanged += (s, e) => Dispatcher.BeginInvoke(new Action(DrawMap));
		}

		#region IDieClickHandler

		public void SelectDie(IDie die)
		{
			placeHolderSelectedDie.Content = ((Die)die).GetUIElementDieProperties(this, true);
			notifyDieSelected.SelectDie(die);
		}

		public void MakeReferencePoint(int index, IDie die)
		{
			notifyDieSelected.MakeReferencePoint(index, die);
		}

		public Point GetAbsolutePositionOfDieAndMarkDieAsSelected(IDie die)
		{
			return notifyDieSelected.GetAbsolutePositionOfDieAndMarkDieAsSelected(die);
		}

		public Point GetPositionOfDefectWithinDie(IDefect defect)
		{
			return notifyDieSelected.GetPositionOfDefectWithinDie(defect);
		}

		public void MoveToPosition(Point position)
		{
			notifyDieSelected.MoveToPosition(position);
		}

		/// <summary>KLARF gives each defect relative to the lower left corner of its die.</summary>
		public Point GetAbsLocationRelativeToDieOriginOfDefect(IDefect defect)
		{
			return defect.RelativeLocation;
		}

		#endregion

		private void DrawMap()
		{
			try
			{
				// If drawing fails, the error is reported and the previous image stays.
				image.Source = ImageUtils.ConvertBitmapToBitmapSource(waferMap.CreateWaferImage(bitMapSize, bitMapSize));
			}
			catch (Exception ex) { ex.HandleException(false); }
		}

		private static void AddMenuItem(ContextMenu contextMenu, string header, RoutedEventHandler click)
		{
			var menuItem = new MenuItem { Header = header };
			menuItem.Click += click;
			contextMenu.Items.Add(menuItem);
		}

		/// <summary>The die under the image point, or null where there is none.</summary>
		private Die GetDie(Point position)
		{
			// Before layout the image has no size, and dividing by it would give no usable pixel,
			// so no die is returned.
			if (image.ActualWidth == 0 || image.ActualHeight == 0)
			{
				return null;
			}
			// The map floors x*NCols/bitMapSize and adds minIndex.X. For Y it counts down from
			// maxIndex.Y, because the top row holds the highest index.
			var index = waferMap.GetDieIndexFromPixel(position.X * bitMapSize / image.ActualWidth, position.Y * bitMapSize / image.ActualHeight, bitMapSize);
			return waferMap.WaferDies?.OfType<Die>().FirstOrDefault(d => d.Index == index);
		}

		private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Utils45.OperatorLogSend(this, "Image_MouseLeftButtonDown");
			mousePosition = e.GetPosition(image);
			try
			{
				// A double click arrives as a second press with ClickCount 2. The first press has
				// already selected the die.
				if (e.ClickCount == 2)
				{
					GotoDie();
				}
				else
				{
					var die = GetDie(mousePosition);
					if (die != null)
					{
						SelectDie(die);
					}
				}
			}
			catch (Exception ex) { ex.HandleException(false); }
		}

		private void MakeReferencePointAtMouse(int index)
		{
			Utils45.OperatorLogSend(this, "MakeReferencePointAtMouse");
			try
			{
				var die = GetDie(mousePosition);
				if (die != null)
				{
					MakeReferencePoint(index, die);
				}
			}
			catch (Exception ex) { ex.HandleException(false); }
		}

		/// <summary>The move runs on a background task so the screen stays responsive.</summary>
		private async void GotoDie()
		{
			try
			{
				var die = GetDie(mousePosition);
				if (die != null)
				{
					SelectDie(die);
					// The position is found on the UI thread before the task starts; only the move
					// itself runs in the background.
					Point position = GetAbsolutePositionOfDieAndMarkDieAsSelected(die);
					// With ConfigureAwait(false), the code after the await runs on a pool thread.
					// Nothing after it touches the UI.
					await Task.Factory.StartNew(() =>
					{
						Utils45.LogStartBackgroundTask("Move to position", "GotoDie");
						MoveToPosition(position);
					}, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default).ConfigureAwait(false);
				}
			}
			catch (Exception ex) { ex.HandleException(false); }
		}
	}
}
