/*
 * Holds two values of independent types as one mutable object, exposed as Left and Right.
 */
namespace SoltaVex.Core
{
    public class Pair<T, U>
    {
        public Pair(T left, U right)
        {
            Left = left;
            Right = right;
        }
        public T Left { get; set; }
        public U Right { get; set; }
    };
}
