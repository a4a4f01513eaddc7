/*
 * Displays a wafer map as a square bitmap and lets the operator select dies, set two reference
 * dies, zoom and pan. A mouse position on the bitmap becomes a die index by dividing by the pixel
 * size of one die. The die with that index is looked up in the map's die list, and the result is
 * forwarded to the INotifyDieSelected receiver. The selected and reference die indices are drawn
 * as text markers on a canvas, which is cleared and rebuilt after each change or zoom. A
 * right-button press stores the position that the reference menu commands later read, and a double
 * click selects a die and moves to it on a background task.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WaferMapImport;
using Point = System.Windows.Point;

namespace WELRORA.WaferMapImportInf
{
	/// <summary>
	/// Interaction logic for UserControlWafer.xaml
	/// </summary>
	
	public partial class UserControlWafer : UserControl, IDieClickHandler, IDieClickHandler1
	{
		#region fields

		private WaferMapFormatInf waferMap;
		private INotifyDieSelected notifyDieSelected;

		private double dieSizeX;
		private double dieSizeY;
		/// <summary>
		/// The wafer image is rendered at this many pixels on both axes, so the size of one die is
		/// this value divided by the column or row count.
		/// </summary>
		internal const int bitMapSize = 3000;
		private System.Drawing.Point? selectedDie;
		private System.Drawing.Point? reference1Die;
		private System.Drawing.Point? reference2Die;
		/// <summary>
		/// Scale factor that DrawCharacter applies to the marker font size and canvas position.
		/// </summary>
		private double zoomLevel = 1;

		/// <summary>
		/// Bitmap position from the last left or right button press, which HandleGoto and the
		/// reference menu commands convert to a die index.
		/// </summary>
		private Point mousepos;
		private Point origMousePos;
		/// <summary>
		/// Set by BitMap_MouseMove while the left button is held, so that releasing the button
		/// after a pan does not also select a die.
		/// </summary>
		private bool isDragging;

		#endregion fields

		#region construction
		public UserControlWafer()
		{
			InitializeComponent();
		}

		public UserControlWafer(
			WaferMapFormatInf waferMap, 
			INotifyDieSelected notifyDieSelected,
			System.Drawing.Point? indexReferencePoint1 = null, System.Drawing.Point? indexReferencePoint2 = null) : this()
		{
			this.waferMap = waferMap;
			this.notifyDieSelected = notifyDieSelected;

			DataContext = waferMap;

			// Pixel width of one die in bitmap coordinates, for example 3000 / 50 columns = 60.
			dieSizeX = bitMapSize / (double)waferMap.NCols;
			dieSizeY = bitMapSize / (double)waferMap.NRows;

			Bitmap tmpimage = waferMap.CreateWaferImage(bitMapSize, bitMapSize);
            BitMap.Source = ImageUtils.ConvertBitmapToBitmapSource(tmpimage);
			// The reference indices are applied and drawn on Loaded, so the initial markers are
			// added once the control has loaded.
			this.Loaded += (s, e) =>
			{
				reference1Die = indexReferencePoint1;
				reference2Die = indexReferencePoint2;
				ReDrawMarkers();
			};
		} 
		#endregion construction

        #region interfaces

		/// <summary>
		/// Shows the die's properties, records its index for the "X" marker and redraws before
		/// forwarding the die to the receiver.
		/// </summary>
		public void SelectDie(IDie die)
        {
            Trace.WriteLine($"{GetType().Name}.{Utils45.GetNameOfCallingFunction()}({die.ToString()})");

			placeHolderSelectedSample.Content = (die as Die).GetUIElementDieProperties();
			selectedDie = die.Index;

			ReDrawMarkers();
            notifyDieSelected.SelectDie(die);
        }

        /// <summary>
        /// Only forwards the call; the menu handlers store the local reference index themselves.
        /// </summary>
        public void MakeReferencePoint(int index, IDie die)
        {
            Trace.WriteLine($"{GetType().Name}.{Utils45.GetNameOfCallingFunction()}({index}, {die.ToString()})");

			notifyDieSelected.MakeReferencePoint(index, die);
        }

		/// <summary>
		/// Shows the die's properties but leaves selectedDie and the markers unchanged; the
		/// position comes from the receiver.
		/// </summary>
		public Point GetAbsolutePositionOfDieAndMarkDieAsSelected(IDie die)
		{
			Trace.WriteLine($"{GetType().Name}.{Utils45.GetNameOfCallingFunction()}({die.ToString()})");

			placeHolderSelectedSample.Content = (die as Die).GetUIElementDieProperties();
			return notifyDieSelected.GetAbsolutePositionOfDieAndMarkDieAsSelected(die);
		}

		public Point GetPositionOfDefectWithinDie(IDefect defect)
		{
			Point posWfrCoord = defect.RelativeLocation;

			Trace.WriteLine($"{GetType().Name}.{Utils45.GetNameOfCallingFunction()}({posWfrCoord.X}, {posWfrCoord.Y})");

			return notifyDieSelected.GetPositionOfDefectWithinDie(defect);
		}

		public void MoveToPosition(Point position)
        {
			notifyDieSelected.MoveToPosition(position);
        }

        #endregion interfaces

		/// <summary>
		/// Answered by the wafer map itself rather than by the receiver.
		/// </summary>
		public Point GetAbsLocationRelativeToDieOriginOfDefect(IDefect defect)
		{
			return waferMap.GetAbsLocationRelativeToDieOriginOfDefect(defect);
		}

		#region privates
		/// <summary>
		/// The canvas is cleared first so each redraw replaces all old markers; exceptions are
		/// handled without being rethrown.
		/// </summary>
		private void ReDrawMarkers()
		{
			try
			{
				BitMapCanvas.Children.Clear();
				DrawSelectedDie();
				DrawFirstReferenceDie();
				DrawSecondReferenceDie();
			}
			catch (Exception ex) {ex.HandleException(false); }

		}

		private void DrawSecondReferenceDie()
		{
			if (reference2Die != null)
			{
				MarkDie(reference2Die.Value, "2");
			}
		}

		/// <summary>
		/// Font height is one die; the text is shifted left by 0.9 die widths and up by 1.25 die
		/// heights from the given point.
		/// </summary>
		private void DrawCharacter(double x, double y, string text)
		{
			TextBlock textblock = new TextBlock
			{
				Text = text,
				FontSize = dieSizeY * zoomLevel
			};
			Canvas.SetLeft(textblock, ((x - dieSizeX * 0.9) * zoomLevel));
			Canvas.SetTop(textblock, ((y - dieSizeY * 1.25) * zoomLevel));

			BitMapCanvas.Children.Add(textblock);
		}

		private void DrawFirstReferenceDie()
		{
			if (reference1Die != null)
			{
				MarkDie(reference1Die.Value, "1");
			}
		}

		private void DrawSelectedDie()
		{
			if (selectedDie != null)
			{
				MarkDie(selectedDie.Value, "X");
			}
		}

		/// <summary>
		/// Passes the die's far corner; die (2,3) with 60-pixel dies gives (180,240), which
		/// DrawCharacter moves to (126,165) at zoom 1.
		/// </summary>
		private void MarkDie(System.Drawing.Point die, string mark)
		{
			double x = (die.X + 1) * dieSizeX;
			double y = (die.Y + 1) * dieSizeY;

			DrawCharacter(x, y, mark);
		}
		#endregion privates

        #region events
        /// <summary>
        /// Only the sign of Delta is used: each notch changes the content scale by 0.1 about the
        /// cursor, whatever the wheel distance.
        /// </summary>
        private void bitmap_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			e.Handled = true;
			Point p = e.GetPosition(BitMap);

			if (e.Delta > 0)
			{
				zoomAndPanControl.ZoomAboutPoint(zoomAndPanControl.ContentScale + 0.1, p);
			}
			else
			{
				zoomAndPanControl.ZoomAboutPoint(zoomAndPanControl.ContentScale - 0.1, p);
			}

			ReDrawMarkers();
		}

		/// <summary>
		/// Selection and the position query run on the UI thread; only the move runs on a
		/// long-running task, so the UI is not blocked while moving.
		/// </summary>
		private async void HandleGoto(object sender, RoutedEventArgs e)
		{
			try
			{
				System.Drawing.Point position = GetDieLocationFromPixel(mousepos);
				// Matches on the exact index; if no die exists there, nothing happens.
				var die = waferMap.WaferDies.FirstOrDefault(d => d.Index.X == position.X && d.Index.Y == position.Y);
				if (die != null)
				{
					SelectDie(die);
					// if waferMapInf has been implemented using Thread for visualization
					// only, you will want to start a task here
					Point absoluteposition = GetAbsolutePositionOfDieAndMarkDieAsSelected(die);
					await Task.Factory.StartNew(() =>
					{
						Utils45.LogStartBackgroundTask("Move to position", "HandleGoto");
						MoveToPosition(absoluteposition);
					}, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default).ConfigureAwait(false);
				}
			}
			catch (Exception ex) { ex.HandleException(false); }
		}

		/// <summary>
		/// Math.Floor maps each pixel to the die containing it, for example x = 125 with 60-pixel
		/// dies gives column 2, and a negative x gives a negative index.
		/// </summary>
		private System.Drawing.Point GetDieLocationFromPixel(Point point)
		{
			int x = (int)Math.Floor(point.X / dieSizeX);
			int y = (int)Math.Floor(point.Y / dieSizeY);
			return new System.Drawing.Point(x, y);
		}
		
		/// <summary>
		/// The Preview event records the position before the context menu opens.
		/// </summary>
		private void BitMap_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			mousepos = e.GetPosition(BitMap);
		}

		private void BitMap_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (isDragging)
			{
				return;
			}

			Utils45.OperatorLogSend(this, "BitMap_MouseLeftButtonUp");
			try
			{
				System.Drawing.Point position = GetDieLocationFromPixel(Mouse.GetPosition(BitMap));
				if (waferMap != null && waferMap.WaferDies != null)
				{
					var die = waferMap.WaferDies.FirstOrDefault(d => d.Index.X == position.X && d.Index.Y == position.Y);
					if (die != null)
					{
                        SelectDie(die);
                    }
				}
			}
			catch(Exception ex) { ex.HandleException(false); }
		}

		private void MenuItem_SetReference_Point1(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "MenuItem_SetReference_Point1");
			try
			{
				System.Drawing.Point position = GetDieLocationFromPixel(mousepos);
				// The index is stored and drawn even if no die exists there; the receiver is told
				// only about an existing die, and finally redraws either way.
				reference1Die = position;
				if (waferMap != null && waferMap.WaferDies != null)
				{
					var die = waferMap.WaferDies.FirstOrDefault(d => d.Index.X == position.X && d.Index.Y == position.Y);
					if (die != null)
					{
                        MakeReferencePoint(1, die);
                    }
				}
			}
			catch(Exception ex) { ex.HandleException(false); }
			finally
			{
				ReDrawMarkers();
			}
		}

		private void MenuItem_SetReference_Point2(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "MenuItem_SetReference_Point2");
			try
			{
				System.Drawing.Point position = GetDieLocationFromPixel(mousepos);
				// Same flow as reference 1, stored as the "2" marker.
				reference2Die = position;
				if (waferMap != null && waferMap.WaferDies != null)
				{
					var die = waferMap.WaferDies.FirstOrDefault(d => d.Index.X == position.X && d.Index.Y == position.Y);
					if (die != null)
					{
                        MakeReferencePoint(2, die);
                    }
				}
			}
			catch (Exception ex) { ex.HandleException(false); }
			finally
			{
				ReDrawMarkers();
			}
		}


		/// <summary>
		/// While the left button is held, the content offset is reduced by the mouse displacement
		/// from the press position.
		/// </summary>
		private void BitMap_MouseMove(object sender, MouseEventArgs e)
		{
			if (Mouse.LeftButton == MouseButtonState.Pressed)
			{
				isDragging = true;
				Vector offsetVector = Mouse.GetPosition(BitMap) - origMousePos;
				zoomAndPanControl.ContentOffsetX -= offsetVector.X;
				zoomAndPanControl.ContentOffsetY -= offsetVector.Y;
			}
			else
			{
				isDragging = false;
			}
		}

		private void BitMap_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Utils45.OperatorLogSend(this, "BitMap_MouseLeftButtonDown");

			mousepos = Mouse.GetPosition(BitMap);

			// On a double click, HandleGoto reads mousepos, which was just set; a single click
			// only records the drag origin.
			if (e.ClickCount == 2) // double click
			{
				HandleGoto(null, null);
			}
			else // single click
			{
				// create offset vector for mouse move
				origMousePos = mousepos;

			}
		}
		#endregion events
	}
}
