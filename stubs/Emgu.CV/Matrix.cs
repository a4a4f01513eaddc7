// Stand-in for Emgu CV's Matrix<TDepth>, CvInvoke.cvInvert and the enumerations Emgu.CV.CvEnum.TM_TYPE
// and SOLVE_METHOD, written from the callers in Syvelia (018): small dense matrices, their product,
// transpose and inverse (LU with partial pivoting).
using System;
using System.Runtime.InteropServices;

namespace Emgu.CV.CvEnum
{
    /// <summary>Template matching methods.</summary>
    public enum TM_TYPE
    {
        CV_TM_CCOEFF_NORMED = 5,
    }

    /// <summary>Methods of matrix inversion.</summary>
    public enum SOLVE_METHOD
    {
        CV_LU = 0,
    }
}

namespace Emgu.CV
{
    /// <summary>A dense matrix of doubles, row by row.</summary>
    public class Matrix<TDepth> : IDisposable where TDepth : struct
    {
        private readonly double[,] _data;
        private GCHandle _handle;

        public Matrix(int rows, int cols)
        {
            _data = new double[rows, cols];
        }

        public Matrix(double[,] data)
        {
            _data = (double[,])data.Clone();
        }

        /// <summary>A column vector.</summary>
        public Matrix(double[] data)
        {
            _data = new double[data.Length, 1];
            for (int i = 0; i < data.Length; i++)
            {
                _data[i, 0] = data[i];
            }
        }

        public int Rows => _data.GetLength(0);

        public int Cols => _data.GetLength(1);

        public double this[int row, int col]
        {
            get { return _data[row, col]; }
            set { _data[row, col] = value; }
        }

        /// <summary>
        /// A handle to this matrix for the CvInvoke calls; it keeps the matrix alive until a
        /// CvInvoke call has taken it, or until Dispose.
        /// </summary>
        public IntPtr Ptr
        {
            get
            {
                if (!_handle.IsAllocated)
                {
                    _handle = GCHandle.Alloc(this);
                }
                return GCHandle.ToIntPtr(_handle);
            }
        }

        /// <summary>The matrix product this * mat2.</summary>
        public Matrix<TDepth> Mul(Matrix<TDepth> mat2)
        {
            var product = new Matrix<TDepth>(Rows, mat2.Cols);
            for (int r = 0; r < Rows; r++)
            {
                for (int c = 0; c < mat2.Cols; c++)
                {
                    double sum = 0;
                    for (int k = 0; k < Cols; k++)
                    {
                        sum += _data[r, k] * mat2._data[k, c];
                    }
                    product._data[r, c] = sum;
                }
            }
            return product;
        }

        public Matrix<TDepth> Transpose()
        {
            var transposed = new Matrix<TDepth>(Cols, Rows);
            for (int r = 0; r < Rows; r++)
            {
                for (int c = 0; c < Cols; c++)
                {
                    transposed._data[c, r] = _data[r, c];
                }
            }
            return transposed;
        }

        public void Dispose()
        {
            if (_handle.IsAllocated)
            {
                _handle.Free();
            }
        }

        /// <summary>The matrix behind a handle from <see cref="Ptr"/>; the handle is released.</summary>
        internal static Matrix<TDepth> Take(IntPtr ptr)
        {
            var matrix = (Matrix<TDepth>)GCHandle.FromIntPtr(ptr).Target;
            matrix.Dispose();
            return matrix;
        }

        /// <summary>
        /// Writes the inverse of this square matrix into <paramref name="dst"/> and returns the
        /// determinant; a singular matrix gives 0 and a zero inverse.
        /// </summary>
        internal double InvertInto(Matrix<TDepth> dst)
        {
            int n = Rows;
            var a = (double[,])_data.Clone();
            var inv = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                inv[i, i] = 1;
            }
            double determinant = 1;
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < n; r++)
                {
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
                    {
                        pivot = r;
                    }
                }
                if (a[pivot, col] == 0)
                {
                    Array.Clear(dst._data, 0, dst._data.Length);
                    return 0;
                }
                if (pivot != col)
                {
                    SwapRows(a, pivot, col);
                    SwapRows(inv, pivot, col);
                    determinant = -determinant;
                }
                double p = a[col, col];
                determinant *= p;
                for (int c = 0; c < n; c++)
                {
                    a[col, c] /= p;
                    inv[col, c] /= p;
                }
                for (int r = 0; r < n; r++)
                {
                    double f = a[r, col];
                    if (r == col || f == 0)
                    {
                        continue;
                    }
                    for (int c = 0; c < n; c++)
                    {
                        a[r, c] -= f * a[col, c];
                        inv[r, c] -= f * inv[col, c];
                    }
                }
            }
            Array.Copy(inv, dst._data, inv.Length);
            return determinant;
        }

        private static void SwapRows(double[,] m, int r1, int r2)
        {
            for (int c = 0; c < m.GetLength(1); c++)
            {
                double t = m[r1, c];
                m[r1, c] = m[r2, c];
                m[r2, c] = t;
            }
        }
    }

    /// <summary>The OpenCV functions called on matrix handles.</summary>
    public static class CvInvoke
    {
        /// <summary>Inverts the matrix behind <paramref name="src"/> into the one behind <paramref name="dst"/>; returns the determinant (0: singular).</summary>
        public static double cvInvert(IntPtr src, IntPtr dst, CvEnum.SOLVE_METHOD method)
        {
            return Matrix<double>.Take(src).InvertInto(Matrix<double>.Take(dst));
        }
    }
}
