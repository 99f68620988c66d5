// Stand-in for OpenCvSharp 2.x's CvMat (the package is not served; OpenCvSharp4 has no CvMat):
// a dense matrix with only the members that this program calls.
using System.Text;

namespace OpenCvSharp
{
    public enum MatrixType
    {
        F32C1
    }

    public class CvMat
    {
        private readonly float[] _values;

        public CvMat(int rows, int cols, MatrixType type, double value)
        {
            Rows = rows;
            Cols = cols;
            _values = new float[rows * cols];
            for (int i = 0; i < _values.Length; i++)
                _values[i] = (float)value;
        }

        public int Rows { get; }
        public int Cols { get; }

        public double this[int row, int col]
        {
            get { return _values[row * Cols + col]; }
            set { _values[row * Cols + col] = (float)value; }
        }

        /// <summary>
        /// The element at index i in row-major order.
        /// </summary>
        public double this[int i] => _values[i];

        public override string ToString()
        {
            var text = new StringBuilder("[");
            for (int r = 0; r < Rows; r++)
            {
                if (r > 0) text.Append("; ");
                for (int c = 0; c < Cols; c++)
                {
                    if (c > 0) text.Append(", ");
                    text.Append(this[r, c]);
                }
            }
            return text.Append("]").ToString();
        }
    }
}
