/*
 * Holds one line of a pattern definition: an angle, a base point, dx and dy offsets and an array
 * of dash lengths, kept exactly as the constructor or setters give them. It does not derive from
 * DBObject or Entity, so it has no id.
 */
using GalmeZo.Geometry;

namespace GalmeZo.DatabaseServices
{
    public class PatternDefLine
    {
        private double _angle;
        private Point3d _basePoint;
        private double _dx;
        private double _dy;
        /// <summary>
        /// Stored by reference, so later changes the caller makes to the dashLen array show up
        /// here. It is null after the parameterless constructor.
        /// </summary>
        private double[] _dashLengths;

        public PatternDefLine(double ang, Point3d pnt, double dX, double dY, double[] dashLen)
        {
            _angle = ang;
            _basePoint = pnt;
            _dx = dX;
            _dy = dY;
            _dashLengths = dashLen;
        }

        public PatternDefLine() { }

        public double angle
        {
            get
            {
                return _angle;
            }
            set
            {
                _angle = value;
            }
        }

        public Point3d basePoint
        {
            get
            {
                return _basePoint;
            }
            set
            {
                _basePoint = value;
            }
        }

        public double dx
        {
            get
            {
                return _dx;
            }
            set
            {
                _dx = value;
            }
        }

        public double dy
        {
            get
            {
                return _dy;
            }
            set
            {
                _dy = value;
            }
        }

        public double[] dashLengths
        {
            get
            {
                return _dashLengths;
            }
            set
            {
                _dashLengths = value;
            }
        }
    }
}
