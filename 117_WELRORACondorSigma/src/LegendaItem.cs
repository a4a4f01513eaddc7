using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace WELRORA.CondorSigma
{
    //representes 1 line of the legend
    public class LegendaItem //line color and text
    {
        /// <summary>
        /// Color of the line or area drawn for this entry.
        /// </summary>
        public Color Color { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// True when the entry stands for a filled area rather than a line.
        /// </summary>
        public bool Area { get; set; }
    }
}
