/*
 * Extends BaseDie with an integer error code and builds a small vertical panel of two text blocks
 * that shows the die's X,Y index and that code.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using WELRORA.SigmaInterfaces;
using WELRORA.WaferMapImport;


namespace WELRORA.WaferMapImportInf
{
	/// <summary>
	/// Represents a die.
	/// </summary>
	public class Die : BaseDie, IDie
	{
        /// <summary>
        /// Value -1 marks that no error applies.
        /// </summary>
        internal const int errorCodeNone = -1;
        internal int errorCode;

		internal UIElement GetUIElementDieProperties()
		{
			return new StackPanel()
			{
				Orientation = Orientation.Vertical,
				Children = 
				{
				new TextBlock() { Text = string.Format("Index: {0}, {1}", Index.X, Index.Y)},
				new TextBlock() { Text = string.Format("Error code: {0}", this.errorCode) }
				}
			};
		}

        public override List<Point> GetRelativeLocationsAllDefects()
        {
            return null;
        }
    }
}
