/*
 * An integer 2D point that Unity can serialize through its two private fields. It is compared by
 * value, so it works as a dictionary key or set member. It has no setters. Preset directions live
 * in static fields, and their properties return copies of them. The operators either add one
 * scalar to both coordinates or scale both.
 */
using System;
using UnityEngine;

namespace ElriNix
{
    [Serializable]
    public struct EtPoint : IEquatable<EtPoint>
    {
        [SerializeField]
        private int _x;

        [SerializeField]
        private int _y;

        /// <summary>
        /// Preset points, following the same axis directions as Vector2.
        /// </summary>
        private static EtPoint _zero = new EtPoint(0, 0);
        private static EtPoint _one = new EtPoint(1, 1);
        private static EtPoint _left = new EtPoint(-1, 0);
        private static EtPoint _up = new EtPoint(0, 1);
        private static EtPoint _down = new EtPoint(0, -1);
        private static EtPoint _right = new EtPoint(1, 0);

        public EtPoint(int pX, int pY)
        {
            _x = pX;
            _y = pY;
        }

        /// <summary>
        /// Casting truncates toward zero, so (1.9, -1.9) becomes (1, -1).
        /// </summary>
        public EtPoint(Vector2 pVector) : this((int) pVector.x, (int) pVector.y)
        {
            
        }

        public static EtPoint Zero
        {
            get { return _zero; }
        }

        public static EtPoint One
        {
            get { return _one; }
        }

        public static EtPoint Left
        {
            get { return _left; }
        }

        public static EtPoint Up
        {
            get { return _up; }
        }

        public static EtPoint Down
        {
            get { return _down; }
        }

        public static EtPoint Right
        {
            get { return _right; }
        }

        public int X
        {
            get { return _x; }
        }

        public int Y
        {
            get { return _y; }
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }

        public override int GetHashCode()
        {
            // Example: (1, 2) gives 269*47 + 1 = 12644, then 12644*47 + 2 = 594270; large values
            // wrap silently in unchecked arithmetic.
            int hash = 269;
            hash = (hash * 47) + X.GetHashCode();
            hash = (hash * 47) + Y.GetHashCode();
            return hash;
        }

        public override bool Equals(object pObject)
        {
            if ((pObject is EtPoint) == false)
            {
                return false;
            }

            EtPoint point = (EtPoint)pObject;
            // Null and other boxed types were rejected above, so only a real EtPoint reaches the
            // == comparison.
            return this == point;
        }

        public bool Equals(EtPoint pOther)
        {
            return X == pOther.X 
                && Y == pOther.Y;
        }

        public static bool operator ==(EtPoint pPoint1, EtPoint pPoint2)
        {
            return pPoint1.X == pPoint2.X 
                && pPoint1.Y == pPoint2.Y;
        }

        public static bool operator !=(EtPoint pPoint1, EtPoint pPoint2)
        {
            return pPoint1.X != pPoint2.X
                || pPoint1.Y != pPoint2.Y;
        }

        /// <summary>
        /// Adds one scalar to both coordinates: (2, 3) + 1 is (3, 4).
        /// </summary>
        public static EtPoint operator +(EtPoint pPoint, int pAddValue)
        {
            return new EtPoint(pPoint.X + pAddValue, pPoint.Y + pAddValue);
        }

        /// <summary>
        /// Scales both coordinates: (2, -3) * 2 is (4, -6).
        /// </summary>
        public static EtPoint operator *(EtPoint pPoint, int pMultiply)
        {
            return new EtPoint(pPoint.X * pMultiply, pPoint.Y * pMultiply);
        }
    }
}
