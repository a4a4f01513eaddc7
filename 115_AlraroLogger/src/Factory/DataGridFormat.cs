/*
 * Maps log severities to grid cell styles that set only the text colour; None and Info both show
 * black.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Alraro.Logger.Factory
{
    /// <summary>
    /// Row styles of the log grids, one per severity.
    /// </summary>
    public static class DataGridFormat
    {
        /// <summary>
        /// The dictionary is static and shared by every grid, so changing a style object changes
        /// all rows that use it; indexing with a severity not listed here throws
        /// KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<Severity, DataGridViewCellStyle> SeverityStyleList = new Dictionary<Severity, DataGridViewCellStyle>
        {
            { Severity.None, new DataGridViewCellStyle { ForeColor = Color.Black } },
            { Severity.LowLvl, new DataGridViewCellStyle { ForeColor = Color.Gray } },
            { Severity.Debug, new DataGridViewCellStyle { ForeColor = Color.DimGray } },
            { Severity.Info, new DataGridViewCellStyle { ForeColor = Color.Black } },
            { Severity.Warning, new DataGridViewCellStyle { ForeColor = Color.DarkOrange } },
            { Severity.Error, new DataGridViewCellStyle { ForeColor = Color.Red } },
        };
    }
}
