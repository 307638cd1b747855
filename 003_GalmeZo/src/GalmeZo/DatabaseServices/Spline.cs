using System.Collections.Generic;
using GalmeZo.Geometry;

namespace GalmeZo.DatabaseServices
{
    public class Spline : Entity
    {
        private List<Point3d> _fitPoints;
        private List<Point3d> _controlPoints;
        private List<double> _knotVector;
        private int _nDegree;

        /// <summary>
        /// Degree, fit points, control points and knots are stored as given. Nothing checks that
        /// knot count equals control points plus degree plus one, for example 4 control points at
        /// degree 3 need 8 knots.
        /// </summary>
        public Spline(int n, List<Point3d> fpts, List<Point3d> cpts, List<double> kv)
        {
            _nDegree = n;
            _fitPoints = fpts;
            _controlPoints = cpts;
            _knotVector = kv;
        }

        /// <summary>
        /// All three lists are null and the degree is 0.
        /// </summary>
        public Spline() { }

        public List<Point3d> fitPoints
        {
            get
            {
                return _fitPoints;
            }
            set
            {
                _fitPoints = value;
            }
        }

        public List<Point3d> controlPoints
        {
            get
            {
                return _controlPoints;
            }
            set
            {
                _controlPoints = value;
            }
        }

        public List<double> knotVector
        {
            get
            {
                return _knotVector;
            }
            set
            {
                _knotVector = value;
            }
        }

        public int nDegree
        {
            get
            {
                return _nDegree;
            }
            set
            {
                _nDegree = value;
            }
        }
    }
}
