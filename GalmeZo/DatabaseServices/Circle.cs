/*
 * Holds a circle as a center point and a radius, stored as given. The parameterless constructor
 * leaves center null and radius 0.
 */
using GalmeZo.Geometry;

namespace GalmeZo.DatabaseServices
{
    public class Circle : Entity
    {
        /// <summary>
        /// A Point3d reference shared with callers, so editing the coordinates of the returned
        /// point edits the circle.
        /// </summary>
        private Point3d _center;
        private double _radius;

        public Circle(Point3d cp, double R)
        {
            _center = cp;
            _radius = R;
        }

        public Circle() { }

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
    }
}
