/*
 * Holds a 3D point as x, y and z. Because it is a class and not a struct, one instance can be held
 * by several entities at once, and editing it through any of them moves the point for all of them.
 */
namespace GalmeZo.Geometry
{
    public class Point3d
    {
        private double _x;
        private double _y;
        private double _z;

        public Point3d(double X, double Y, double Z)
        {
            _x = X;
            _y = Y;
            _z = Z;
        }

        /// <summary>
        /// All three coordinates start at 0.
        /// </summary>
        public Point3d() { }

        public double x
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

        public double y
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

        public double z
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
    }
}
