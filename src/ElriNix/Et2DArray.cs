/*
 * Stores a width-by-height grid in one flat array laid out row after row, so cell (x, y) sits at
 * index x + y * width.
 */
namespace ElriNix
{
    public class Et2DArray<T>
    {
        #region Fields
        private T[] _array;
        private int _width;
        private int _height;
        #endregion

        #region Constructors
        public Et2DArray(int pWidth, int pHeight)
        {
            _width = pWidth;
            _height = pHeight;
            _array = new T[_width*_height];
        }
        #endregion

        #region Properties
        public int Width
        {
            get { return _width; }
        }

        public int Height
        {
            get { return _height; }
        }

        public T this[int pX, int pY]
        {
            // Example: in a 4-wide grid, (1, 2) maps to 1 + 2*4 = 9; only the flat index is
            // bounds-checked.
            get { return _array[pX + pY*_width]; }
            set { _array[pX + pY*_width] = value; }
        }
        #endregion
    }
}
