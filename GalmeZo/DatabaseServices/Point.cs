/*
 * Holds a single point entity whose position is the vertex reference. The parameterless
 * constructor leaves vertex null.
 */
using GalmeZo.Geometry;

namespace GalmeZo.DatabaseServices
{
    public class Point : Entity
    {
        private Point3d _vertex;

        public Point(Point3d pt)
        {
            _vertex = pt;
        }

        public Point() { }

        public Point3d vertex
        {
            get
            {
                return _vertex;
            }
            set
            {
                _vertex = value;
            }
        }
    }
}
