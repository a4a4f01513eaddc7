/*
 * Draws a small navigator: an inner canvas scaled to the visualisation field of view, holding a
 * blue camera rectangle and a green automation rectangle. SetFoVInfo stores the sizes and centres,
 * then Update lays everything out once, turning micrometres into pixels through ToPixels and the
 * control's ActualWidth and ActualHeight at that moment.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.MoveApi;

namespace AutomationModel.Views
{
	public class AutomationNavigatorView : Canvas
	{
		#region member fields
		/// <summary>
		/// Centred in this control; both rectangles are its children, so their margins count from
		/// its top-left corner.
		/// </summary>
		private Canvas _visualisation;
		private Rectangle _automation;
		private Rectangle _camera;
		private Point _visualisationFoV;
		private Position _visualisationCenter;
		private Point _automationFoV;
		private Position _automationCenter;
		private Point _cameraFoV;
		#endregion member fields

		#region constructor
		public AutomationNavigatorView()
		{
			Background = Utils.HalfTransparent;
			ClipToBounds = true;

			_visualisation = new Canvas();
			Children.Add(_visualisation);

			_camera = new Rectangle()
			{
				Fill = Brushes.Blue,
				Opacity = 0.5,
			};
			_visualisation.Children.Add(_camera);

			_automation = new Rectangle()
			{
				Fill = Brushes.Green,
				Opacity = 0.2,
			};
			// Added after the camera, so the automation rectangle is drawn over it.
			_visualisation.Children.Add(_automation);
		}
		#endregion constructor

		#region public methods
		public void SetFoVInfo(Point visualisationFoV, Position visualisationCenter,
			Point automationFoV, Position automationCenter, Point cameraFoV)
		{
			_visualisationFoV = visualisationFoV;
			_visualisationCenter = visualisationCenter;
			_automationFoV = automationFoV;
			_automationCenter = automationCenter;
			_cameraFoV = cameraFoV;

			Update();
		}
		#endregion public methods

		#region private methods
		private void Update()
		{
			_visualisation.Width = ToPixels(_visualisationFoV.X);
			_visualisation.Height = ToPixels(_visualisationFoV.Y);

			_camera.Width = ToPixels(_cameraFoV.X);
			_camera.Height = ToPixels(_cameraFoV.Y);

			_automation.Width = ToPixels(_automationFoV.X);
			_automation.Height = ToPixels(_automationFoV.Y);

			// Horizontal offsets count from the right edge, so a larger x centre moves a rectangle
			// left; e.g. area 1000 wide at x 0 (edge 500) and automation 200 wide at x 100 (edge
			// 200) give 300.
			var xMax = _visualisationCenter.x + _visualisationFoV.X / 2;
			var theY = _visualisationCenter.y - _visualisationFoV.Y / 2;

			// The camera sits at the visualisation centre, so its offsets are half the size
			// differences.
			var xOffsetCamera = xMax - (_visualisationCenter.x + _cameraFoV.X / 2);
			var yOffsetCamera = _visualisationCenter.y - _cameraFoV.Y / 2 - theY;

			var xOffsetAutomation = xMax - (_automationCenter.x + _automationFoV.X / 2);
			var yOffsetAutomation = _automationCenter.y - _automationFoV.Y / 2 - theY;

			_visualisation.Margin = new Thickness(
				((this.ActualWidth - _visualisation.Width) / 2).ValidateThicknessComponent(), 
				((this.ActualHeight - _visualisation.Height) / 2).ValidateThicknessComponent(), 0, 0);

			_camera.Margin = new Thickness(
				ToPixels(xOffsetCamera).ValidateThicknessComponent(), 
				ToPixels(yOffsetCamera).ValidateThicknessComponent(), 0, 0);

			_automation.Margin = new Thickness(
				ToPixels(xOffsetAutomation).ValidateThicknessComponent(),
				ToPixels(yOffsetAutomation).ValidateThicknessComponent(), 0, 0);
		}

		private double ToPixels(double um)
		{
			// A zero field of view makes every size 0 instead of dividing by it.
			if (_visualisationFoV.X == 0 || _visualisationFoV.Y == 0)
			{
				return 0;
			}

			// One ratio for both axes keeps the shape; e.g. 401 by 201 pixels over 1000 by 1000 um
			// gives 0.2. Before layout ActualWidth is 0, clamping to 0.
			var pixelsToUmRatio = System.Math.Max(0, System.Math.Min((this.ActualWidth - 1) / _visualisationFoV.X,
				(this.ActualHeight - 1) / _visualisationFoV.Y));
			return System.Math.Floor(um * pixelsToUmRatio);
		}
		#endregion private methods
	}
}
