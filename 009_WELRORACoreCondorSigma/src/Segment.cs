using System.Windows;

using WELRORA.MoveApi;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// The tool-to-camera correction is non-linear over the table. 
    /// Within a segment, enclosed by four measured corners, it is approximated by linear interpolation in X and Y.
    /// </summary>
    public class Segment
    {
        /// <summary>
        /// The four coordinates that form the four ends of four line segments that enclose the area of the four segments.
        /// X position = 11 mm.
        /// Y position = 0.303 mm  = minimum Y-overshoot + margin.
        /// Correction due to glittered trim not disturbed by device
        /// </summary>
        public PosCorrMeasPoint m_corner1;

        /// <summary>
        /// The four coordinates that form the four ends of four line segments that enclose the area of the four segments.
        /// X position = 36 mm.
        /// Y position = 0.303 mm  = minimum Y-overshoot + margin.
        /// </summary>
        public PosCorrMeasPoint m_corner2;

        /// <summary>
        /// The four coordinates that form the four ends of four line segments that enclose the area of the four segments.
        /// X position = 36 mm.
        /// Y position = 12.5 mm  = expected device length.
        /// </summary>
        public PosCorrMeasPoint m_corner3;

        /// <summary>
        /// The four coordinates that form the four ends of four line segments that enclose the area of the four segments.
        /// X position = 11 mm.
        /// Y position = 12.5 mm  = expected device length.
        /// </summary>
        public PosCorrMeasPoint m_corner4;

        /// <summary>
        /// Minimal array value of X.
        /// </summary>
        public double m_xMin;

        /// <summary>
        /// Minimal array value of Y.
        /// </summary>
        public double m_yMin;

        /// <summary>
        /// Maximal array value of X.
        /// </summary>
        public double m_xMax;

        /// <summary>
        /// Maximal array value of Y.
        /// </summary>
        public double m_yMax;

        /// <summary>
        /// Linearisation coefficients for X calculation
        /// </summary>
        public double m_p, m_q, m_r, m_s;
        
        /// <summary>
        /// Linearisation coefficients for Y calculation
        /// </summary>
        public double m_t, m_u, m_v, m_w;

        /// <summary>
        /// Calculate the linearisation coefficients to approximate non-linear functions with linear.
        /// </summary>
        public void Initialise()
        {

            /* Determine Table Boundaries */
            m_xMin = m_corner4.m_measurementPosition.x;
            // Bounds assume corner 4 is the minimum and corner 1 the maximum in both X and Y.
            // Corner order is set by ToSegment.
            m_yMin = m_corner4.m_measurementPosition.y;
            m_xMax = m_corner1.m_measurementPosition.x;
            m_yMax = m_corner1.m_measurementPosition.y;

            // Bilinear fit: the X fit along the bottom edge (corners 1 to 2) and the top edge (3
            // to 4) gives slope and intercept, and each is then fit linearly over Y.
            double k11, k21, k13, k23, k12, k22, k14, k24;
            
            // Calculate linearisation coefficients for X calculation
            Linearise(new Point(m_corner1.m_measurementPosition.x, m_corner1.m_correction.x),
                      new Point(m_corner2.m_measurementPosition.x, m_corner2.m_correction.x),
                      out k11, out k21);

            // Corners 3 and 4 share one Y value, so k13 and k23 belong to that edge.
            Linearise(new Point(m_corner3.m_measurementPosition.x, m_corner3.m_correction.x),
                      new Point(m_corner4.m_measurementPosition.x, m_corner4.m_correction.x),
                      out k13, out k23);

            // Only the Y values of corners 1 and 3 are used; corners 2 and 4 are assumed to lie on
            // the same two Y lines.
            Linearise(new Point(m_corner1.m_measurementPosition.y, k11),
                      new Point(m_corner3.m_measurementPosition.y, k13),
                      out m_p, out m_q);

            Linearise(new Point(m_corner1.m_measurementPosition.y, k21),
                      new Point(m_corner3.m_measurementPosition.y, k23),
                      out m_r, out m_s);

            // Calculate linearisation coefficients for Y calculation
            Linearise(new Point(m_corner1.m_measurementPosition.x, m_corner1.m_correction.y),
                      new Point(m_corner2.m_measurementPosition.x, m_corner2.m_correction.y),
                      out k12, out k22);

            Linearise(new Point(m_corner3.m_measurementPosition.x, m_corner3.m_correction.y),
                      new Point(m_corner4.m_measurementPosition.x, m_corner4.m_correction.y),
                      out k14, out k24);

            Linearise(new Point(m_corner1.m_measurementPosition.y, k12),
                      new Point(m_corner3.m_measurementPosition.y, k14),
                      out m_t, out m_u);

            Linearise(new Point(m_corner1.m_measurementPosition.y, k22),
                      new Point(m_corner3.m_measurementPosition.y, k24),
                      out m_v, out m_w);

        }

        /// <summary>
        /// Calculate the correction in X that is needed to get the visual query to the requested position.
        /// </summary>
        public double GetCorrection_X(Position _position)
        {
            // Example: m_p=0, m_q=0.001, m_r=0, m_s=2e-6 gives 0.001·x + 2e-6 at any y.
            double k1 = m_p * _position.y + m_q;
            double k2 = m_r * _position.y + m_s;

            return k1 * _position.x + k2;
        }

        /// <summary>
        /// Calculate the correction in Y that is needed to get the visual query to the requested position.
        /// </summary>
        public double GetCorrection_Y(Position _position)
        {
            double k1 = m_t * _position.y + m_u;
            double k2 = m_v * _position.y + m_w;

            return k1 * _position.x + k2;
        }

        /// <summary>
        /// Calculate linearisation parameters based on corrected and uncorrected position
        /// </summary>
        private void Linearise(Point p1, Point p2, out double a, out double b)
        {
            // An all-zero pair (unmeasured corners) gives zero coefficients instead of an
            // exception, so an empty map yields no correction.
            if (p1.X == 0 && p1.Y == 0 && p2.X == 0 && p2.Y == 0)
            {
                a = 0; b = 0;
            }
            else if (p2.X == p1.X)
            {
                // Two corners at the same coordinate would divide by zero; this is raised as a
                // recoverable TableMapException.
                throw new TableMapException(string.Format("Error in tool-camera map (Segment.Linearise failed; p2.m_x ({0}) == p1.m_x ({1}))", p2.X, p1.X));
            }
            else
            {
                // Example: (11, 2) and (36, 7) give a = 0.2 and b = -0.2.
                a = (p2.Y - p1.Y) / (p2.X - p1.X);
                b = p1.Y - a * p1.X;
            }
        }
    }
}
