// Replacement for SharpJags (not served by any registry): a two-dimensional array passed to JAGS as data.
namespace SharpJags.Math
{
    public class Matrix<T>
    {
        private readonly T[,] values;

        public Matrix(T[,] values)
        {
            this.values = values;
        }

        public int Rows
        {
            get { return values.GetLength(0); }
        }

        public int Cols
        {
            get { return values.GetLength(1); }
        }

        public T this[int row, int col]
        {
            get { return values[row, col]; }
            set { values[row, col] = value; }
        }

        public static implicit operator Matrix<T>(T[,] a)
        {
            return new Matrix<T>(a);
        }
    }
}
