/*
 * Integer 2D grid coordinate with value equality, component-wise arithmetic and comparisons. It
 * also provides stepping and turning helpers and conversions to Unity vectors on the XZ plane,
 * where y maps to world z.
 */
using System;
using UnityEngine;

namespace SoltaVex.Core {
    [Serializable]
    public struct Point : IEquatable<Point> {
        public Point(int posX, int posY) {
            x=posX;
            y=posY;
        }

        /// <summary>
        /// The walker moves one unit on each axis per step, diagonals included, so the result is
        /// the larger absolute axis difference. Example: (0,0) to (3,1) passes (1,1) and (2,1) and
        /// reaches (3,1) in 3 steps.
        /// </summary>
        public int DistanceTo(Point coord) {
            int distance = 0;
            Point walker = new Point(this.x,y);
            while (walker != coord) {
                if (walker.x > coord.x) {
                    walker.x--;
                } else if (walker.x < coord.x) {
                    walker.x++;
                }
                if (walker.y > coord.y) {
                    walker.y--;
                } else if (walker.y < coord.y) {
                    walker.y++;
                }
                distance++;
            }
            return distance;
        }

        /// <summary>
        /// For axis and unit diagonal directions this is the right-hand quarter turn (x, y) to (y,
        /// -x), e.g. (0,1) gives (1,0) and (1,1) gives (1,-1). For unequal diagonals it only flips
        /// one sign, e.g. (2,1) gives (2,-1).
        /// </summary>
        public Point GetRight() {
            if(x==0) { return new Point(y,0); }
            if(y==0) { return new Point(0,-x); }
            if (x*y>0) { return new Point(x,-y); }
            return new Point (-x,y);
        }

        public Vector3 GetVectorForward() {
            // A zero point yields Vector3.zero, since Unity returns zero when normalizing a zero
            // vector.
            return new Vector3(x,0,y).normalized;
        }

        public Vector3 GetVectorRight() {
            // Rotates by 90 degrees about world up; unlike GetVectorForward, the result keeps the
            // point's length.
            return Quaternion.AngleAxis(90f,Vector3.up) * new Vector3(x,0,y);
        }

        /// <summary>
        /// Clamps each axis into -1..1 in place, turning an offset into a step direction. Example:
        /// (5,-3) becomes (1,-1) and (0,2) becomes (0,1).
        /// </summary>
        public void Normalize() {
            x = Math.Max(x, -1);
            x = Math.Min(x, 1);
            y = Math.Max(y, -1);
            y = Math.Min(y, 1);
        }

        public Point normalized {
            get {
                Point normalizedPoint = new Point(x, y);
                normalizedPoint.Normalize();
                return normalizedPoint;
            }
        }

        public static Point zero {
            get { return new Point (0,0); }
        }

    #region Operators
        /// <summary>
        /// Equals(Point) and Equals(object) give the same result as this operator.
        /// </summary>
        public static bool operator ==(Point coord1, Point coord2) {
            return coord1.x == coord2.x && coord1.y == coord2.y;
        }

        public static bool operator !=(Point coord1, Point coord2) {
            return !(coord1.x == coord2.x && coord1.y == coord2.y);
        }

        /// <summary>
        /// The ordering operators hold only when both axes satisfy the comparison. So (1,2) and
        /// (2,1) compare false under all four.
        /// </summary>
        public static bool operator <=(Point coord1, Point coord2) {
            return (coord1.x <= coord2.x && coord1.y <= coord2.y);
        }

        /// <summary>
        /// The int overloads compare both axes to the same number, e.g. p &gt;= 0 holds only when
        /// neither coordinate is negative.
        /// </summary>
        public static bool operator <=(Point coord1, int num) {
            return (coord1.x <= num && coord1.y <= num);
        }

        public static bool operator >=(Point coord1, Point coord2) {
            return (coord1.x >= coord2.x && coord1.y >= coord2.y);
        }

        public static bool operator >=(Point coord1, int num) {
            return (coord1.x >= num && coord1.y >= num);
        }

        public static bool operator <(Point coord1, Point coord2) {
            return (coord1.x < coord2.x && coord1.y < coord2.y);
        }

        public static bool operator <(Point coord1, int num) {
            return (coord1.x < num && coord1.y < num);
        }

        public static bool operator >(Point coord1, Point coord2) {
            return (coord1.x > coord2.x && coord1.y > coord2.y);
        }

        public static bool operator >(Point coord1, int num) {
            return (coord1.x > num && coord1.y > num);
        }

        public static Point operator +(Point coord1, Point coord2) {
            return new Point(coord1.x + coord2.x, coord1.y + coord2.y);
        }

        /// <summary>
        /// Adds the number to both axes, so (2,3) + 1 is (3,4).
        /// </summary>
        public static Point operator +(Point coord, int integer) {
            return new Point(coord.x + integer, coord.y + integer);
        }

        public static Point operator -(Point coord) {
            return new Point(-coord.x, -coord.y);
        }

        public static Point operator -(Point coord1, Point coord2) {
            return new Point(coord1.x - coord2.x, coord1.y - coord2.y);
        }

        public static Point operator -(Point coord, int integer) {
            return new Point(coord.x - integer, coord.y - integer);
        }

        /// <summary>
        /// Component-wise product, not a dot product: (2,3) * (4,5) is (8,15).
        /// </summary>
        public static Point operator *(Point coord1, Point coord2) {
            return new Point(coord1.x * coord2.x, coord1.y * coord2.y);
        }

        public static Point operator *(Point coord, int num) {
            return new Point(coord.x * num, coord.y * num);
        }
    #endregion

    #region OverridesAndInterfaceImplementations
        public override string ToString() {
            return "(" + x + ", " + y + ")";
        }
        
        public override bool Equals(object obj) {
            if(!(obj is Point)) { return false; }
            Point objCoord = (Point)obj;
            return((x == objCoord.x) && (y == objCoord.y));
        }

        public override int GetHashCode() {
            // Built only from x and y, so equal points always hash alike.
            int hash = 269;
            hash = (hash * 47) + x.GetHashCode();
            hash = (hash * 47) + y.GetHashCode();
            return hash;
        }

        public bool Equals(Point coord) {
            return this == coord;
        }

        public int x;
        public int y;
    #endregion OverridesAndInterfaceImplementations

    }
}
