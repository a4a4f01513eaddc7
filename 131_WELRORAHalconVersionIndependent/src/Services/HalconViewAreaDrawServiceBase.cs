using System;
using System.Linq;

using System.IO;

namespace WELRORA.Halcon.VersionIndependent.Services
{
	/// <summary>
	/// is a baseclass for a halconservice, that can test a image.
	/// 
	/// the service is loaded dynamically and receive the messages from
	/// the datacontext
	/// 
	/// this service is a baseclass for a halcon v10 or halcon v11 service
	/// 
	/// dynamic loaded halconviewservice for testing is named halcon plugin
	/// 
	/// </summary>
	public class HalconViewAreaDrawServiceBase
	{
		/// <summary>
		/// this is the assumption, that halcon doesn't know the aspectratio of
		/// the haldispview, the halcon doesn't detect different orientation of the pixel matrix in
		/// display area 
		/// </summary>
		protected const Double constaspectratio = 0.75;

		/// <summary>
		/// full qualified imagefilename with path
		/// 
		/// HImageName.Text == ImageFilePath
		/// </summary>
		protected String _imageFilePath;

		/// <summary>
		/// represent the rootdirectory of a classificationobject
		/// 
		/// should have some selfdefined methods to get informations about the
		/// path.
		/// 
		/// HRootDirectory.Text == HalconPath
		/// 
		/// _imageFilePath.directory == HRootDirectory.Text == _halconPath 
		/// </summary>
		protected String _halconPath;

		/// <summary>
		/// if true, then draw the result, otherwise hide the result
		/// 
		/// thought for some debugging or save purposes
		/// 
		/// the code in higher layer have to determine, if the user want to see the results
		/// </summary>
		protected Boolean _showselection;

		/// <summary>
		/// the drawed selection can be coloured by these colortype.
		/// 
		/// 
		/// some operationresults want to be viewed with different colors to be better recognized
		/// </summary>
		protected ENColors _selectedcolor = ENColors.white;

		// fields for the region identification service

		/// <summary>
		/// representation of the aspectratio, means the relation between the width in pixel to the height in pixel
		/// </summary>
		protected Double _aspectRatio = constaspectratio;

		/// <summary>
		/// holds the row-position of the mouse at the last mouse-moved event
		/// </summary>
		protected Double _mouseRow = Double.NaN;

		/// <summary>
		/// holds the column-position of the mouse at the last mouse-moved event
		/// </summary>
		protected Double _mouseCol = Double.NaN;

		/// <summary>
		/// analysis result is the middlepoint, xMid
		/// </summary>
		protected Double _xMid = Double.NaN;

		/// <summary>
		/// analysis result is the middlepoint, yMid
		/// </summary>
		protected Double _yMid = Double.NaN;

		/// <summary>
		/// consider the rotated image as a new axis system A'=(x',y'),
		/// angle is a gradient degree between the x'-axis and the x-axis of the A-axis 
		/// system (original image)
		/// </summary>
		protected Double _angle = Double.NaN;


		/// <summary>
		/// default constructor
		/// </summary>
		public HalconViewAreaDrawServiceBase()
		{
		}

		/// <summary>
		/// Sets the path of the imagefilename
		/// 
		/// when a image loaded, then this service or callback have to be called
		/// to get the service some important informations
		/// 
		/// this service needs the imagefilepath, to find all referenced classification-objects 
		/// 
		/// </summary>
		/// <param name="imageFilePath"></param>
		public virtual void SetImageFilePath(String imageFilePath)
		{
			// The cached directory in _halconPath is not reset here, so after the first
			// GetHalconPath call it keeps the first file's folder.
			_imageFilePath = imageFilePath;
		}

		/// <summary>
		/// getter of the ImageFilePath, the full qualific imagefilename
		/// </summary>
		/// <returns></returns>
		public String GetImageFilePath()
		{
			return _imageFilePath;
		}

		/// <summary>
		/// getter of the path, the directory of the imagefilename
		/// </summary>
		/// <returns></returns>
		public String GetHalconPath()
		{
			// The directory is worked out once from the image path and then cached, e.g.
			// C:\img\a.png gives C:\img; it stays null while no image path is set.
			if ((_halconPath == null) && (_imageFilePath != null))
				_halconPath = System.IO.Path.GetDirectoryName(_imageFilePath);

			return _halconPath;
		}

		/// <summary>
		/// getter to the result-variables
		/// </summary>
		/// <param name="xMid"></param>
		/// <param name="yMid"></param>
		/// <param name="angle"></param>
		public void GetResults(out Double xMid, out Double yMid, out Double angle)
		{
			// Each value stays NaN until an analysis fills it, so callers have to check for NaN
			// before using a result.
			xMid = _xMid;
			yMid = _yMid;
			angle = _angle;
		}

		/// <summary>
		/// should be called to initialize the results after the operator was done
		/// </summary>
		public void ClearResults()
		{
			// NaN marks "no result" so that a stale result from an earlier run is not read as a
			// new one.
			_xMid = Double.NaN;
			_yMid = Double.NaN;
			_angle = Double.NaN;
		}

		/// <summary>
		/// sets the color of the plot value 
		/// </summary>
		/// <param name="color"></param>
		public void SetColor(ENColors color)
		{
			_selectedcolor = color;
		}
	}
}
