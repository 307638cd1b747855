/*
 * Holds four doubles as two corner points, (x1, y1) and (x2, y2), and is the type of
 * Entity.Extent. Nothing orders the corners, so x1 may be greater than x2.
 */
namespace GalmeZo.DatabaseServices
{
    public class Rect
    {
        private double _x1;
        private double _y1;
        private double _x2;
        private double _y2;

        public Rect(double X1, double Y1, double X2, double Y2)
        {
            _x1 = X1;
            _y1 = Y1;
            _x2 = X2;
            _y2 = Y2;
        }

        /// <summary>
        /// Parameterless construction sets all four values to 0, a zero-size rectangle at the
        /// origin, which differs from a null Entity.Extent.
        /// </summary>
        public Rect() { }

        public double x1
        {
            get
            {
                return _x1;
            }
            set
            {
                _x1 = value;
            }
        }

        public double y1
        {
            get
            {
                return _y1;
            }
            set
            {
                _y1 = value;
            }
        }

        public double x2
        {
            get
            {
                return _x2;
            }
            set
            {
                _x2 = value;
            }
        }

        public double y2
        {
            get
            {
                return _y2;
            }
            set
            {
                _y2 = value;
            }
        }
    }
}
