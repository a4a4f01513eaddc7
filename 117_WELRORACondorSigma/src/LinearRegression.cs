using System;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Weighted linear least squares fit: finds the coefficients C that minimise
    /// sum over points i of ((Y[i] - sum over k of C[k] * X[k, i]) / sigma[i])^2.
    /// X holds one row per coefficient and one column per point.
    /// </summary>
    internal class LinearRegression
    {
        /// <summary>The fitted coefficients, one per row of X; set by a successful Regress.</summary>
        public double[] C { get; private set; }

        /// <summary>
        /// Fits Y against the rows of X, each point weighted by 1 / sigma^2 (a sigma of
        /// double.MaxValue leaves the point out). Returns false when the fit has no unique solution.
        /// </summary>
        public bool Regress(double[] Y, double[,] X, double[] sigma)
        {
            int m = X.GetLength(0);
            int n = X.GetLength(1);
            var a = new double[m, m + 1];
            for (int i = 0; i < n; i++)
            {
                var w = 1.0 / (sigma[i] * sigma[i]);
                for (int j = 0; j < m; j++)
                {
                    for (int k = 0; k < m; k++)
                    {
                        a[j, k] += w * X[j, i] * X[k, i];
                    }
                    a[j, m] += w * X[j, i] * Y[i];
                }
            }

            // Gaussian elimination with partial pivoting on the normal equations.
            for (int col = 0; col < m; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < m; r++)
                {
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
                        pivot = r;
                }
                if (a[pivot, col] == 0 || double.IsNaN(a[pivot, col]))
                    return false;
                for (int k = col; k <= m; k++)
                {
                    var t = a[col, k]; a[col, k] = a[pivot, k]; a[pivot, k] = t;
                }
                for (int r = 0; r < m; r++)
                {
                    if (r == col) continue;
                    var f = a[r, col] / a[col, col];
                    for (int k = col; k <= m; k++)
                        a[r, k] -= f * a[col, k];
                }
            }

            var c = new double[m];
            for (int j = 0; j < m; j++)
            {
                c[j] = a[j, m] / a[j, j];
                if (double.IsNaN(c[j]) || double.IsInfinity(c[j]))
                    return false;
            }
            C = c;
            return true;
        }
    }
}
