/*
 * Holds an ordered list of 3D points. Unlike Polyline it has no closed flag, no bulge and no add
 * method, and the parameterless constructor leaves points null.
 */
using System.Collections.Generic;
using GalmeZo.Geometry;

namespace GalmeZo.DatabaseServices
{
    public class Polyline3D : Entity
    {
        private List<Point3d> _points;

        public Polyline3D(List<Point3d> pts)
        {
            _points = pts;
        }

        public Polyline3D() { }

        public List<Point3d> points
        {
            get
            {
                return _points;
            }
            set
            {
                _points = value;
            }
        }
    }
}
