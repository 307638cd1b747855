/*
 * Holds a 2D point as x and y, both 0 after the parameterless constructor. It is a class, so
 * copies of a reference share one point.
 */
namespace GalmeZo.Geometry
{
    public class Point2d
    {
        private double _x;
        private double _y;

        public Point2d(double X, double Y)
        {
            _x = X;
            _y = Y;
        }

        public Point2d() { }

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
    }
}
