/*
 * Holds an arc as a center, a radius and start and end angles, set together by the four-argument
 * constructor or one at a time through the properties. Nothing is checked, so any radius or pair
 * of angles is kept as given.
 */
using GalmeZo.Geometry;

namespace GalmeZo.DatabaseServices
{
    public class Arc : Entity
    {
        /// <summary>
        /// Point3d is a class, so center hands out the stored instance and changing its coordinates
        /// moves this arc. After the parameterless constructor it is null.
        /// </summary>
        private Point3d _center;
        private double _radius;
        private double _startAngle;
        private double _endAngle;

        public Arc(Point3d cp, double R, double sAng, double eAng)
        {
            _center = cp;
            _radius = R;
            _startAngle = sAng;
            _endAngle = eAng;
        }

        public Arc() { }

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

        public double radius
        {
            get
            {
                return _radius;
            }
            set
            {
                _radius = value;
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
