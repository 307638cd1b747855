/*
 * Holds six values for an ellipse: a center, a start point, major and minor radii, and start and
 * end angles. Each is stored exactly as passed, with no check that the radii are ordered or
 * positive or that the start point lies on the curve.
 */
using GalmeZo.Geometry;

namespace GalmeZo.DatabaseServices
{
    public class Ellipse : Entity
    {
        private Point3d _center;
        /// <summary>
        /// Both points are Point3d references shared with the caller. After the parameterless
        /// constructor they are null and the numbers are 0.
        /// </summary>
        private Point3d _startPoint;
        private double _radiusMajor;
        private double _radiusMinor;
        private double _startAngle;
        private double _endAngle;

        /// <summary>
        /// R fills radiusMajor and r fills radiusMinor. The two names differ only in case, so
        /// swapping them at a call site still compiles.
        /// </summary>
        public Ellipse(Point3d cp, Point3d sPt, double R, double r, double sAng, double eAng)
        {
            _center = cp;
            _startPoint = sPt;
            _radiusMajor = R;
            _radiusMinor = r;
            _startAngle = sAng;
            _endAngle = eAng;
        }

        public Ellipse() { }

        public Point3d center
        {
            get
            {
                return _center;
            }
            set
            {
                _center = value;
            }
        }

        public Point3d startPoint
        {
            get
            {
                return _startPoint;
            }
            set
            {
                _startPoint = value;
            }
        }

        public double radiusMajor
        {
            get
            {
                return _radiusMajor;
            }
            set
            {
                _radiusMajor = value;
            }
        }

        public double radiusMinor
        {
            get
            {
                return _radiusMinor;
            }
            set
            {
                _radiusMinor = value;
            }
        }

        public double startAngle
        {
            get
            {
                return _startAngle;
            }
            set
            {
                _startAngle = value;
            }
        }

        public double endAngle
        {
            get
            {
                return _endAngle;
            }
            set
            {
                _endAngle = value;
            }
        }
    }
}
