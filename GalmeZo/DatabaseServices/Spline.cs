/*
 * Holds a spline as a degree, fit points, control points and a knot vector, each list kept by
 * reference as passed, and samples it into points. GetInterpolatedPoints evaluates the control
 * points with de Boor's algorithm. It builds a clamped uniform knot vector when the stored one has
 * the wrong length, and it falls back to PointsAlong over the fit points when there are no control
 * points.
 */
using System;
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

        public Spline(int n, List<Point3d> fpts, List<Point3d> cpts, List<double> kv)
        {
            _nDegree = n;
            _fitPoints = fpts;
            _controlPoints = cpts;
            _knotVector = kv;
        }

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

        /// <summary>
        /// count points along the spline from its start to its end, evaluated on the B-spline of
        /// its degree, control points and knot vector; a clamped uniform knot vector stands in
        /// where the knots do not fit. A spline with fit points only gives points along them.
        /// </summary>
        public List<Point3d> GetInterpolatedPoints(int count)
        {
            List<Point3d> result = new List<Point3d>();
            List<Point3d> cpts = _controlPoints;
            // With no control points and null fit points, an empty list is sampled, so the result
            // is empty.
            if (cpts == null || cpts.Count == 0)
            {
                return PointsAlong(_fitPoints ?? new List<Point3d>(), count);
            }
            int n = cpts.Count;
            // The degree is clamped into 1..n-1. With 3 control points, a stored degree of 3 gives
            // p = 2 and a degree of 0 gives p = 1. A single control point gets p = 0 below, so
            // every sample equals that point.
            int p = Math.Max(1, Math.Min(_nDegree, n - 1));
            if (n == 1)
            {
                p = 0;
            }
            List<double> knots = _knotVector;
            // The length check uses the clamped p. With 3 control points and a stored degree of 3,
            // a 7-knot vector fails the check and is replaced.
            if (knots == null || knots.Count != n + p + 1)
            {
                knots = new List<double>();
                for (int i = 0; i < n + p + 1; i++)
                {
                    // For n = 4 and p = 2 this gives 0, 0, 0, 1, 2, 2, 2, which is p + 1 equal
                    // knots at each end.
                    knots.Add(Math.Min(Math.Max(i - p, 0), n - p));
                }
            }
            double a = knots[p], b = knots[n];
            for (int i = 0; i < count; i++)
            {
                // Samples are spaced evenly in the knot parameter, not by length. With a = 0, b =
                // 2 and count = 5, u runs 0, 0.5, 1, 1.5, 2. A count of 1 gives only u = a, and a
                // count of 0 or less gives an empty list.
                double u = count == 1 ? a : a + (b - a) * i / (count - 1);
                int k = p;
                // Capping k at n - 1 keeps u = b in the last span, so cpts[k - p + j] stays within
                // the list.
                while (k < n - 1 && u >= knots[k + 1])
                {
                    k++;
                }
                // de Boor's algorithm on the p + 1 control points that span u.
                double[,] d = new double[p + 1, 3];
                for (int j = 0; j <= p; j++)
                {
                    Point3d c = cpts[k - p + j];
                    d[j, 0] = c.x;
                    d[j, 1] = c.y;
                    d[j, 2] = c.z;
                }
                for (int r = 1; r <= p; r++)
                {
                    for (int j = p; j >= r; j--)
                    {
                        double den = knots[j + 1 + k - r] - knots[j + k - p];
                        // Repeated knots give a zero denominator. Setting alpha to 0 then keeps
                        // the earlier point instead of dividing by zero.
                        double alpha = den == 0 ? 0 : (u - knots[j + k - p]) / den;
                        for (int c = 0; c < 3; c++)
                        {
                            d[j, c] = (1 - alpha) * d[j - 1, c] + alpha * d[j, c];
                        }
                    }
                }
                result.Add(new Point3d(d[p, 0], d[p, 1], d[p, 2]));
            }
            return result;
        }

        /// <summary>
        /// count points spaced evenly by length along the polyline through pts.
        /// </summary>
        private static List<Point3d> PointsAlong(List<Point3d> pts, int count)
        {
            List<Point3d> result = new List<Point3d>();
            if (pts.Count == 0)
            {
                return result;
            }
            // at[i] is the length along the polyline from pts[0] to pts[i].
            double[] at = new double[pts.Count];
            for (int i = 1; i < pts.Count; i++)
            {
                at[i] = at[i - 1] + Math.Sqrt(Math.Pow(pts[i].x - pts[i - 1].x, 2) + Math.Pow(pts[i].y - pts[i - 1].y, 2) + Math.Pow(pts[i].z - pts[i - 1].z, 2));
            }
            double total = at[pts.Count - 1];
            int seg = 0;
            for (int i = 0; i < count; i++)
            {
                double s = count == 1 ? 0 : total * i / (count - 1);
                // Samples only increase, so seg moves forward and never resets. It stops at Count
                // - 2 so that seg + 1 remains a valid index.
                while (seg < pts.Count - 2 && s > at[seg + 1])
                {
                    seg++;
                }
                // For (0,0,0), (3,0,0), (3,4,0) with count 3, at is 0, 3, 7. The sample s = 3.5
                // lands in seg 1 with t = 0.125, giving (3, 0.5, 0).
                Point3d p0 = pts[seg], p1 = pts[Math.Min(seg + 1, pts.Count - 1)];
                double len = at[Math.Min(seg + 1, pts.Count - 1)] - at[seg];
                // A zero-length segment, or a single input point, gives t = 0, so that point is
                // repeated.
                double t = len == 0 ? 0 : (s - at[seg]) / len;
                result.Add(new Point3d(p0.x + t * (p1.x - p0.x), p0.y + t * (p1.y - p0.y), p0.z + t * (p1.z - p0.z)));
            }
            return result;
        }
    }
}
