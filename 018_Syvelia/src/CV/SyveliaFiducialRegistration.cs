using System;
using System.Collections.Generic;
using System.Drawing;

using Emgu.CV;
using Emgu.CV.Structure;

namespace Syvelia.CV
{
    /// <summary>
    /// Fiducial registration class
    /// </summary>
    public class SyveliaFiducialRegistration
    {
        /// <summary>
        /// One entry per sampled rotation angle, each holding a pyramid of the rotated and cropped
        /// fiducial; level 0 is full resolution.
        /// </summary>
        private List<RotPyr> TList = new List<RotPyr>();
        private int mNumLevels = 1; // Number of levels
        private double mRotDomainMin = -2; // Degree
        private double mRotDomainMax = 2; // Degree
        private double mRotDomainStep = 0.1; // Degree
        private PointF TemplateCenter = new PointF(0, 0);
        private int mMinFiducialSize = 25;

        /// <summary>
        /// Minimum size of fiducial for match search
        /// </summary>
        public int MinFiducialSize
        {
            get { return mMinFiducialSize; }
            // Values below 1 are clamped to 1.
            set { mMinFiducialSize = Math.Max(1, value); }
        }

        /// <summary>
        /// Number of pyramid levels
        /// </summary>
        public int NumLevels { get { return mNumLevels; } }


        /// <summary>
        /// Rotation domain min
        /// </summary>
        public double RotDomainMin { get { return mRotDomainMin; } }

        /// <summary>
        /// Rotation domain max
        /// </summary>
        public double RotDomainMax { get { return mRotDomainMax; } }

        /// <summary>
        /// Rotation domain step
        /// </summary>
        public double RotDomainStep { get { return mRotDomainStep; } }

        /// <summary>
        /// Sets the fiducial image with default match conditions.
        /// </summary>
        /// <param name="fiducial">
        /// Fiducial bitmap
        /// </param>
        public void setFiducial(Bitmap fiducial)
        {
            setFiducial(fiducial, -2.0, 2.0, 0.1, 5);
        }

        /// <summary>
        /// Sets the fiducial image and match conditions. Assumes to use final location of fiducial image matching as
        /// pivot point. 
        /// </summary>
        /// <param name="fiducial">Fiducial bitmap</param>
        /// <param name="angleMin">Minimum of rotation angle</param>
        /// <param name="angleMax">Maximum of rotation angle</param>
        /// <param name="angleStep">Rotation angle step</param>
        /// <param name="numlevels">Number of pyramid levels upon matching</param>
        public void setFiducial(Bitmap fiducial, double angleMin, double angleMax, double angleStep, int numlevels)
        {
            // The rotation domain is stored before numlevels is validated, so an invalid numlevels
            // still leaves the new angles in place while the old template list is kept.
            if (angleMax <= angleMin)
            {
                throw new SyveliaException("Parameter angleMax should be greater than angleMin");
            }
            mRotDomainMax = angleMax;
            mRotDomainMin = angleMin;
            mRotDomainStep = angleStep;

            if (numlevels > 5 || numlevels < 1)
            {
                throw new SyveliaException("Invalid numlevels parameter; allowed range is 1-5");
            }

            Image<Gray, Byte> fidimage = SyveliaGeneric.Bitmap2Image(fiducial);

            // The clamp has no effect after the range check above but bounds mNumLevels to 1..5.
            mNumLevels = Math.Max(1, Math.Min(5, numlevels));

            // Make sure minimum fiducial sizes and numlevels match
            int minimal = Math.Min(fidimage.Width, fidimage.Height);
            // Each extra pyramid level halves the template, so the smallest side must hold
            // 2^(levels-1) * MinFiducialSize pixels. Example: a 120 pixel side with the default
            // size 25 allows 3 levels, since 4*25=100 <= 120 but 8*25=200 > 120.
            while (Math.Pow(2, mNumLevels - 1) * MinFiducialSize > minimal)
            {
                mNumLevels--;
                if (mNumLevels < 1)
                {
                    throw new SyveliaException(
                        "The dimensions of the input fiducial bitmap are too small; minimum size is 25x25");
                }
            }

            {
                // The crop is sized for the largest absolute angle so every rotated template has
                // the same size and contains no fill from the rotation corners.
                double maxangle = Math.Max(Math.Abs(mRotDomainMax), Math.Abs(mRotDomainMin));
                //Crop ROI for still remaining contents after rotation of fiducial
                Rectangle roi = fidimage.ROI;
                Rectangle crop_roi = GetRotationCropRect(roi, maxangle);
                // The template centre is relative to the cropped template and is added to the
                // match corner to report the fiducial centre.
                TemplateCenter.X = crop_roi.Width / 2.0f;
                TemplateCenter.Y = crop_roi.Height / 2.0f;

                TList.Clear();

                // The angle is accumulated in floating point, so the last step can miss angleMax
                // by rounding; the list is ordered by increasing angle, which the coarse-to-fine
                // search relies on.
                for (double angle = mRotDomainMin; angle <= mRotDomainMax; angle += mRotDomainStep)
                {
                    // Rotation keeps the original size and fills uncovered corners with black;
                    // those corners are then cut away by crop_roi.
                    Image<Gray, Byte> rotated = fidimage.Rotate(angle, new Gray(0), true);
                    Image<Gray, Byte> croppedrotation = rotated.Copy(crop_roi);

                    TList.Add(new RotPyr(croppedrotation.BuildPyramid(mNumLevels - 1), angle));
                }
            }
        }

        /// <summary>
        /// Shrinks the rectangle to the centred region that stays inside the image content after
        /// rotating by angle degrees.
        /// </summary>
        private Rectangle GetRotationCropRect(Rectangle rect, double angle)
        {
            double abs_angle =
                Math.Abs(angle) * Math.PI / 180.0; // reduce angle to [0,180]
            // Angles beyond 90 degrees are folded back so the diagonal geometry below stays valid.
            if (abs_angle > (Math.PI / 2.0))
                abs_angle = Math.PI - abs_angle; // reduce angle to [0,90]

            double height = rect.Height; double width = rect.Width;
            double a = Math.Atan(Math.Min(height, width) / Math.Max(height, width)),
                b = (Math.PI / 2.0) - a - abs_angle;

            double smallEdge = (double)Math.Min(height, width);
            double cropmax = smallEdge / Math.Cos(b);
            // wct is the scale factor of the surviving rectangle relative to the original, derived
            // from the diagonal length.
            double wct = cropmax / Math.Sqrt(height * height + width * width);

            /* Always round up; if e.g. 299.1, 444.2 the result will be 300 that inscribes fully in image.
             * You cannot even use 443.34 and 299.06 as parameters for Inflate because after wct scaling they will 
             * be 441 and 298 (in the 300 x 450 region).
             * 444.55 would be 445 (concerning x because it also will be 441) */
            Rectangle newRect = rect;
            // Each side is shrunk by half the lost width or height, rounded up so the result never
            // extends into the blank rotation corners.
            newRect.Inflate(
                -(int)Math.Ceiling(0.5 * (1.0 - wct) * width),
                -(int)Math.Ceiling(0.5 * (1.0 - wct) * height));

            return newRect;
        }


        /// <summary>
        /// Finds the fiducial in input bitmap
        /// </summary>
        /// <param name="bitmap">
        /// Input bitmap
        /// </param>
        /// <param name="location">
        /// Location of fiducial center point
        /// </param>
        /// <param name="angle">
        /// Angle of fiducial
        /// </param>
        /// <param name="score">
        /// Fiducial image match score
        /// </param>
        /// <returns>True if matching fiducial found, false otherwise</returns>
        public bool getFiducial(Bitmap bitmap, out PointF location, out double angle, out double score)
        {
            double score2 = 0;
            return getFiducial(bitmap, out location, out angle, out score, out score2, true, false);
        }

        /// <summary>
        /// Finds the fiducial in input bitmap
        /// </summary>
        /// <param name="bitmap">
        /// Input bitmap
        /// </param>
        /// <param name="location">
        /// Location of fiducial center point
        /// </param>
        /// <param name="angle">
        /// Angle of fiducial
        /// </param>
        /// <param name="score">
        /// Fiducial image match score
        /// </param>
        /// <param name="score2">
        /// Fiducial image match score 2: average squared residual
        /// </param>
        /// <returns>True if matching fiducial found, false otherwise</returns>
        public bool getFiducial(Bitmap bitmap, out PointF location, out double angle, out double score, out double score2)
        {
            return getFiducial(bitmap, out location, out angle, out score, out score2, true, true);
        }

        /// <summary>
        /// Coarse-to-fine search: at each pyramid level a subset of rotations is matched, and the
        /// best one narrows both the angle range and the search window for the next finer level.
        /// </summary>
        private bool getFiducial(Bitmap bitmap, out PointF location, out double angle, out double score, out double score2,
            bool subpixel, bool enablescore2)
        {
            location = new PointF();
            score = 0;
            score2 = 0;
            angle = 0;

            if (bitmap == null)
                throw new SyveliaException("Parameter bitmap is null");
            if (TList.Count <= 0)
                throw new SyveliaException("Fiducial has not been set.");

            Image<Gray, Byte>[] tpyr = TList[0].tpyr;
            if (tpyr.Length == 0)
                throw new SyveliaException("Fiducial image data is missing.");
            // The input must be strictly larger than the full-resolution template in both
            // dimensions.
            if (bitmap.Width <= tpyr[0].Width || bitmap.Height <= tpyr[0].Height)
                throw new SyveliaException("Fiducial is too large for the input bitmap.");

            Image<Gray, Byte> bmpimage = SyveliaGeneric.Bitmap2Image(bitmap);

            // Build the pyramid
            int numlevels = tpyr.Length;
            Image<Gray, Byte>[] ulpyr = bmpimage.BuildPyramid(numlevels - 1);
            if (ulpyr.Length != numlevels)
                throw new SyveliaException("Could not build image pyramid with input bitmap.");

            //previous final location of match from previous (smaller) image
            Point match_loc = new Point(0, 0);
            Size prev_match_sz = ulpyr[0].Size;
            Rectangle candidateroi = new Rectangle();
            Rectangle finalROI = new Rectangle();
            PointF foracc = new PointF();

            /* Settings for previous matching iteration; use previous final match result that 
            * "won" in previous iteration. Find best among 3 new iterations and update
            * best result so far.
            */
            int prev_match_index = 0;
            // The first, coarsest level tests every rotation in TList.
            int prev_fiducial_index = TList.Count - 1;
            int last_pyr_idx = 0;
            int iter_count = 0;

            for (int i = numlevels - 1; i >= 0; i--)
            {
                // At the coarsest level the whole image is searched; at finer levels the window
                // comes from the previous match, clipped to the image.
                if (candidateroi == Rectangle.Empty)
                {
                    candidateroi = ulpyr[i].ROI;
                }
                else
                {
                    candidateroi.Intersect(ulpyr[i].ROI);
                }

                // Each image must have dimensions larger than template
                if (candidateroi.Width < tpyr[i].Width ||
                    candidateroi.Height < tpyr[i].Height)
                {
                    score = 0;
                    location = new PointF(-1, -1);
                    return false;
                }

                // Setting the ROI restricts MatchTemplate to the candidate window; match positions
                // are therefore relative to candidateroi and are offset back below.
                ulpyr[i].ROI = candidateroi;

                // TList index used in current iteration
                int num_fid = prev_fiducial_index - prev_match_index + 1;
                double[] fiducial_angles = new double[num_fid];
                double[] fiducial_scores = new double[num_fid];
                Point[] fiducial_max_loc = new Point[num_fid];
                Image<Gray, float>[] score_roi_images = new Image<Gray, float>[num_fid];

                // Loop over new rotation angles 
                for (int j = 0; j < num_fid; j++)
                {
                    int fid_index = prev_match_index + j;

                    if ((fid_index > TList.Count - 1) || (fid_index < 0))
                    {
                        throw new SyveliaException(
                            String.Format(
                                "Index [{0:0}] not available in current transformation matrix!", fid_index));
                    }

                    using (Image<Gray, Single> corr_res =
                        ulpyr[i].MatchTemplate(TList[fid_index].tpyr[i], Emgu.CV.CvEnum.TM_TYPE.CV_TM_CCOEFF_NORMED))
                    {
                        // Return max & min values
                        // Get list of all matches and sort it by score

                        double[] min, max;
                        Point[] minPoint, maxPoint;
                        corr_res.MinMax(out min, out max, out minPoint, out maxPoint);
                        List<MatchResult> results = new List<MatchResult>();
                        for (int maxcount = 0; maxcount < max.Length; maxcount++)
                        {
                            results.Add(new MatchResult(maxPoint[maxcount], max[maxcount]));
                        }
                        // Sorted ascending, so results[0] is the smallest of the per-channel
                        // maxima; with a single gray channel there is only one entry.
                        results.Sort(delegate(MatchResult r1, MatchResult r2) { return r1.score.CompareTo(r2.score); });

                        // Find smallest exclusive neighborhood around best match and store it for accumulation
                        Rectangle roi = new Rectangle(results[0].p, new Size(1, 1));
                        // A 3x3 neighbourhood around the peak feeds the 2-D parabolic fit; peaks
                        // on the border of the score map get none.
                        roi.Inflate(1, 1);
                        // Store values
                        fiducial_scores[j] = results[0].score;
                        fiducial_angles[j] = TList[fid_index].angle;
                        fiducial_max_loc[j] = results[0].p;
                        if (corr_res.ROI.Contains(roi))
                        {
                            score_roi_images[j] = corr_res.Copy(roi);
                        }
                        else
                        {
                            score_roi_images[j] = null;
                        }
                    }
                }

                // Parse results for current pyramid level and decide next direction to search
                // to best match.
                double maxscore = 0; int max_idx = 0;
                for (int cnt = 0; cnt < num_fid; cnt++)
                {
                    // Scores at or below 0 never win, so if every correlation is non-positive
                    // index 0 is taken with maxscore 0.
                    if (fiducial_scores[cnt] > maxscore)
                    {
                        maxscore = fiducial_scores[cnt];
                        max_idx = cnt;
                    }
                }

                double maxangle = fiducial_angles[max_idx];
                Point localmax = fiducial_max_loc[max_idx];
                last_pyr_idx = max_idx + prev_match_index;
                iter_count++;
                // Search halfway range to find next best in this neighborhood
                int halfi = (int)Math.Ceiling((double)TList.Count / Math.Pow(2, iter_count + 1));
                halfi = Math.Max(1, halfi);
                prev_match_index = Math.Max(0, last_pyr_idx - halfi);
                prev_fiducial_index = Math.Min(last_pyr_idx + halfi, TList.Count - 1);

                // Interpolate angle using three nearest match results
                if ((max_idx == 0) || (max_idx == (num_fid - 1)) || (!subpixel))
                {
                    angle = maxangle;
                }
                else
                {
                    double[] angles = {
                        fiducial_angles[max_idx - 1], fiducial_angles[max_idx], fiducial_angles[max_idx + 1]
                        };
                    double[] scores = {
                        fiducial_scores[max_idx - 1], fiducial_scores[max_idx], fiducial_scores[max_idx + 1]
                        };
                    angle = MGetInterp1Max(angles, scores);
                }

                // Update common values
                score = maxscore;

                // Reset ROI
                ulpyr[i].ROI = Rectangle.Empty;

                // Subpixel refinement of match location
                if (score_roi_images[max_idx] != null && subpixel)
                {
                    // The fitted peak offset is relative to the 3x3 patch centre, so foracc ranges
                    // roughly from -1 to 1 around the pixel position.
                    foracc = MGetInterp2Max(score_roi_images[max_idx]);
                }
                else
                {
                    foracc = new PointF(0, 0);
                }

                // Update final location;
                finalROI = new Rectangle(localmax, tpyr[i].Size);
                // Converted back to image coordinates, then doubled and grown by 4 pixels so the
                // next finer level searches only around the scaled-up match.
                finalROI.Offset(candidateroi.Location);
                candidateroi = finalROI;
                candidateroi.X *= 2;
                candidateroi.Y *= 2;
                candidateroi.Width *= 2;
                candidateroi.Height *= 2;
                candidateroi.Inflate(4, 4);
            }


            // The final location uses the finest-level window corner; with subpixel refinement
            // foracc is an offset around the peak, otherwise zero.
            location.X = finalROI.X + foracc.X + TemplateCenter.X;
            location.Y = finalROI.Y + foracc.Y + TemplateCenter.Y;

            // score2 compares the matched region with the template of the winning rotation after a
            // 5x5 blur; lower means more alike.
            if (enablescore2)
            {
                score2 = 0;

                Image<Gray, Byte> fromimage = ulpyr[0].Copy(finalROI);
                Image<Gray, Byte> timage = TList[last_pyr_idx].tpyr[0];

                Image<Gray, Byte> compresult = fromimage.SmoothBlur(5, 5, true).AbsDiff(timage.SmoothBlur(5, 5, true));
                // Compute average score2
                score2 = compresult.Convert<Gray, float>().Pow(2).GetAverage().Intensity;
            }

            // Clean up!
            bmpimage.Dispose();
            // Each level is disposed after the last use of ulpyr above; the early-return path
            // leaves the images undisposed.
            foreach (Image<Gray, Byte> img in ulpyr)
            {
                img.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Takes three consecutive x and y points and fits them to
        /// second order polynomial y=a*x^2+b*x+c. Then evaluates
        /// the first differential of the polynomial
        /// and locate maximum value.
        /// </summary>
        /// <param name="x">x-points, dimension should be at least 3</param>
        /// <param name="y">y-points, dimension should be at least 3</param>
        /// <returns>Estimated maximum x</returns>
        private double MGetInterp1Max(double[] x, double[] y)
        {

            // Solves the exact parabola through three points; the vertex is at -b/(2a). Equal x
            // values make the matrix singular.
            double[,] matC = {
                {
                    x[0] * x[0], x[0], 1
                }, {
                    x[1] * x[1], x[1], 1
                }, {
                    x[2] * x[2], x[2], 1
                }
            };
            Matrix<double> C = new Matrix<double>(matC);
            Matrix<double> Y = new Matrix<double>(y);
            Matrix<double> Cinv = new Matrix<double>(3, 3);
            CvInvoke.cvInvert(C.Ptr, Cinv.Ptr, Emgu.CV.CvEnum.SOLVE_METHOD.CV_LU);

            Matrix<double> vals = Cinv.Mul(Y);
            double xmax = -vals[1, 0] / (2.0 * vals[0, 0]); // Derivative of fitted polyval at point

            return xmax;
        }

        /// <summary>
        /// Takes 3x3 match result and fits it to second order polynomial:
        /// S(x,y)=a*x^2+b*y^2+c*xy+d*x+e*y+f
        /// Then evaluates the partial derivatives at x, y and 
        /// returns the position where polynomial has maximum value.
        /// </summary>
        /// <param name="zim">3x3 match score image</param>
        /// <returns>PointF(x, y) that has best fit for maximum S(x,y)</returns>
        private PointF MGetInterp2Max(Image<Gray, Single> zim)
        {
            int Nx = 3, Ny = 3, N = Nx * Ny;

            double[] z = new double[9];
            for (int ii = 0; ii < 3; ii++)
            {
                for (int jj = 0; jj < 3; jj++)
                {
                    // z is filled row by row, so z[3*row + col] matches the Xm (column offset) and
                    // Xn (row offset) grids below.
                    z[ii * 3 + jj] = zim[ii, jj].Intensity;
                }
            }

            double[,] Xm = {
                {
                    -1.0, 0.0, 1.0
                }, {
                    -1.0, 0.0, 1.0
                }, {
                    -1.0, 0.0, 1.0
                }
            };
            double[,] Xn = {
                {
                    -1.0, -1.0, -1.0
                }, {
                    0.0, 0.0, 0.0
                }, {
                    1.0, 1.0, 1.0
                }
            };

            // Design matrix of the six quadratic terms evaluated at the nine offsets -1..1; the
            // least squares solution is (H^T H)^-1 H^T z.
            double[,] HTH = new double[N, 6];
            for (int jj = 0; jj < Ny; jj++)
            {
                for (int ii = 0; ii < Nx; ii++)
                {
                    HTH[jj * Nx + ii, 0] = (Xm[jj, ii] * Xm[jj, ii]);
                    HTH[jj * Nx + ii, 1] = (Xn[jj, ii] * Xn[jj, ii]);
                    HTH[jj * Nx + ii, 2] = Xm[jj, ii] * Xn[jj, ii];
                    HTH[jj * Nx + ii, 3] = Xm[jj, ii];
                    HTH[jj * Nx + ii, 4] = Xn[jj, ii];
                    HTH[jj * Nx + ii, 5] = 1;
                }
            }
            Matrix<double> H = new Matrix<double>(HTH);
            Matrix<double> Rvec = new Matrix<double>(z);

            Matrix<double> Htr = H.Transpose();
            Matrix<double> apu = Htr.Mul(H);
            Matrix<double> apu2 = new Matrix<double>(6, 6);
            CvInvoke.cvInvert(apu.Ptr, apu2.Ptr, Emgu.CV.CvEnum.SOLVE_METHOD.CV_LU);
            Matrix<double> apu3 = apu2.Mul(Htr);
            Matrix<double> Q = apu3.Mul(Rvec);
            double a = Q[0, 0];
            double b = Q[1, 0];
            double c = Q[2, 0];
            double d = Q[3, 0];
            double e = Q[4, 0];

            // Setting the gradient to zero gives [2a c; c 2b] * p = -[d; e]; the returned point is
            // that stationary point in column, row offsets.
            double[,] Mx = {
                {
                    2 * a, c
                }, {
                    c, 2 * b
                }
            };
            double[,] Vx = { {
                    d
                }, {
                    e
                } };
            Matrix<double> M = new Matrix<double>(Mx);
            Matrix<double> V = new Matrix<double>(Vx);
            Matrix<double> T = new Matrix<double>(2, 2);
            CvInvoke.cvInvert(M.Ptr, T.Ptr, Emgu.CV.CvEnum.SOLVE_METHOD.CV_LU);
            Matrix<double> A = T.Mul(V);
            return new PointF((float)-(A[0, 0]), (float)-(A[1, 0]));
        }
        private struct MatchResult
        {
            public Point p;
            public double score;
            public MatchResult(Point p, double score)
            {
                this.p = p;
                this.score = score;
            }
        }

        // Collection of fiducial and its rotated pyramids
        private struct RotPyr
        {
            /// <summary>
            /// Index 0 is full resolution; each further index halves the size.
            /// </summary>
            public Image<Gray, Byte>[] tpyr; // Fiducial emgucv images in pyramids
            public double angle; // Angle of fiducial in pyramids

            public RotPyr(Image<Gray, Byte>[] tpyr, double angle)
            {
                this.angle = angle;
                this.tpyr = tpyr;
            }
        }

    }
}
