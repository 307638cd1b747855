/*
 * A mutable 3D vector whose operators always return new instances, so a + b or ~a never changes
 * its operands; Length is built on the dot product, and the unit-vector operator on Length and
 * scaling.
 */
using System;

namespace GalmeZo.Geometry
{
    /// <summary>
    /// 3D vector. * of two vectors is the cross product, of a vector and a number the scaled
    /// vector; % is the dot product and ~ the unit vector.
    /// </summary>
    public class Vector3
    {
        private double _x;
        private double _y;
        private double _z;

        public Vector3(double X, double Y, double Z)
        {
            _x = X;
            _y = Y;
            _z = Z;
        }

        /// <summary>
        /// Reads the three components of v, so a null v throws on the first access.
        /// </summary>
        public Vector3(Vector3 v)
        {
            _x = v.X;
            _y = v.Y;
            _z = v.Z;
        }

        public double X
        {
            get
            {
                return _x;
            }
            set
            {
                _x = value;
            }
        }

        public double Y
        {
            get
            {
                return _y;
            }
            set
            {
                _y = value;
            }
        }

        public double Z
        {
            get
            {
                return _z;
            }
            set
            {
                _z = value;
            }
        }

        public double Length
        {
            get
            {
                // Square root of the dot product with itself: for (3, 4, 0), 9 + 16 + 0 = 25, so
                // the length is 5.
                return Math.Sqrt(this % this);
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3 operator *(Vector3 a, Vector3 b)
        {
            // For (1,0,0) * (0,1,0): 0*0 - 0*1 = 0, 0*0 - 1*0 = 0, 1*1 - 0*0 = 1, giving (0, 0,
            // 1).
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static Vector3 operator *(Vector3 a, double s)
        {
            return new Vector3(a.X * s, a.Y * s, a.Z * s);
        }

        public static double operator %(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        /// <summary>
        /// The unit vector; a zero vector stays as it is.
        /// </summary>
        public static Vector3 operator ~(Vector3 a)
        {
            double len = a.Length;
            // The comparison with zero is exact, so any non-zero vector is scaled, however short:
            // (3, 4, 0) has length 5 and becomes (0.6, 0.8, 0).
            return len == 0 ? new Vector3(a) : a * (1.0 / len);
        }
    }
}
