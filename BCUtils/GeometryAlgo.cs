/*
 * Turns loose drawing entities into closed polygons, built on a set of low-level 2D helpers. The
 * helpers compare points within g_precision, project points onto segments, convert bulges to arcs
 * and back, intersect lines, arcs and circles, and test point-in-polygon and ring orientation.
 * CleanDuplicates erases lines and polylines whose end points coincide with those of another
 * selected one. ConvToPolygon cuts lines and polylines where a vertex of one touches another and
 * walks the pieces into loops. GetPolygonAroundPoint does the same for lines, arcs, circles,
 * splines and block contents, then keeps the loop around a given point and the loops inside it.
 * All of them share g_precision (which only ever shrinks), idGen for ids of built pieces, and
 * isPolygonTopoClean, which PolygonTopoClean sets around its call so that the cut pieces are
 * written out instead of traced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalmeZo;
using GalmeZo.Runtime;
using GalmeZo.EditorInput;
using GalmeZo.DatabaseServices;
using GalmeZo.ApplicationServices;
using GalmeZo.Geometry;

namespace BCUtils
{
    /// <summary>
    /// Geometry algorithms code library and commands.
    /// </summary>

    public class GeometryAlgo
    {
        /// <summary>
        /// Plain 2D point used by the line, projection and polyline-distance helpers.
        /// </summary>
        protected struct PointD
        {
            public double X;
            public double Y;
            public PointD(double x, double y) { X = x; Y = y; }
        }

        /// <summary>
        /// Source of synthetic ids for pieces built in memory. Starting high keeps them apart from
        /// the ids of real drawing entities.
        /// </summary>
        protected int idGen = 10000000;

        /// <summary>
        /// Coordinate tolerance for all point comparisons. AddLineToList and ClassifyObject shrink
        /// it to 0.3 times any line shorter than 0.1, and that change lasts for the lifetime of
        /// this instance.
        /// </summary>
        protected double g_precision = 0.1;                               /// Precison of comparing 2 points.

        /// <summary>
        /// Converts a SybeBex.net Vertex2d structure to a PointD which represents a 2D point.
        /// </summary>
        /// <param name="vx"></param>
        /// <returns></returns>
        protected PointD VxToPointD(Vertex2d vx)
        {
            // The bulge is dropped, so anything that takes the result treats the segment starting
            // here as straight.
            return new PointD(vx.x, vx.y);
        }

        /// <summary>
        /// Converts a SybeBex.net Vertex2d structure to a Point3d structure which represents a 3D point.
        /// </summary>
        /// <param name="vx"></param>
        /// <returns></returns>
        protected Point3d VxToPoint3d(Vertex2d vx)
        {
            // Drops the bulge and places the point at z = 0.
            return new Point3d(vx.x, vx.y, 0);
        }

        /// <summary>
        /// Converts a Point3d structure to a Vertex2d structure.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        protected Vertex2d Point3dToVx(Point3d p)
        {
            // The third Vertex2d argument is the bulge, as ReversePolyVertices shows, so the
            // result is a straight-segment vertex and the z value is lost.
            return new Vertex2d(p.x, p.y, 0);
        }

        /// <summary>
        /// Copies the vertex positions of poly in order into a new array, without bulges, so
        /// isPointOnPolyline and closestPointOnPolyline see every segment as a straight chord. A
        /// closed polyline gains no closing point here; only the vertices actually stored are
        /// copied.
        /// </summary>
        protected PointD[] ToPointDArray(Polyline poly)
        {
            PointD[] res = new PointD[poly.vertices.Count()];

            for (int i = 0; i < poly.vertices.Count(); i++)
            {
                res[i] = VxToPointD(poly.vertices[i]);
            }

            return res;
        }

        /// <summary>
        /// Points match when each axis differs by less than prec (a square box, not a circle). For
        /// example, (0,0) and (0.09,0.09) match with prec 0.1.
        /// </summary>
        protected bool PointsMatch(PointD p1, PointD p2, double prec)
        {
            return (Math.Abs(p1.X - p2.X) < prec) && (Math.Abs(p1.Y - p2.Y) < prec);
        }

        /// <summary>
        /// Same square-box test as the PointD overload. The z value is ignored, so points that
        /// differ only in height match.
        /// </summary>
        protected bool PointsMatch(Point3d p1, Point3d p2, double prec)
        {
            return (Math.Abs(p1.x - p2.x) < prec) && (Math.Abs(p1.y - p2.y) < prec);
        }

        /// <summary>
        /// Same square-box test for vertices; bulges play no part.
        /// </summary>
        protected bool PointsMatch(Vertex2d p1, Vertex2d p2, double prec)
        {
            return (Math.Abs(p1.x - p2.x) < prec) && (Math.Abs(p1.y - p2.y) < prec);
        }

        /// <summary>
        /// Checks if 2D point is on polyline.
        /// </summary>
        /// <param name="pa"></param>
        /// <param name="pt"></param>
        /// <param name="prec"></param>
        /// <returns></returns>
        protected bool isPointOnPolyline(PointD[] pa, PointD pt, double prec)
        {
            // Each consecutive pair is tested as a segment, so n points give n − 1 segments and
            // there is no closing edge from the last point back to the first. An array of fewer
            // than two points returns false.
            for (int i = 0; i < pa.Length - 1; i++)
            {
                if (isPointOnLine(pt, pa[i], pa[i + 1], prec))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check if 2D point is on line.
        /// </summary>
        /// <param name="pt"></param>
        /// 
        protected bool isPointOnLine(PointD pt, PointD p1, PointD p2, double prec)
        {
            // Combines an end-point box test, a cross-product distance bound and two dot-product
            // range tests. All of them use the same prec, although only the first is measured in
            // plain length units.
            Vector3 v0 = new Vector3(pt.X, pt.Y, 0.0);
            Vector3 v1 = new Vector3(p1.X, p1.Y, 0.0);
            Vector3 v2 = new Vector3(p2.X, p2.Y, 0.0);

            // End points are accepted first because the dot-product test below rejects any point
            // whose projection falls at or just past p1, which would otherwise lose a touch right
            // at the start of the segment.
            if (PointsMatch(pt, p1, prec) || PointsMatch(pt, p2, prec))
            {
                return true;
            }

            // Here * is the cross product. Its length equals the distance from the line times the
            // segment length, so the tolerance scales with segment length.
            Vector3 crp = (v0 - v1) * (v1 - v2);

            // For example, on a segment of length 10 a point 0.005 off the line gives a cross
            // length of 0.05 and passes with prec 0.1, while a point 0.02 off gives 0.2 and fails.
            if (crp.Length > prec)
            {
                return false;
            }

            // A value below prec means pt projects behind p1, onto it, or within a band just past
            // it whose width is prec divided by the segment length.
            if (((v0 - v1) % (v2 - v1)) < prec)
                return false;

            // A positive dot product of pt − p2 with the direction p1→p2 means pt lies past p2.
            // For p1 = (0,0), p2 = (10,0) and pt = (5,0.005), the two dot products are 50 and −50,
            // so pt is on the segment.
            if (((v0 - v2) % (v2 - v1)) > prec)
                return false;

            return true;
        }

        /// <summary>
        /// Sets the point on polyline closest to the reference one.
        /// </summary>
        /// <param name="pts"></param>
        /// <param name="p"></param>
        /// <param name="pOut"></param>
        /// <param name="idx"></param>
        /// <param name="t"></param>
        protected void closestPointOnPolyline(PointD[] pts, PointD p, out PointD pOut, out int idx, out double t)
        {
            PointD cp;
            double tVal = 1000.0;
            double best = double.MaxValue;

            // These are the defaults when no segment qualifies, either because there are fewer
            // than two points or because p projects outside every segment. Callers then see idx −1
            // and t 0.
            pOut.X = 0.0;
            pOut.Y = 0.0;
            idx = -1;
            t = 0.0;

            for (int i = 0; i < pts.Length - 1; i++)
            {
                closestPointOnLine(p, pts[i], pts[i + 1], out cp, out tVal, 0.0);
                double dist = (cp.X - p.X) * (cp.X - p.X) + (cp.Y - p.Y) * (cp.Y - p.Y);
                // Only segments whose unclamped t lies in [0, 1] count, so p must project
                // perpendicularly onto the segment, and a NaN t from a zero-length segment fails
                // both tests. The squared distance avoids a square root. Because the comparison is
                // strict, the earlier segment wins a tie, so a point exactly on the vertex shared
                // by segments i and i + 1 comes back as idx i with t 1.
                if (tVal >= 0.0 && tVal <= 1.0 && dist < best)
                {
                    pOut = cp;
                    t = tVal;
                    idx = i;
                    best = dist;
                }
            }
        }

        /// <summary>
        /// Sets a point on line closest to the reference one.
        /// </summary>
        /// <param name="p_"></param>
        /// <param name="p1_"></param>
        /// <param name="p2_"></param>
        /// <param name="pOut"></param>
        protected void closestPointOnLine(PointD p_, PointD p1_, PointD p2_, out PointD pOut, out double t, double prec)
        {
            // The points are lifted into Vector3 so that its dot product (%) and vector arithmetic
            // can be used, with z fixed at 0.
            Vector3 p = new Vector3(p_.X, p_.Y, 0.0);
            Vector3 p1 = new Vector3(p1_.X, p1_.Y, 0.0);
            Vector3 p2 = new Vector3(p2_.X, p2_.Y, 0.0);

            Vector3 ap = p - p1;
            Vector3 ab = p2 - p1;

            // With % as the dot product, t is the projection parameter, 0 at p1 and 1 at p2. The
            // output point is clamped to the segment but t is not. A zero-length segment gives
            // 0/0, so t becomes NaN.
            t = (ap % ab) / (ab % ab);

            // Before p1 the output point is p1 itself, while t keeps its negative value for the
            // caller to inspect.
            if (t <= 0.0)
            {
                pOut = new PointD(p1.X, p1.Y);
                return;
            }

            // Past p2 the output point is p2, and t stays above 1.
            if (t >= 1.0)
            {
                pOut = new PointD(p2.X, p2.Y);
                return;
            }

            // This is the interior case. For example, p1 = (0,0), p2 = (4,0) and p = (1,3) give t
            // = 4 / 16 = 0.25 and the output point (1,0).
            Vector3 ppt = p1 + ab * t;

            pOut = new PointD(ppt.X, ppt.Y);
        }

        /// <summary>
        /// Converts a polyline of vertices with bulges to a polyline of vertices without bulges.
        /// </summary>


        protected List<Vertex2d> SegmentizePolyArc(List<Vertex2d> poly)
        {
            // Builds a new list in which straight vertices are copied over as they are, and each
            // bulged vertex is replaced by 10 points sampled along its arc, starting at the vertex
            // itself. The far end of each arc is not added, since it is the next vertex, so the
            // result is a chain of straight chords with every bulge 0.
            List<Vertex2d> res = new List<Vertex2d>();
            {
                for (int i = 0; i < poly.Count; i++)
                {
                    double bulge = poly[i].bulge;
                    // Only a bulge of exactly 0 counts as straight.
                    if (bulge == 0.0)
                    {
                        res.Add(poly[i]);
                        continue;
                    }

                    Vertex2d center = new Vertex2d();
                    double radius = 0.0;
                    double sAng = 0.0;
                    double eAng = 0.0;
                    Vertex2d p1 = poly[i];
                    // The arc of the last vertex ends at the first vertex, so the list is treated
                    // as a closed ring. A bulge on the last vertex of an open chain still produces
                    // an arc back to the start.
                    Vertex2d p2 = (i < poly.Count - 1) ? new Vertex2d(poly[i + 1].x, poly[i + 1].y, 0) : new Vertex2d(poly[0].x, poly[0].y, 0);
                    // BulgeToArc returns the centre, the radius and the start and end angles in
                    // degrees. It needs a non-zero bulge, which the check above guarantees.
                    BulgeToArc(bulge, p1, p2, ref center, ref radius, ref sAng, ref eAng);

                    // Positive bulges sweep counter-clockwise from p1 and negative ones sweep
                    // clockwise.
                    double sign = (bulge >= 0.0) ? 1.0 : -1.0;

                    // BulgeToArc already swapped the endpoints for negative bulges. Swapping the
                    // angles back and sweeping with a negative sign makes the points run from p1
                    // toward p2.
                    if (sign < 0.0)
                    {
                        double tVal = sAng;
                        sAng = eAng;
                        eAng = tVal;
                    }

                    // Makes the sweep non-negative in the chosen direction, adding a full turn
                    // where needed: eAng ≥ sAng for counter-clockwise and sAng ≥ eAng for
                    // clockwise.
                    if (sign >= 0.0)
                    {
                        if (eAng < sAng)
                            eAng += 360.0;
                    }
                    else
                    if (sAng < eAng)
                        sAng += 360.0;

                    // arcLen holds the sweep in radians, not a length; the loop below takes j/10
                    // of it.
                    double arcLen = Math.Abs(eAng - sAng) * Math.PI / 180.0;
                    double startAng = sAng * Math.PI / 180.0;

                    // The angle steps j/10 of the sweep. For example, a 90 degree arc gets points
                    // at 0, 9, …, 81 degrees from its start.
                    for (int j = 0; j < 10; j++)
                    {
                        Vertex2d npt = new Vertex2d();
                        // With sign −1 the angle decreases from startAng, so the samples still
                        // begin at p1. For bulge 1 over the chord (0,0)–(2,0), with centre (1,0)
                        // and radius 1, the samples start at 180 degrees and step 18 degrees, the
                        // last one at 342.
                        npt.x = center.x + radius * Math.Cos(startAng + sign * j / 10.0 * arcLen);
                        npt.y = center.y + radius * Math.Sin(startAng + sign * j / 10.0 * arcLen);
                        npt.bulge = 0.0;
                        res.Add(npt);
                    }
                }

            }
            return res;
        }

        /// <summary>
        /// Checks if 2d point is inside polygon.
        /// </summary>
        protected bool isPointInsidePolygon(Vertex2d point, Vertex2d[] poly)
        {
            // Bulged edges are first replaced by 10 chords each, so a point near an arc is judged
            // against that chord approximation of the arc.
            List<Vertex2d> polyNoArcs = SegmentizePolyArc(poly.ToList());

            int i, j;
            int npol = polyNoArcs.Count;
            bool c = false;
            // This is even-odd ray casting toward +x. j trails i and starts at the last vertex, so
            // the closing edge from the last vertex back to the first is always tested. For the
            // square (0,0), (10,0), (10,10), (0,10) and the point (5,5), only the edge at x = 10
            // lies to the right, giving one toggle and true.
            for (i = 0, j = npol - 1; i < npol; j = i++)
            {
                // The half-open y comparison counts a vertex lying on the ray once, and the
                // division is only reached when the two y values differ.
                if (((polyNoArcs[i].y >= point.y) != (polyNoArcs[j].y >= point.y)) &&
                      (point.x <= (polyNoArcs[j].x - polyNoArcs[i].x) * (point.y - polyNoArcs[i].y) / (polyNoArcs[j].y - polyNoArcs[i].y) + polyNoArcs[i].x))
                    c = !c;
            }
            // An empty polygon returns false, and a repeated closing vertex adds an edge with two
            // equal y values that never toggles. Boundary points go either way: for the square
            // above, (0,5) on the left edge tests outside and (10,5) on the right edge tests
            // inside.
            return c;
        }


        /// <summary>
        /// Checks if 2d point is inside circle.
        /// </summary>
        protected bool isPointInsideCircle(Vertex2d point, Vertex2d center, double radius)
        {
            bool res = false;

            Vector3 vp = new Vector3(point.x - center.x, point.y - center.y, 0);

            // The comparison is strict, so a point exactly on the circle counts as outside.
            res = (vp.Length < radius);

            return res;
        }

        protected enum SegmType
        {
            LineSegm,
            ArcSegm,
            SplineSegm
        }

        /// <summary>
        /// Describes a position on a polyline. idx is the segment running from vertex idx to vertex
        /// idx + 1, tVal is the parameter along it (0 at its start, 1 at its end), and vx is the
        /// touching point. ConvToPolygon sorts these by idx and then tVal before slicing.
        /// </summary>
        protected struct SegmentPoint
        {
            public int idx;
            public Vertex2d vx;
            public double tVal;
        }

        /// <summary>
        /// Describes an intersection hit on a line, arc or circle piece. vx is the hit point. tVal
        /// is a line parameter for line pieces and a polar angle in degrees about the centre for
        /// arc and circle pieces, and GetPolygonAroundPoint sorts by it when cutting.
        /// </summary>
        protected struct EntitySegment
        {
            public Vertex2d vx;
            public double tVal;
            public SegmType stype;
        }

        /// <summary>
        /// Column and row of a cell in the square grid that is used to find neighbouring pieces
        /// while loops are traced.
        /// </summary>
        private class XYIndex
        {
            public int x;
            public int y;
            public XYIndex(int X, int Y)
            {
                x = X;
                y = Y;
            }
        }

        /// <summary>
        /// Checks polyline - polyline intersection points.
        /// </summary>
        /// <param name="poly1"></param>
        /// <param name="poly2"></param>
        /// <param name="sgmArr"></param>
        /// <returns></returns>
        protected bool checkIntersection_old(Polyline poly1, Polyline poly2, out List<SegmentPoint> sgmArr)
        {
            sgmArr = new List<SegmentPoint>();

            GeometryAlgo.SegmentPoint sp1 = new GeometryAlgo.SegmentPoint() { idx = -1, vx = new Vertex2d(0, 0, 0), tVal = -1.0 };
            GeometryAlgo.SegmentPoint sp2 = new GeometryAlgo.SegmentPoint() { idx = -1, vx = new Vertex2d(0, 0, 0), tVal = -1.0 };

            List<Polyline> polys = new List<Polyline>();

            // Only the two end vertices of poly2 are tested, each against the whole of poly1. Both
            // polylines need at least one vertex.
            Vertex2d vb0 = poly2.vertices[0];
            Vertex2d vb1 = poly2.vertices[poly2.vertices.Count() - 1];

            PointD pb0 = VxToPointD(vb0);
            PointD pb1 = VxToPointD(vb1);

            Vertex2d va0 = poly1.vertices[0];
            Vertex2d va1 = poly1.vertices[poly1.vertices.Count() - 1];

            PointD pa0 = VxToPointD(va0);
            PointD pa1 = VxToPointD(va1);

            int sz1 = poly1.vertices.Count();
            int sz2 = poly2.vertices.Count();

            bool found = false;

            PointD cp;
            // A hit is kept only when it is not at either end of poly1, so a joint where the two
            // polylines meet end to end adds no cut.
            if (isPointOnPolyline(ToPointDArray(poly1), pb0, g_precision))
            {
                closestPointOnPolyline(ToPointDArray(poly1), pb0, out cp, out sp1.idx, out sp1.tVal);

                if (!PointsMatch(pb0, pa0, 0.1) && !PointsMatch(pb0, pa1, g_precision))
                {
                    // A hit reported at the end of segment idx is moved to the start of segment
                    // idx + 1, so the same vertex never gets two different keys.
                    if (sp1.tVal == 1)
                    {
                        sp1.tVal = 0.0;
                        sp1.idx = sp1.idx + 1;
                    }
                    sp1.vx = vb0;

                    sgmArr.Add(sp1);
                    found = true;
                }
            }
            if (isPointOnPolyline(ToPointDArray(poly1), pb1, g_precision))
            {
                closestPointOnPolyline(ToPointDArray(poly1), pb1, out cp, out sp2.idx, out sp2.tVal);
                if (!PointsMatch(pb1, pa0, g_precision) && !PointsMatch(pb1, pa1, g_precision))
                {
                    if (sp2.tVal == 1)
                    {
                        sp2.tVal = 0.0;
                        sp2.idx = sp2.idx + 1;
                    }
                    sp2.vx = vb1;

                    sgmArr.Add(sp2);
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Reports where the vertices of poly2 touch poly1 away from poly1's own ends. A touch at t
        /// = 1 is stored as t = 0 on the next segment, so each vertex has a single key.
        /// </summary>
        protected bool checkIntersection(Polyline poly1, Polyline poly2, out List<SegmentPoint> sgmArr)
        {
            // The list starts empty, and the method returns true exactly when at least one entry
            // is added.
            sgmArr = new List<SegmentPoint>();

            // SegmentPoint is a struct, so each Add below stores a copy, and reusing sp1 for the
            // next vertex cannot change entries already in sgmArr.
            GeometryAlgo.SegmentPoint sp1 = new GeometryAlgo.SegmentPoint() { idx = -1, vx = new Vertex2d(0, 0, 0), tVal = -1.0 };

            // These are poly1's first and last vertices, so poly1 must have at least one vertex.
            // For a closed polyline whose closing vertex has been appended, both are the same
            // point.
            Vertex2d va0 = poly1.vertices[0];
            Vertex2d va1 = poly1.vertices[poly1.vertices.Count() - 1];
            PointD pa0 = VxToPointD(va0);
            PointD pa1 = VxToPointD(va1);
            int sz1 = poly1.vertices.Count();
            int sz2 = poly2.vertices.Count();
            bool found = false;

            PointD cp;
            // Every vertex of poly2 is tested, not only its ends, so a corner of poly2 resting on
            // poly1 also cuts poly1. A crossing where neither polyline has a vertex is not
            // reported.
            for (int i = 0; i < sz2; i++)
            {
                Vertex2d vb = poly2.vertices[i];
                PointD pb = VxToPointD(vb);

                // The on-line test uses g_precision both as a corner box and as the cross-product
                // bound, so the accepted distance from a segment shrinks as the poly1 segment gets
                // longer.
                if (isPointOnPolyline(ToPointDArray(poly1), pb, g_precision))
                {
                    closestPointOnPolyline(ToPointDArray(poly1), pb, out cp, out sp1.idx, out sp1.tVal);

                    if (!PointsMatch(pb, pa0, g_precision) && !PointsMatch(pb, pa1, g_precision))
                    {
                        // For poly1 (0,0), (10,0), (20,0) and a vertex at (10,0), the projection
                        // gives idx 0 and t 1 because the earlier segment wins the tie. This step
                        // turns it into idx 1 and t 0.
                        if (sp1.tVal == 1)
                        {
                            sp1.tVal = 0.0;
                            sp1.idx = sp1.idx + 1;
                        }
                        // The stored point is poly2's own vertex rather than the projection cp, so
                        // the cut lands exactly on the other entity's vertex.
                        sp1.vx = vb;

                        sgmArr.Add(sp1);
                        found = true;
                    }
                }

            }
            return found;
        }

        /// <summary>
        /// Standard parametric test for two segments. t belongs to p0→p1 and s to p2→p3, and each
        /// may run past its segment's ends by the distance prec. Parallel segments give a zero
        /// denominator, so s and t become infinite or NaN and the test fails.
        /// </summary>
        protected bool getLineToLineIntersection(Point3d p0, Point3d p1, Point3d p2, Point3d p3, ref double t, ref Vertex2d pOut, double prec)
        {
            double s1_x, s1_y, s2_x, s2_y;
            // s1 is the direction of the first segment, s2 the direction of the second, and s02
            // the offset from p2 to p0. Both parameters share the denominator s1 × s2, the 2D
            // cross product.
            s1_x = p1.x - p0.x; s1_y = p1.y - p0.y;
            s2_x = p3.x - p2.x;
            s2_y = p3.y - p2.y;

            double s, s02_x, s02_y;

            s02_x = p0.x - p2.x;
            s02_y = p0.y - p2.y;

            // For p0 = (0,0), p1 = (2,0), p2 = (1,−1) and p3 = (1,1), the denominator is 4, s =
            // 0.5 and t = 0.5, which gives the point (1,0).
            s = (-s1_y * s02_x + s1_x * s02_y) / (-s2_x * s1_y + s1_x * s2_y);
            t = (s2_x * s02_y - s2_y * s02_x) / (-s2_x * s1_y + s1_x * s2_y);

            // The distance tolerance is turned into parameter units by dividing by each segment's
            // length, so with prec 0.1 a segment of length 10 gets 0.01. A touch slightly short of
            // an end therefore still counts.
            double sPrec = prec / Math.Sqrt(s2_x * s2_x + s2_y * s2_y);
            double tPrec = prec / Math.Sqrt(s1_x * s1_x + s1_y * s1_y);
            if (s >= -sPrec && s <= 1.0 + sPrec && t >= -tPrec && t <= 1.0 + tPrec)
            {
                // Collision detected
                pOut.x = p0.x + (t * s1_x);
                // The point is placed along the first segment at t. checkLineIntersection stores
                // that t as the hit's tVal.
                pOut.y = p0.y + (t * s1_y);

                return true;
            }

            return false; // No collision
        }

        /// <summary>
        /// Angles are in degrees. Values outside ±720 are reset to 0, and a ±360 shift lines the
        /// point's angle up with the arc span before the inclusive range test. prec is 0.1 times
        /// g_precision, in degrees.
        /// </summary>
        protected bool isPointOnArc(PointD pt, Point3d c, double sAng, double eAng)
        {
            // With the default g_precision of 0.1 this is 0.01 degrees.
            double prec = g_precision * 0.1;
            // Math.Atan2 returns a value in (−π, π], so pAng starts in (−180, 180].
            double pAng = Math.Atan2(pt.Y - c.y, pt.X - c.x) * 180.0 / Math.PI;

            double start = sAng;
            double end = eAng;

            if (start < -720.0 || start > 720.0)
                start = 0.0;
            if (end < -720.0 || end > 720.0)
                end = 0.0;
            if (pAng < -720.0 || pAng > 720.0)
                pAng = 0.0;

            // Lifts start, end and pAng above −360; values above 360 are left as they are.
            while (start < -360.0)
            {
                start += 360.0;
            }

            while (end < -360.0)
            {
                end += 360.0;
            }

            while (pAng < -360.0)
                pAng += 360.0;

            // Moves pAng up a turn when it lies a full turn below either end. For the arc from 300
            // to 420 and a point at −30 degrees, 420 ≥ 330 holds, so pAng becomes 330 and falls
            // inside the span.
            if (start + prec >= 360.00 + pAng || end + prec >= 360.00 + pAng)
            {
                pAng += 360.00;
            }
            else if ((pAng + prec >= 360.00 + start) || (pAng + prec >= 360.00 + end))
            {
                // This is the mirror case: a pAng that lies a full turn above either end is moved
                // down by 360.
                pAng -= 360.00;
            }


            // An arc whose end angle lies below its start angle is made to end past its start.
            if (end < start)
            {
                end += 360.00;
            }

            // The tolerance widens both ends, so a point exactly at the start or end angle counts
            // as on the arc.
            if ((pAng + prec) > start && (pAng - prec) < end)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Intersects the segment p0→p1 with the arc's circle by solving |O + tD|² = r². t holds
        /// the line parameters of hits that lie both on the segment and within the arc's span.
        /// </summary>
        protected bool getLineToArcIntersection(Point3d p0, Point3d p1, Arc arc, ref List<Point3d> iPt, ref List<double> t)
        {
            // Only the centre, radius and the two angles of the arc are read. The span matters
            // only for the final on-arc filter.
            Point3d c = arc.center;
            double r = arc.radius;
            double sAng = arc.startAngle;
            double eAng = arc.endAngle;

            // Compute the intersection of the ray and the circle
            Vector3 L1 = new Vector3(p0.x, p0.y, 0.0);
            Vector3 C = new Vector3(c.x, c.y, 0.0);
            Vector3 O = L1 - C;                         // Vector from Circle origin to line origin
            Vector3 D = new Vector3(p1.x - p0.x, p1.y - p0.y, 0.0);     // Ray direction

            // Compute possible results
            double A = D % D;
            // Substituting P = p0 + tD into |P − c|² = r² gives A t² + 2B t + Cr = 0 with these
            // coefficients, so the roots are (−B ± √(B² − A·Cr)) / A.
            double B = O % D;
            double Cr = (O % O) - (r * r);

            // Compute the discriminant
            double d = (B * B) - (A * Cr);

            // Does the result exist?
            if (d < 0.0)
            {
                // No intersection
                if (d < -0.0001)
                    return false;
                else
                    d = 0.0;
            }

            // A discriminant between −0.0001 and 0 was set to 0 above, so a near-tangent line
            // yields one point found twice, with t1 = t2. Both copies are added below, and the
            // line splitter keeps only one because their tVal values are equal.
            d = Math.Sqrt(d);

            // A is the squared length of the segment, so p0 and p1 must differ.
            A = 1.0 / A;

            // t1 ≤ t2, so t1 is the hit nearer p0. For p0 = (−2,0), p1 = (2,0) and the unit circle
            // at the origin, A = 16, B = −8, Cr = 3 and d = 4. This gives t1 = 0.25 at (−1,0) and
            // t2 = 0.75 at (1,0).
            double t1 = (-B - d) * A;
            double t2 = (-B + d) * A;

            PointD intP1 = new PointD((L1 + D * t1).X, (L1 + D * t1).Y);
            PointD intP2 = new PointD((L1 + D * t2).X, (L1 + D * t2).Y);

            PointD P0 = new PointD(p0.x, p0.y);
            PointD P1 = new PointD(p1.x, p1.y);

            bool found = false;

            // The segment test uses isPointOnLine with g_precision rather than the t range, so a
            // hit slightly past an end can be accepted with t a little outside [0, 1].
            if (isPointOnLine(intP1, P0, P1, g_precision) && isPointOnArc(intP1, c, sAng, eAng))
            {
                iPt.Add(new Point3d(intP1.X, intP1.Y, 0.0));
                t.Add(t1);
                found = true;
            }

            if (isPointOnLine(intP2, P0, P1, g_precision) && isPointOnArc(intP2, c, sAng, eAng))
            {
                iPt.Add(new Point3d(intP2.X, intP2.Y, 0.0));
                t.Add(t2);
                found = true;
            }

            return found;
        }

        /// <summary>
        /// Same solution as getLineToArcIntersection, but t receives each hit's polar angle about
        /// the arc centre in degrees, (-180, 180]. The arc splitter expects this.
        /// </summary>
        protected bool getArcToLineIntersection(Arc arc, Point3d p0, Point3d p1, ref List<Point3d> iPt, ref List<double> t)
        {
            // Solves the same quadratic as getLineToArcIntersection; only what goes into t
            // differs.
            Point3d c = arc.center;
            double r = arc.radius;
            double sAng = arc.startAngle;
            double eAng = arc.endAngle;

            // Compute the intersection of the ray and the circle
            Vector3 L1 = new Vector3(p0.x, p0.y, 0.0);
            Vector3 C = new Vector3(c.x, c.y, 0.0);
            Vector3 O = L1 - C;                         // Vector from Circle origin to line origin
            Vector3 D = new Vector3(p1.x - p0.x, p1.y - p0.y, 0.0);     // Ray direction

            // Compute possible results
            double A = D % D;
            double B = O % D;
            double Cr = (O % O) - (r * r);

            // Compute the discriminant
            double d = (B * B) - (A * Cr);

            // Does the result exist?
            if (d < 0.0)
            {
                // No intersection
                if (d < -0.0001)
                    return false;
                else
                    d = 0.0;
            }

            d = Math.Sqrt(d);

            A = 1.0 / A;

            // t1 and t2 are line parameters here as well, but they serve only to place the two
            // candidate points.
            double t1 = (-B - d) * A;
            double t2 = (-B + d) * A;

            PointD intP1 = new PointD((L1 + D * t1).X, (L1 + D * t1).Y);
            PointD intP2 = new PointD((L1 + D * t2).X, (L1 + D * t2).Y);

            PointD P0 = new PointD(p0.x, p0.y);
            PointD P1 = new PointD(p1.x, p1.y);

            bool found = false;

            if (isPointOnLine(intP1, P0, P1, g_precision) && isPointOnArc(intP1, c, sAng, eAng))
            {
                iPt.Add(new Point3d(intP1.X, intP1.Y, 0.0));
                // The recorded value is the hit's angle about the centre in degrees, in (−180,
                // 180]. It can differ by 360 from the arc's own angle range, and the arc splitter
                // shifts it into range.
                double d1 = Math.Atan2(intP1.Y - C.Y, intP1.X - C.X);
                t.Add(d1 * 180.0 / Math.PI);
                found = true;
            }

            if (isPointOnLine(intP2, P0, P1, g_precision) && isPointOnArc(intP2, c, sAng, eAng))
            {
                iPt.Add(new Point3d(intP2.X, intP2.Y, 0.0));
                double d2 = Math.Atan2(intP2.Y - C.Y, intP2.X - C.X);
                t.Add(d2 * 180.0 / Math.PI);
                found = true;
            }

            return found;
        }

        /// <summary>
        /// Circle-circle intersection filtered to both arc spans. t receives polar angles about
        /// arc1's centre in degrees.
        /// </summary>
        protected bool getArcToArcIntersection(Arc arc1, Arc arc2, ref List<Point3d> iPt, ref List<double> t)
        {
            Point3d c1 = arc1.center;
            double r1 = arc1.radius;
            Point3d c2 = arc2.center;
            double r2 = arc2.radius;

            double sAng1 = arc1.startAngle;
            double eAng1 = arc1.endAngle;
            double sAng2 = arc2.startAngle;
            double eAng2 = arc2.endAngle;

            Vector3 pC1 = new Vector3(c1.x, c1.y, 0.0);
            Vector3 pC2 = new Vector3(c2.x, c2.y, 0.0);

            // p runs from c1 to c2. d2 is the squared centre distance, compared below with squared
            // sums and differences of the radii so that no square root is needed for the
            // rejections.
            Vector3 p = pC2 - pC1;
            double d2 = p.Length * p.Length;

            // Identical concentric circles would share every point, so they are reported as having
            // none.
            if (d2 == 0 && r1 == r2)
            {
                // No intersection
                return false;
            }

            // The circles are too far apart to meet.
            if (d2 > (r1 + r2) * (r1 + r2))
            {
                // No intersection
                return false;
            }

            // One circle lies strictly inside the other. Concentric circles of different radii
            // also end here.
            if (d2 < Math.Abs(r1 - r2) * Math.Abs(r1 - r2))
            {
                // No intersection
                return false;
            }

            // Only exact outer tangency takes this branch, since it is an equality test on
            // doubles. Inner tangency goes on to the two-point branch, where k is 0 and the same
            // point is computed twice.
            if (d2 == (r1 + r2) * (r1 + r2))
            {
                // One point found            
                Vector3 tP = p * (r1 / (r1 + r2)) + pC1;
                // The tangent point lies on the centre line at r1 / (r1 + r2) of the way from c1.
                // For radii 2 and 3 with centres 5 apart, it is 2 units from c1.
                PointD tangP1 = new PointD(tP.X, tP.Y);
                PointD tangP2 = new PointD(9.99999990e7, 9.99999990e7);

                if (!isPointOnArc(tangP1, c1, sAng1, eAng1) || !isPointOnArc(tangP1, c2, sAng2, eAng2))
                    return false;
                iPt.Add(new Point3d(tangP1.X, tangP1.Y, 0.0));
                t.Add(Math.Atan2(tangP1.Y - c1.y, tangP1.X - c1.x) * 180.0 / Math.PI);
                return true;
            }

            // Two points found        
            double a = Math.Sqrt(d2);
            // h is the distance from c1, along the centre line, to the chord through both
            // intersection points, and k is half that chord. For c1 = (0,0), c2 = (8,0) and both
            // radii 5, a = 8, h = 4 and k = 3, which gives (4,3) and (4,−3).
            double h = (r1 * r1 - r2 * r2 + d2) / (2 * a);
            Vector3 P2 = pC1 + p * (h / a);
            double k = Math.Sqrt(r1 * r1 - h * h);

            // Q is p scaled to length k and then turned a quarter turn, so P2 + Q and P2 − Q are
            // the two points on either side of the centre line.
            Vector3 Q = p * (k / a);
            Q = new Vector3(-Q.Y, Q.X, 0);
            Vector3 P = P2 + Q;
            PointD intP1 = new PointD(P.X, P.Y);
            P = P2 - Q;
            PointD intP2 = new PointD(P.X, P.Y);

            bool found = false;

            // Each point must lie within the spans of both arcs, so either, both or neither of
            // them may be kept.
            if (isPointOnArc(intP1, c1, sAng1, eAng1) && isPointOnArc(intP1, c2, sAng2, eAng2))
            {
                iPt.Add(new Point3d(intP1.X, intP1.Y, 0.0));
                double d1 = Math.Atan2(intP1.Y - c1.y, intP1.X - c1.x);
                t.Add(d1 * 180.0 / Math.PI);
                found = true;
            }

            if (isPointOnArc(intP2, c1, sAng1, eAng1) && isPointOnArc(intP2, c2, sAng2, eAng2))
            {
                iPt.Add(new Point3d(intP2.X, intP2.Y, 0.0));
                double ang2 = Math.Atan2(intP2.Y - c1.y, intP2.X - c1.x);
                t.Add(ang2 * 180.0 / Math.PI);
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Intersections of a line against a Line, Arc or Circle. The tVal of each hit is the line
        /// parameter along line. Other types give no result.
        /// </summary>
        protected bool checkLineIntersection(Line line, Entity en, out List<EntitySegment> sgmArr)
        {
            sgmArr = new List<EntitySegment>();

            bool found = false;

            // These are exact type checks, so derived entity types match none of the branches and
            // give no result.
            if (en.GetType() == typeof(Line))
            {
                Line line2 = (Line)en;
                double tVal = -1.0;
                Vertex2d vx = new Vertex2d(0, 0, 0);

                // The returned tVal is the parameter along line, the first segment, which is what
                // the line splitter sorts by.
                found = (getLineToLineIntersection(line.startPt, line.endPt,
                    line2.startPt, line2.endPt, ref tVal, ref vx, g_precision));

                if (found)
                {
                    EntitySegment sp = new EntitySegment()
                    {
                        vx = vx,
                        tVal = tVal,
                        stype = SegmType.LineSegm
                    };
                    sgmArr.Add(sp);
                }
            }
            else if (en.GetType() == typeof(Arc))
            {
                Arc arc2 = (Arc)en;
                List<double> tArr = new List<double>();
                List<Point3d> ipArr = new List<Point3d>();

                // Each hit's tVal is the line parameter from getLineToArcIntersection, and a
                // tangent line can add two identical entries.
                found = (getLineToArcIntersection(line.startPt, line.endPt, arc2, ref ipArr, ref tArr));

                if (found)
                {
                    for (int i = 0; i < ipArr.Count; i++)
                    {
                        EntitySegment sp = new EntitySegment()
                        {
                            vx = new Vertex2d(ipArr[i].x, ipArr[i].y, 0),
                            tVal = tArr[i],
                            stype = SegmType.LineSegm
                        };
                        sgmArr.Add(sp);
                    }
                }
            }
            else if (en.GetType() == typeof(Circle))
            {
                Circle circ = (Circle)en;
                // The circle is tested as a 0 to 360 degree arc, which isPointOnArc accepts at
                // every angle.
                Arc arc = new Arc(circ.center, circ.radius, 0.0, 360.0);
                List<double> tArr = new List<double>();
                List<Point3d> ipArr = new List<Point3d>();

                found = (getLineToArcIntersection(line.startPt, line.endPt, arc, ref ipArr, ref tArr));

                if (found)
                {
                    for (int i = 0; i < ipArr.Count; i++)
                    {
                        EntitySegment sp = new EntitySegment()
                        {
                            vx = new Vertex2d(ipArr[i].x, ipArr[i].y, 0),
                            tVal = tArr[i],
                            stype = SegmType.LineSegm
                        };
                        sgmArr.Add(sp);
                    }
                }
            }

            return found;
        }

        protected bool checkSplineIntersection(Spline spline, Entity en, out List<EntitySegment> sgmArr)
        {
            sgmArr = new List<EntitySegment>();

            bool found = false;

            return found;
        }

        /// <summary>
        /// Intersections of an arc against a Line, Arc or Circle. The tVal of each hit is a polar
        /// angle in degrees about this arc's centre.
        /// </summary>
        protected bool checkArcIntersection(Arc arc, Entity en, out List<EntitySegment> sgmArr)
        {
            sgmArr = new List<EntitySegment>();
            bool found = false;

            // Every hit's tVal is an angle about this arc's centre, which is the form the arc and
            // circle splitters expect.
            if (en.GetType() == typeof(Line))
            {
                Line line = (Line)en;
                List<double> tArr = new List<double>();
                List<Point3d> ipArr = new List<Point3d>();

                found = (getArcToLineIntersection(arc, line.startPt, line.endPt, ref ipArr, ref tArr));

                if (found)
                {
                    for (int i = 0; i < ipArr.Count; i++)
                    {
                        EntitySegment sp = new EntitySegment()
                        {
                            vx = new Vertex2d(ipArr[i].x, ipArr[i].y, 0),
                            tVal = tArr[i],
                            stype = SegmType.LineSegm
                        };
                        sgmArr.Add(sp);
                    }
                }
            }
            else if (en.GetType() == typeof(Arc) || en.GetType() == typeof(Circle))
            {
                // A circle is turned into a 0 to 360 degree arc so that the arc-to-arc routine can
                // be reused. The angles it returns are about arc's centre, not arc2's.
                Arc arc2 = (en.GetType() == typeof(Circle)) ? new Arc(((Circle)en).center, ((Circle)en).radius, 0.0, 360.0) : (Arc)en;
                List<double> tArr = new List<double>();
                List<Point3d> ipArr = new List<Point3d>();

                found = (getArcToArcIntersection(arc, arc2, ref ipArr, ref tArr));

                if (found)
                {
                    for (int i = 0; i < ipArr.Count; i++)
                    {
                        EntitySegment sp = new EntitySegment()
                        {
                            vx = new Vertex2d(ipArr[i].x, ipArr[i].y, 0),
                            tVal = tArr[i],
                            stype = SegmType.LineSegm
                        };
                        sgmArr.Add(sp);
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Checks the orientation of a polygon; true when the signed edge sum is not negative.
        /// </summary>
        protected bool isPolygonCW(List<Vertex2d> polyPts)
        {
            // Works on a copy, so closing the ring or splitting arcs here never changes the
            // caller's list.
            List<Vertex2d> pts = new List<Vertex2d>(polyPts);
            if (pts.Count == 0)
            {
                return false;
            }

            Vertex2d lastPt = pts.Last();
            // The ring is closed explicitly because the sum below only runs over consecutive
            // pairs.
            if (!PointsMatch(pts[0], lastPt, g_precision))
            {
                Vertex2d closePt = new Vertex2d();
                closePt.x = pts[0].x;
                closePt.y = pts[0].y;
                closePt.bulge = 0.0;
                pts.Add(closePt);
            }

            // Arcs become chords so that bulged edges shape the sum.
            List<Vertex2d> segPts = SegmentizePolyArc(pts);

            double sum = 0.0;
            double offX = 0.0;
            double offY = 0.0;
            bool useOffset = false;

            // Far from the origin, the shift to the first point keeps the products small enough to
            // stay precise.
            if (segPts.Count > 0)
            {
                if (Math.Abs(segPts[0].x) > 100000.0)
                {
                    offX = segPts[0].x;
                    useOffset = true;
                }
                if (Math.Abs(segPts[0].y) > 100000.0)
                {
                    offY = segPts[0].y;
                    useOffset = true;
                }
            }

            for (int i = 1; i < segPts.Count; i++)
            {
                Vertex2d prev;
                Vertex2d cur;
                if (useOffset)
                {
                    prev = new Vertex2d(segPts[i - 1].x - offX, segPts[i - 1].y - offY, 0.0);
                    cur = new Vertex2d(segPts[i].x - offX, segPts[i].y - offY, 0.0);
                }
                else
                {
                    prev = segPts[i - 1];
                    cur = segPts[i];
                }
                // Sums (x2 − x1)(y2 + y1) over the edges. For the counter-clockwise square (0,0),
                // (1,0), (1,1), (0,1), only the edge from (1,1) to (0,1) contributes, giving −2
                // and false; the same square listed clockwise gives +2 and true.
                sum += (cur.x - prev.x) * (cur.y + prev.y);
            }

            // A zero sum, as for a degenerate ring, counts as clockwise.
            return sum >= 0.0;
        }

        /// <summary>
        /// Erases selected lines and polylines whose first and last points match, in either order,
        /// those of another selected line or polyline. When an entity is visited as the outer one,
        /// every other live entity that matches it is erased, so the first of a group of identical
        /// entities in selection order survives. Every pair is compared, so the cost grows with the
        /// square of the selection size. A null selection does nothing.
        /// </summary>
        [CommandMethod("CLEANDUPLICATES")]
        public void CleanDuplicates(SelectionSet ss)
        {
            List<Entity> objPtsNoArc = new List<Entity>();
            List<Entity> objPts = new List<Entity>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            if (ss != null)
            {
                ed.WriteMessage("Number of selected: " + ss.Count);

                ProgressBar.Show("Cleaning duplicates...");
                int i = 0;
                int ssCount = ss.Count;
                // An entity is treated as a duplicate when both endpoints match another one in
                // either direction, even if the geometry in between differs. Removed entities are
                // skipped in later passes because of the IsErased check.
                foreach (int objId in ss.GetObjectIds())
                {
                    // i counts the entities already visited, so the bar reaches just under 100 at
                    // the last one.
                    ProgressBar.SetPos((int)((i / (double)ssCount) * 100.0));
                    i++;

                    Entity ent = doc.Database.GetEntity(objId);
                    if (ent != null && !ent.IsErased)
                    {
                        // Only exact Line and Polyline types take part; every other entity is left
                        // alone.
                        if (ent.GetType() == typeof(Line) || ent.GetType() == typeof(Polyline))
                        {
                            Vertex2d[] ipt1 = new Vertex2d[2];
                            if (ent.GetType() == typeof(Line))
                            {
                                Line line = (Line)(ent);
                                ipt1[0] = new Vertex2d(line.startPt.x, line.startPt.y, 00);
                                ipt1[1] = new Vertex2d(line.endPt.x, line.endPt.y, 0);
                            }
                            else
                            if (ent.GetType() == typeof(Polyline))
                            {
                                Polyline polyline = (Polyline)(ent);
                                // A polyline needs at least one vertex here. Its closed flag is
                                // ignored, so the ends compared are its first and last stored
                                // vertices.
                                int count = polyline.vertices.Count() - 1;
                                ipt1[0] = new Vertex2d(polyline.vertices[0].x, polyline.vertices[0].y, 0);
                                ipt1[1] = new Vertex2d(polyline.vertices[count].x, polyline.vertices[count].y, 0);
                            }

                            foreach (int objId1 in ss.GetObjectIds())
                            {
                                Entity ent1 = doc.Database.GetEntity(objId1);
                                // An entity is never compared with itself.
                                if (objId == objId1) continue;
                                if (ent1 == null || ent1.IsErased) continue;

                                if (ent1 != null)
                                {
                                    if (ent1.GetType() == typeof(Line) || ent1.GetType() == typeof(Polyline))
                                    {
                                        Vertex2d[] ipt2 = new Vertex2d[2];

                                        if (ent1.GetType() == typeof(Line))
                                        {
                                            Line line = (Line)(ent1);
                                            ipt2[0] = new Vertex2d(line.startPt.x, line.startPt.y, 0);
                                            ipt2[1] = new Vertex2d(line.endPt.x, line.endPt.y, 0);
                                        }
                                        else
                                        if (ent1.GetType() == typeof(Polyline))
                                        {
                                            Polyline polyline = (Polyline)(ent1);
                                            int count = polyline.vertices.Count() - 1;
                                            ipt2[0] = new Vertex2d(polyline.vertices[0].x, polyline.vertices[0].y, 0);
                                            ipt2[1] = new Vertex2d(polyline.vertices[count].x, polyline.vertices[count].y, 0);
                                        }

                                        if ((PointsMatch(VxToPointD(ipt1[0]), VxToPointD(ipt2[0]), g_precision) && PointsMatch(VxToPointD(ipt1[1]), VxToPointD(ipt2[1]), g_precision)) ||
                                            (PointsMatch(VxToPointD(ipt1[0]), VxToPointD(ipt2[1]), g_precision) && PointsMatch(VxToPointD(ipt1[1]), VxToPointD(ipt2[0]), g_precision)))
                                        {
                                            doc.Database.RemoveEntity(objId1);
                                        }

                                    }
                                }
                            }
                        }
                    }
                }

                ProgressBar.Hide();
            }
        }
        
        /// <summary>
        /// Runs ConvToPolygon in topology-clean mode. Lines and polylines are cut where they touch
        /// and written to layer "clean" in place of the selected entities, and no polygons are
        /// traced.
        /// </summary>
        [CommandMethod("POLYGONTOPOCLEAN")]
        public void PolygonTopoClean(SelectionSet ss)
        {
            isPolygonTopoClean = true;
            ConvToPolygon(ss);
            // Clears the flag so that later ConvToPolygon or GetPolygonAroundPoint calls trace
            // loops again.
            isPolygonTopoClean = false;
        }

        /// <summary>
        /// Read by ConvToPolygon and GetPolygonAroundPoint. When it is true, they write the cut
        /// pieces to the drawing and return before any loop tracing.
        /// </summary>
        protected bool isPolygonTopoClean = false;

        /// <summary>
        /// Pairs an entity id with its distance from the query point, so GetPolygonAroundPoint can
        /// keep only the nearest entities.
        /// </summary>
        public struct ObjectWithDistance
        {
            public int ObjId;
            public double Distance;
            public ObjectWithDistance(int id, double dist)
            {
                ObjId = id;
                Distance = dist;
            }
        }

        /// <summary>
        /// Gets an indexes in grid array which match entity extent.
        /// </summary>
        /// <param name="ent"></param>
        /// <param name="x0"></param>
        /// <param name="y0"></param>
        /// <param name="w"></param>

        private void getAreaIndex(Entity ent, double x0, double y0, double w, double h, ref int xi, ref int yi)
        {
            // Only the lower-left corner picks the cell, so the cell index reflects where an
            // entity starts, not its full extent.
            Rect rc = ent.Extent;
            // Truncation toward zero picks the cell, so with x0 = 0 and w = 25 an extent starting
            // at x = 60 goes to column 2. Callers pass the minimum corner of all extents as (x0,
            // y0), so the index is never negative.
            xi = (int)((rc.x1 - x0) / w);
            yi = (int)((rc.y1 - y0) / h);
        }

        /// <summary>
        /// Returns the in-range cells among the 3x3 block around ind, including ind itself, so
        /// callers end up listing the own cell twice.
        /// </summary>
        private List<XYIndex> getNeighbours(XYIndex ind, int max)
        {
            List<XYIndex> res = new List<XYIndex>();
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    int qi = ind.x + (i - 1);
                    int qj = ind.y + (j - 1);

                    // Only the bounds are checked. The grid is square, so max applies to both
                    // axes; a corner cell yields four cells and an inner cell nine.
                    if (qi > -1 && qi < max && qj > -1 && qj < max)
                    {
                        res.Add(new XYIndex(qi, qj));
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Sets the polyline's Extent to the bounding box of its vertex positions. Bulges are
        /// ignored, so an arc segment that swells past its end points can reach outside the box.
        /// With no vertices the box stays inverted at the sentinel values.
        /// </summary>
        private void updateExtent(ref Polyline pline)
        {
            double minx = 999999999.0;
            double miny = 999999999.0;
            double maxx = -999999999.0;
            double maxy = -999999999.0;

            foreach (var vx in pline.vertices)
            {
                if (vx.x < minx)
                {
                    minx = vx.x;
                }
                if (vx.y < miny)
                {
                    miny = vx.y;
                }
                if (vx.x > maxx)
                {
                    maxx = vx.x;
                }
                if (vx.y > maxy)
                {
                    maxy = vx.y;
                }
            }

            pline.Extent = new Rect(minx, miny, maxx, maxy);
        }

        /// <summary>
        /// Bounding box of the two end points, built the same way as in updateExtent.
        /// </summary>
        private void updateLineExtent(ref Line line)
        {
            double minx = 999999999.0;
            double miny = 999999999.0;
            double maxx = -999999999.0;
            double maxy = -999999999.0;

            List<Point3d> pointList = new List<Point3d>() { line.startPt, line.endPt };

            foreach (var vx in pointList)
            {
                if (vx.x < minx)
                {
                    minx = vx.x;
                }
                if (vx.y < miny)
                {
                    miny = vx.y;
                }
                if (vx.x > maxx)
                {
                    maxx = vx.x;
                }
                if (vx.y > maxy)
                {
                    maxy = vx.y;
                }
            }

            line.Extent = new Rect(minx, miny, maxx, maxy);
        }

        /// <summary>
        /// Uses the full circle's box whatever the arc's span, so the extent can reach beyond the
        /// arc itself. Its lower-left corner, which picks the grid cell, is the circle's.
        /// </summary>
        private void updateArcExtent(ref Arc arc)
        {
            arc.Extent = new Rect(arc.center.x - arc.radius, arc.center.y - arc.radius,
                arc.center.x + arc.radius, arc.center.y + arc.radius);
        }

        /// <summary>
        /// Bounding box of the control points, not of points sampled on the curve.
        /// </summary>
        private void updateSplineExtent(ref Spline spline)
        {
            double minx = 999999999.0;
            double miny = 999999999.0;
            double maxx = -999999999.0;
            double maxy = -999999999.0;

            foreach (var vx in spline.controlPoints)
            {
                if (vx.x < minx)
                {
                    minx = vx.x;
                }
                if (vx.y < miny)
                {
                    miny = vx.y;
                }
                if (vx.x > maxx)
                {
                    maxx = vx.x;
                }
                if (vx.y > maxy)
                {
                    maxy = vx.y;
                }
            }

            spline.Extent = new Rect(minx, miny, maxx, maxy);
        }

        /// <summary>
        /// Splits lines and polylines where they touch each other, then traces closed loops from
        /// the pieces and adds them to the drawing on layer "polygon". In topology-clean mode it
        /// only replaces the originals with the split pieces on layer "clean".
        /// </summary>
        public void ConvToPolygon(SelectionSet ss)
        {
            // objPtsSeg holds the selected lines and polylines as they are in the drawing, for
            // comparison. nonPolygonEnts receives the open Polyline pieces that the tracing stage
            // walks.
            List<Entity> objPtsSeg = new List<Entity>();
            List<Entity> nonPolygonEnts = new List<Entity>();

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            // tmax is the number of grid columns and rows.
            int tmax = 1;
            bool ttest = true;

            if (ss != null)
            {
                ed.WriteMessage("Number of selected: " + ss.Count);

                // Selections of more than 10000 entities use a 10 x 10 grid for neighbour lookup.
                // Smaller ones use a single cell.
                if (ss.Count > 10000)
                {
                    tmax = 10;
                }

                // The first pass collects every selected line and polyline so that each entity can
                // later be compared against all of them.
                foreach (int objId in ss.GetObjectIds())
                {
                    Entity ent = doc.Database.GetEntity(objId);
                    if (ent != null)
                    {
                        // Exact types only; Polyline3D entities are flattened to 2D when they are
                        // used.
                        if (ent.GetType() == typeof(Line) || ent.GetType() == typeof(Polyline) || ent.GetType() == typeof(Polyline3D))
                        {
                            objPtsSeg.Add(ent);
                        }
                    }
                }

                // ttest is always true here, so the splitting branch below always runs.
                if (!ttest)
                {
                    foreach (var curEnt in objPtsSeg)
                    {
                        if (curEnt.GetType() == typeof(Line))
                        {
                            Line curLine = (Line)curEnt;
                            Polyline pline = new Polyline
                            (
                                new List<Vertex2d>()
                                {
                                    new Vertex2d(curLine.startPt.x, curLine.startPt.y, 0),
                                    new Vertex2d(curLine.endPt.x, curLine.endPt.y, 0)
                                }
                                , false
                            );
                            pline.ObjectId = curEnt.ObjectId;
                            pline.Layer = curEnt.Layer;
                            pline.Extent = curEnt.Extent;
                            nonPolygonEnts.Add(pline);
                        }
                        else if (curEnt.GetType() == typeof(Polyline) || curEnt.GetType() == typeof(Polyline3D))
                        {
                            Polyline pline;
                            if (curEnt.GetType() == typeof(Polyline3D))
                            {
                                pline = new Polyline();
                                pline.ObjectId = curEnt.ObjectId;
                                pline.Layer = curEnt.Layer;
                                pline.Extent = curEnt.Extent;
                                Polyline3D dpoly = (Polyline3D)curEnt;
                                foreach (Point3d p3d in dpoly.points)
                                {
                                    pline.AddVertex(new Vertex2d(p3d.x, p3d.y, 0));
                                }
                            }
                            else
                                pline = (Polyline)curEnt;
                            nonPolygonEnts.Add(pline);
                        }
                    }
                }
                else
                {
                    ProgressBar.Show("Cleaning topology...");

                    int i = 0;
                    int ssCount = ss.Count;
                    // The second pass cuts each entity at the vertices of the others and collects
                    // its pieces.
                    foreach (int objId in ss.GetObjectIds())
                    {
                        ProgressBar.SetPos((int)((i / (double)ssCount) * 100.0));
                        i++;

                        // Selected entities are processed in selection order, and each becomes
                        // zero or more pieces.
                        Entity curEnt = doc.Database.GetEntity(objId);
                        int polyId = -1;
                        if (curEnt != null)
                        {
                            if (curEnt.GetType() == typeof(Line) || curEnt.GetType() == typeof(Polyline) || curEnt.GetType() == typeof(Polyline3D))
                            {
                                Polyline pline;

                                // A line becomes a two-vertex polyline that keeps the line's
                                // ObjectId, so the self-skip below still works against the Line
                                // stored in objPtsSeg. A zero-length line stays a Line and matches
                                // neither branch below, so it yields no piece.
                                if (curEnt.GetType() == typeof(Line))
                                {
                                    Line line = (Line)curEnt;
                                    List<Vertex2d> points = new List<Vertex2d>();
                                    points.Add(new Vertex2d(line.startPt.x, line.startPt.y, 0.0));
                                    points.Add(new Vertex2d(line.endPt.x, line.endPt.y, 0.0));
                                    if (!PointsMatch(VxToPointD(points[0]), VxToPointD(points[1]), g_precision))
                                    {
                                        Polyline pl = new Polyline(points, false);
                                        pl.ObjectId = curEnt.ObjectId;
                                        pl.Layer = (isPolygonTopoClean) ? "clean" : curEnt.Layer;
                                        pl.Extent = curEnt.Extent;
                                        curEnt = pl;
                                    }
                                }


                                if (curEnt.GetType() == typeof(Polyline) || curEnt.GetType() == typeof(Polyline3D))
                                {
                                    if (curEnt.GetType() == typeof(Polyline3D))
                                    {
                                        // The 3D polyline is flattened by dropping z. The new
                                        // polyline is not yet in the database.
                                        pline = new Polyline();
                                        Polyline3D dpoly = (Polyline3D)curEnt;
                                        foreach (Point3d p3d in dpoly.points)
                                        {
                                            pline.AddVertex(new Vertex2d(p3d.x, p3d.y, 0));
                                        }
                                    }
                                    else
                                    {
                                        pline = (Polyline)curEnt;
                                        // A closed polyline gets its first vertex appended, so its
                                        // closing edge is part of the vertex chain that is tested
                                        // and sliced below.
                                        if (pline.closed)
                                            pline.AddVertex(new Vertex2d(pline.vertices[0].x, pline.vertices[0].y, 0));
                                    }

                                    // polyId is the id of the database entity that is erased in
                                    // clean mode once its pieces are written.
                                    polyId = curEnt.ObjectId;

                                    // iseg gathers the cut positions on pline from all other
                                    // entities.
                                    List<SegmentPoint> iseg = new List<SegmentPoint>();

                                    // Each polyline is compared against every collected entity, so
                                    // the cost grows with the square of the selection size.
                                    foreach (Entity cEnt in objPtsSeg)
                                    {
                                        // Other entities are compared by ObjectId, so an entity
                                        // never cuts itself.
                                        if (cEnt.ObjectId != curEnt.ObjectId)
                                        {
                                            Polyline poly2d;

                                            // Lines are wrapped as two-vertex polylines for
                                            // checkIntersection, and zero-length lines are skipped
                                            // so they cannot add a cut.
                                            if (cEnt.GetType() == typeof(Line))
                                            {
                                                List<Vertex2d> points = new List<Vertex2d>();
                                                Line line = (Line)cEnt;
                                                points.Add(new Vertex2d(line.startPt.x, line.startPt.y, 0.0));
                                                points.Add(new Vertex2d(line.endPt.x, line.endPt.y, 0.0));
                                                if (PointsMatch(VxToPointD(points[0]), VxToPointD(points[1]), g_precision))
                                                    continue;
                                                poly2d = new Polyline(points, false);
                                            }
                                            else
                                            if (cEnt.GetType() == typeof(Polyline3D))
                                            {
                                                poly2d = new Polyline();
                                                Polyline3D dpoly = (Polyline3D)cEnt;
                                                foreach (Point3d p3d in dpoly.points)
                                                {
                                                    poly2d.AddVertex(new Vertex2d(p3d.x, p3d.y, 0));
                                                }
                                            }
                                            else
                                            {
                                                poly2d = (Polyline)cEnt;
                                            }

                                            List<SegmentPoint> sgm;
                                            // Finds where poly2d's vertices touch pline away from
                                            // pline's ends. Only those touches cut pline.
                                            if (checkIntersection(pline, poly2d, out sgm))
                                            {
                                                foreach (var iSeg in sgm)
                                                {
                                                    // The same split position (segment index and
                                                    // parameter) reported by several other entities is
                                                    // stored once.
                                                    if (!iseg.Any(sgp => (sgp.idx == iSeg.idx && sgp.tVal == iSeg.tVal)))
                                                        iseg.Add(iSeg);
                                                }
                                                polyId = curEnt.ObjectId;
                                            }
                                        }
                                    }

                                    // With at least one cut, pline is sliced into consecutive
                                    // pieces. Otherwise the else branch keeps it whole after
                                    // trimming duplicate end vertices.
                                    if (iseg.Count > 0)
                                    {
                                        // The cut points must be sorted along the polyline for the
                                        // consecutive slicing below to produce pieces in order.
                                        iseg = iseg.OrderBy((k1) => k1.idx).ThenBy((k2) => k2.tVal).ToList();

                                        // lpt is where the current piece starts and li is the
                                        // segment that holds it; both begin at vertex 0.
                                        Vertex2d lpt = pline.vertices[0];
                                        int li = 0;

                                        // Each piece runs from the previous cut point, through the
                                        // original vertices up to the segment that holds the next
                                        // cut, to that cut point. The final piece runs from the
                                        // last cut point to the end of the polyline.
                                        foreach (var seg in iseg)   /// update from all intersection points
                                        {
                                            List<Vertex2d> arr = new List<Vertex2d>();
                                            arr.Add(lpt);
                                            // For example, for pline (0,0), (10,0), (10,10) with
                                            // cuts at (5,0) on segment 0 and (10,5) on segment 1,
                                            // the pieces are (0,0)–(5,0), then
                                            // (5,0)–(10,0)–(10,5), and finally (10,5)–(10,10).
                                            for (int j = li + 1; j <= seg.idx; j++)
                                            {
                                                Vertex2d cpt = pline.vertices[j];
                                                AddVertexToList(cpt, ref arr);
                                            }
                                            // A cut at parameter 0 or 1 falls on an existing
                                            // vertex, which the vertex loop above has already
                                            // added.
                                            if (seg.tVal != 0.0 && seg.tVal != 1.0)
                                            {
                                                AddVertexToList(seg.vx, ref arr);
                                            }
                                            // A piece left with a single vertex, as when two cuts
                                            // fall within g_precision of each other, is dropped.
                                            if (arr.Count > 1)
                                            {
                                                Polyline poly = new Polyline(arr, false);
                                                poly.Layer = (isPolygonTopoClean) ? "clean" : curEnt.Layer;
                                                // A fresh idGen id keeps the piece distinct from
                                                // every database id in the grid lookup.
                                                poly.ObjectId = idGen++;
                                                // The extent must be set before the grid stage,
                                                // which places pieces by the lower-left corner of
                                                // their extent.
                                                updateExtent(ref poly);
                                                if (isPolygonTopoClean)
                                                {
                                                    doc.Database.AppendEntity(poly);
                                                }
                                                nonPolygonEnts.Add(poly);
                                            }
                                            // The next piece starts at this cut, and li moves to
                                            // the cut's segment so that the vertex loop resumes
                                            // after it.
                                            lpt = seg.vx;
                                            li = seg.idx;
                                        }
                                        List<Vertex2d> arL = new List<Vertex2d>();
                                        AddVertexToList(lpt, ref arL);
                                        // The final piece takes the remaining vertices, up to and
                                        // including the last one.
                                        for (int j = li + 1; j < pline.vertices.Count(); j++)
                                        {
                                            Vertex2d cpt = pline.vertices[j];
                                            AddVertexToList(cpt, ref arL);
                                        }
                                        if (arL.Count > 1)
                                        {
                                            Polyline poly = new Polyline(arL, false);
                                            poly.Layer = (isPolygonTopoClean) ? "clean" : curEnt.Layer;
                                            poly.ObjectId = idGen++;
                                            updateExtent(ref poly);
                                            if (isPolygonTopoClean)
                                            {
                                                doc.Database.AppendEntity(poly);
                                            }
                                            nonPolygonEnts.Add(poly);
                                        }
                                        if (isPolygonTopoClean)
                                        {
                                            // The selected entity is erased only after all its
                                            // pieces have been appended.
                                            doc.Database.RemoveEntity(polyId);
                                        }
                                    }
                                    else   /// add same poline if nothing is found
                                    {
                                        if (pline.vertices.Count() > 1)
                                        {
                                            // Leading and trailing vertices that duplicate their
                                            // neighbours within g_precision are removed.
                                            if (PointsMatch(VxToPointD(pline.vertices[0]), VxToPointD(pline.vertices[1]), g_precision))
                                            {
                                                int qc = pline.vertices.Count();
                                                List<Vertex2d> verts = new List<Vertex2d>(qc - 1);
                                                for (int vi = 1; vi < pline.vertices.Count(); vi++)
                                                {
                                                    verts.Add(pline.vertices[vi]);
                                                }
                                                pline.vertices = verts;
                                            }
                                            // c2 is read again because the first trim may have
                                            // shortened the list. The trailing pair is then
                                            // checked once.
                                            int c2 = pline.vertices.Count();
                                            if (c2 > 1 && PointsMatch(VxToPointD(pline.vertices[c2 - 2]), VxToPointD(pline.vertices[c2 - 1]), g_precision))
                                            {
                                                List<Vertex2d> verts = new List<Vertex2d>(c2 - 1);
                                                for (int vi = 0; vi < c2 - 1; vi++)
                                                {
                                                    verts.Add(pline.vertices[vi]);
                                                }
                                                pline.vertices = verts;
                                            }
                                        }
                                        // A polyline trimmed down to a single vertex is dropped.
                                        if (pline.vertices.Count() > 1)
                                        {
                                            pline.Layer = (isPolygonTopoClean) ? "clean" : curEnt.Layer;
                                            updateExtent(ref pline);
                                            if (isPolygonTopoClean)
                                            {
                                                // A negative ObjectId marks a polyline built here
                                                // from a Polyline3D, which has no database entry
                                                // yet. It needs a fresh id before it is appended.
                                                if (pline.ObjectId < 0)
                                                {
                                                    pline.ObjectId = idGen++;
                                                    doc.Database.AppendEntity(pline);
                                                    doc.Database.RemoveEntity(polyId);
                                                }
                                                else
                                                {
                                                    // An existing database polyline is replaced by a new
                                                    // open copy on layer "clean". A closed one already
                                                    // carries its appended closing vertex, so the
                                                    // outline keeps its closing edge.
                                                    Polyline npline = new Polyline(pline.vertices, false);
                                                    npline.Layer = "clean";
                                                    doc.Database.AppendEntity(npline);
                                                    doc.Database.RemoveEntity(polyId);
                                                }
                                            }
                                            else
                                            {
                                                // Outside clean mode, a polyline flattened from a
                                                // Polyline3D still needs a non-negative, unique id
                                                // before it enters the grid index.
                                                if (pline.ObjectId < 0)
                                                {
                                                    pline.ObjectId = idGen++;
                                                }
                                            }
                                            // Unsplit pieces keep their database ids, so the piece
                                            // ids are a mix of database ids and idGen ids.
                                            nonPolygonEnts.Add(pline);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Topology-clean mode stops once the pieces are written, so no polygons are
                    // traced.
                    if (isPolygonTopoClean)
                    {
                        ProgressBar.Hide();
                        return;
                    }
                }

                List<Entity>[,] grid;
                Dictionary<int, List<XYIndex>> indexAssoc = new Dictionary<int, List<XYIndex>>();

                {
                    // gridSize is 1 or 10, depending on the selection size chosen above.
                    int gridSize = tmax;
                    grid = new List<Entity>[gridSize, gridSize];

                    for (int i = 0; i < gridSize; i++)
                    {
                        for (int j = 0; j < gridSize; j++)
                        {
                            grid[i, j] = new List<Entity>();
                        }
                    }

                    // lrc starts inverted so the first extent sets all four sides, and it ends as
                    // the box around all pieces.
                    Rect lrc = new Rect(99999999.0, 99999999.0,
                        -99999999.0, -99999999.0);

                    double maxw = 0.0;
                    double maxh = 0.0;

                    // This pass finds the box around all pieces, which the grid then divides into
                    // cells.
                    foreach (var ent in nonPolygonEnts)  /// determine minmax
                    {
                        Rect rc = ent.Extent;
                        if ((rc.x2 - rc.x1) > maxw)
                        {
                            maxw = (rc.x2 - rc.x1);
                        }
                        if ((rc.y2 - rc.y1) > maxh)
                        {
                            maxh = (rc.y2 - rc.y1);
                        }

                        if (rc.x1 < lrc.x1)
                        {
                            lrc.x1 = rc.x1;
                        }
                        if (rc.y1 < lrc.y1)
                        {
                            lrc.y1 = rc.y1;
                        }
                        if (rc.x2 > lrc.x2)
                        {
                            lrc.x2 = rc.x2;
                        }
                        if (rc.y2 > lrc.y2)
                        {
                            lrc.y2 = rc.y2;
                        }
                    }

                    double lw = lrc.x2 - lrc.x1;
                    double lh = lrc.y2 - lrc.y1;
                    // These are the cell width and height. With a single cell, every piece lands
                    // in cell (0,0) and each search sees all pieces.
                    double lmaxw = lw / gridSize;
                    double lmaxh = lh / gridSize;

                    // With gridSize 10 and a total width of 500, a piece whose extent starts on
                    // the right edge gives 500 / 50.0000000001, just under 10, so it falls in
                    // column 9 instead of past the grid.
                    lmaxw += 0.0000000001;
                    lmaxh += 0.0000000001;

                    foreach (var ent in nonPolygonEnts) /// put into grid cell
                    {
                        int xi = 0;
                        int yi = 0;
                        // The cell is chosen only from the lower-left corner of each extent.
                        getAreaIndex(ent, lrc.x1, lrc.y1, lmaxw, lmaxh, ref xi, ref yi);
                        grid[xi, yi].Add(ent);

                        List<XYIndex> xyArr = new List<XYIndex>();
                        xyArr.Add(new XYIndex(xi, yi));
                        var neigh = getNeighbours(xyArr.Last(), gridSize);
                        xyArr.AddRange(neigh);

                        // Every piece must have a distinct ObjectId, or Dictionary.Add throws.
                        indexAssoc.Add(ent.ObjectId, xyArr);
                    }

                    // This bookkeeping spans all starts. polyIds holds pieces of finished loops,
                    // polyFails pieces of failed walks, goodIds pieces found doubling back,
                    // goodReverse the direction each piece took in its first finished loop, and
                    // objInside the pieces that have been used in both directions.
                    List<int> polyIds = new List<int>();
                    List<int> polyFails = new List<int>();
                    List<int> goodIds = new List<int>();
                    // seedAngle is the heading of the walk's last chord, in radians.
                    double seedAngle = 0.0;
                    Dictionary<int, bool> goodReverse = new Dictionary<int, bool>();
                    List<int> objInside = new List<int>();

                    ProgressBar.Hide();
                    ProgressBar.Show("Making polygons...");

                    int ii = 0;
                    int polygonCount = 0;
                    int failedCount = 0;
                    int iiMax = nonPolygonEnts.Count;
                    // This runs a single pass over all pieces.
                    for (int tv = 0; tv < 1; tv++)
                    {
                        polyIds.Clear();
                        List<int> failsOnStart = new List<int>();
                        // Every entry in nonPolygonEnts is a Polyline, so the cast always
                        // succeeds.
                        foreach (Polyline poly1 in nonPolygonEnts)
                        {
                            ProgressBar.SetPos((int)((ii / (double)iiMax) * 100.0));
                            ii++;

                            // A piece starts a walk only when none of the bookkeeping lists
                            // excludes it.
                            if (!objInside.Contains(poly1.ObjectId))
                            {
                                if (!polyIds.Any(oid => oid == poly1.ObjectId))
                                {
                                    if (!polyFails.Any(oid => oid == poly1.ObjectId))
                                    {
                                        if (!goodIds.Any(oid => oid == poly1.ObjectId))
                                        {
                                            if (!failsOnStart.Any(oid => oid == poly1.ObjectId))
                                            {
                                                // failedStart becomes true after a failed first
                                                // attempt and selects the reversed second attempt.
                                                bool failedStart = false;

                                                // tmpIds collects single-candidate continuations
                                                // across both attempts, and a failed start hands
                                                // them to polyFails.
                                                List<int> tmpIds = new List<int>();
                                                bool failedPolyline;
                                                List<PolyDir> visitedDir;
                                                List<int> visitedIds;
                                                List<Vertex2d> verts;
                                                bool polyfinished;
                                                // Runs at most twice. The forward attempt ends the
                                                // loop when it closes with an orientation that
                                                // isPolygonCW accepts; otherwise the reversed
                                                // attempt runs and always ends it.
                                                while (true)
                                                {
                                                    failedPolyline = true;

                                                    visitedDir = new List<PolyDir>();
                                                    visitedIds = new List<int>();
                                                    visitedIds.Add(poly1.ObjectId);

                                                    // verts is a fresh copy of the start piece's vertex
                                                    // list, and it grows as pieces are appended.
                                                    verts = poly1.vertices.ToList();

                                                    if (failedStart)
                                                    {
                                                        // On the second attempt the start piece is walked
                                                        // reversed.
                                                        ReversePolyVertices(ref verts);
                                                        visitedDir.Add(new PolyDir() { ObjectId = poly1.ObjectId, IsReversed = true });
                                                    }
                                                    else
                                                    {
                                                        visitedDir.Add(new PolyDir() { ObjectId = poly1.ObjectId, IsReversed = false });
                                                    }

                                                    // This assumes every piece has at least two
                                                    // vertices. The cleanup above drops any with fewer.
                                                    Vertex2d startPt = verts[0];
                                                    // lastNextPt and lastPt give the incoming heading at
                                                    // the current end.
                                                    Vertex2d lastNextPt = verts[verts.Count - 2];
                                                    Vertex2d lastPt = verts.Last();

                                                    polyfinished = false;

                                                    // A temporary polyline on layer "marker" shows the
                                                    // trace as it grows. It is removed once the walk
                                                    // ends.
                                                    Polyline pline = new Polyline();
                                                    pline.Layer = "marker";
                                                    // The marker is appended before the walk so that
                                                    // each step can update it in the drawing.
                                                    doc.Database.AppendEntity(pline);

                                                    int curpId = poly1.ObjectId;

                                                    int lastpId = -1;

                                                    while (!polyfinished)
                                                    {
                                                        // Heading of the last chord into lastPt, in (−π, π];
                                                        // bulges are not considered here.
                                                        seedAngle = Math.Atan2(lastPt.y - lastNextPt.y, lastPt.x - lastNextPt.x);

                                                        var visList = new List<PolyOriented>();
                                                        // Candidates come from the cells stored for the
                                                        // current piece, so the search area follows the
                                                        // walk.
                                                        var objList = indexAssoc[curpId];
                                                        foreach (var xyl in objList)
                                                        {
                                                            var objs = grid[xyl.x, xyl.y];
                                                            foreach (Polyline poly2 in objs)
                                                            {
                                                                // Pieces already in this walk are skipped, so a walk
                                                                // never uses a piece twice.
                                                                if (!visitedIds.Any(oid => oid == poly2.ObjectId))
                                                                {
                                                                    if (!goodIds.Any(oid => oid == poly2.ObjectId) && !objInside.Contains(poly2.ObjectId))
                                                                    {
                                                                        Vertex2d startP = lastPt;
                                                                        Vertex2d curStartPt = poly2.vertices[0];
                                                                        Vertex2d curLastPt = poly2.vertices[poly2.vertices.Count() - 1];

                                                                        // A candidate whose start meets the end point is
                                                                        // walked forward, and one whose end meets it is
                                                                        // walked reversed. If both ends meet, only the
                                                                        // forward direction is offered.
                                                                        if (PointsMatch(VxToPointD(startP), VxToPointD(curStartPt), g_precision))
                                                                        {
                                                                            PolyOriented rp = new PolyOriented()
                                                                            { polyline = poly2, isReversed = false };
                                                                            visList.Add(rp);
                                                                        }
                                                                        else if (PointsMatch(VxToPointD(startP), VxToPointD(curLastPt), g_precision))
                                                                        {
                                                                            PolyOriented rp = new PolyOriented()
                                                                            { polyline = poly2, isReversed = true };
                                                                            visList.Add(rp);
                                                                        }

                                                                        // goodReverse keeps the direction a piece took in
                                                                        // the first finished loop through it. Offering that
                                                                        // direction again would retrace that loop's side, so
                                                                        // the candidate just added is taken back out.
                                                                        if (visList.Count > 0 && goodReverse.ContainsKey(visList.Last().polyline.ObjectId) && goodReverse[visList.Last().polyline.ObjectId] == visList.Last().isReversed)
                                                                        {
                                                                            visList.RemoveAt(visList.Count() - 1);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        // With no candidate, the walk has reached an open
                                                        // end and this attempt fails.
                                                        if (visList.Count() == 0)
                                                        {
                                                            break;
                                                        }
                                                        // A lone candidate is a plain joint. Its id is
                                                        // remembered in tmpIds so that a failed walk can
                                                        // mark the whole chain.
                                                        if (visList.Count() == 1) /// dead end
                                                        {
                                                            tmpIds.Add(visList[0].polyline.ObjectId);
                                                        }
                                                        else
                                                        {
                                                            // failedPolyline is set true at the start of each
                                                            // attempt and never changed, so at every fork the
                                                            // chain gathered so far goes into failsOnStart,
                                                            // which keeps those pieces from starting walks of
                                                            // their own.
                                                            if (failedPolyline)
                                                            {
                                                                failsOnStart.AddRange(tmpIds);
                                                            }
                                                        }

                                                        PolyOriented rPoly = new PolyOriented()
                                                        { polyline = null, isReversed = false };
                                                        // ngl holds the smallest turn found so far, and 1000
                                                        // exceeds any turn after unwrapping.
                                                        var ngl = 1000.0;

                                                        foreach (var polC in visList)
                                                        {
                                                            Vertex2d startP;
                                                            Vertex2d startP2;
                                                            // A reversed candidate leaves from its last vertex
                                                            // toward the one before it, so its heading is taken
                                                            // from those two points.
                                                            if (polC.isReversed)
                                                            {
                                                                startP = polC.polyline.vertices[polC.polyline.vertices.Count() - 1];
                                                                startP2 = polC.polyline.vertices[polC.polyline.vertices.Count() - 2];
                                                            }
                                                            else
                                                            {
                                                                startP = polC.polyline.vertices[0];
                                                                startP2 = polC.polyline.vertices[1];
                                                            }

                                                            double ngAngle = Math.Atan2(startP2.y - startP.y, startP2.x - startP.x);

                                                            // The turn is unwrapped into about ±π so that the
                                                            // smallest signed turn chooses the same side at
                                                            // every fork.
                                                            if (Math.Abs(ngAngle - seedAngle) > Math.PI)
                                                            {
                                                                // For example, a seed heading of 170 degrees and a
                                                                // candidate at −170 differ by 340. Adding a full
                                                                // turn makes the candidate 190, a left turn of 20
                                                                // degrees.
                                                                if (seedAngle <= 0 && ngAngle >= 0)
                                                                {
                                                                    ngAngle -= Math.PI * 2;
                                                                }
                                                                if (seedAngle >= 0 && ngAngle <= 0)
                                                                {
                                                                    ngAngle += Math.PI * 2;
                                                                }
                                                            }

                                                            // A turn of nearly π (within 0.1 radians) doubles
                                                            // back along the incoming piece, so that piece is
                                                            // excluded for good.
                                                            if (Math.Abs(Math.Abs(ngAngle - seedAngle) - Math.PI) < 0.1)
                                                            {
                                                                goodIds.Add(polC.polyline.ObjectId);
                                                            }
                                                            else
                                                            if ((ngAngle - seedAngle) < ngl)
                                                            {
                                                                // The smallest signed turn is the most clockwise
                                                                // one, so at a fork the walk always takes the
                                                                // rightmost branch.
                                                                ngl = ngAngle - seedAngle;
                                                                rPoly = polC;
                                                            }
                                                        }

                                                        if (rPoly.polyline != null)
                                                        {
                                                            // The junction vertex is dropped and replaced by the
                                                            // candidate's first vertex, which carries the bulge
                                                            // of the candidate's first segment.
                                                            verts.RemoveAt(verts.Count() - 1);
                                                            List<Vertex2d> addArr = new List<Vertex2d>();
                                                            if (rPoly.isReversed)
                                                            {
                                                                // A reversed candidate is copied through
                                                                // ReversePolyVertices, which keeps its bulges on the
                                                                // right segments without changing the piece itself.
                                                                List<Vertex2d> revList = rPoly.polyline.vertices.ToList();
                                                                ReversePolyVertices(ref revList);
                                                                addArr.AddRange(revList);
                                                            }
                                                            else
                                                            {
                                                                addArr.AddRange(rPoly.polyline.vertices.ToList());
                                                            }
                                                            verts.AddRange(addArr);

                                                            // curpId moves to the new piece, so the next search
                                                            // uses its cells.
                                                            lastpId = curpId;
                                                            curpId = rPoly.polyline.ObjectId;

                                                            visitedIds.Add(rPoly.polyline.ObjectId);
                                                            visitedDir.Add(new PolyDir() { ObjectId = rPoly.polyline.ObjectId, IsReversed = rPoly.isReversed });
                                                            lastPt = verts.Last();
                                                            lastNextPt = verts[verts.Count - 2];

                                                            // The walk closes when it returns to the start point
                                                            // within g_precision.
                                                            if (PointsMatch(VxToPointD(startPt), VxToPointD(lastPt), g_precision))
                                                            {
                                                                verts.RemoveAt(verts.Count() - 1);
                                                                polyfinished = true;
                                                                // On closing, the marker gets every new vertex.
                                                                // Otherwise the last vertex is left out, because the
                                                                // next piece starts with it.
                                                                for (int vi = 0; vi < addArr.Count; vi++)
                                                                {
                                                                    Vertex2d vx = addArr[vi];
                                                                    pline.AddVertex(new Vertex2d(vx.x, vx.y, 0.0));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                for (int vi = 0; vi < addArr.Count - 1; vi++)
                                                                {
                                                                    Vertex2d vx = addArr[vi];
                                                                    pline.AddVertex(new Vertex2d(vx.x, vx.y, 0.0));
                                                                }
                                                            }
                                                            // The marker is refreshed in the drawing only once
                                                            // it has more than two vertices.
                                                            if (pline.vertices.Count > 2)
                                                            {
                                                                doc.Database.UpdateEntity(pline);
                                                            }
                                                        }
                                                    }

                                                    // The marker is erased whatever the outcome of the
                                                    // attempt.
                                                    doc.Database.RemoveEntity(pline.ObjectId);

                                                    // The reversed attempt always ends the loop, and a
                                                    // loop it closes is kept without an orientation
                                                    // check.
                                                    if (failedStart)
                                                    {
                                                        break;
                                                    }

                                                    if (polyfinished)
                                                    {
                                                        // A forward loop that isPolygonCW accepts is final;
                                                        // one with the other orientation is retried in
                                                        // reverse.
                                                        if (isPolygonCW(verts))
                                                        {
                                                            break;
                                                        }
                                                        failedStart = true;
                                                    }
                                                    else
                                                    {
                                                        failedStart = true;
                                                    }
                                                }

                                                if (polyfinished)
                                                {
                                                    // polyfinished is always true at this point, so the
                                                    // layer is always "polygon" and failedCount never
                                                    // increases.
                                                    Polyline polygon = new Polyline(verts, polyfinished);
                                                    polygon.Layer = polyfinished ? "polygon" : "failed";
                                                    doc.Database.AppendEntity(polygon);
                                                    doc.Editor.Regen();
                                                    if (polyfinished)
                                                    {
                                                        polygonCount++;
                                                    }
                                                    else
                                                    {
                                                        failedCount++;
                                                    }
                                                }
                                                else
                                                {
                                                    // Single-candidate pieces from both failed attempts
                                                    // are barred as starts for the rest of the pass.
                                                    polyFails.AddRange(tmpIds);
                                                }

                                                if (polyfinished)
                                                {
                                                    // Every piece of the loop is barred as a start, but
                                                    // it can still be walked as part of another loop.
                                                    polyIds.AddRange(visitedIds);
                                                    foreach (var vd in visitedDir)
                                                    {
                                                        // The first finished loop through a piece fixes its
                                                        // direction in goodReverse. A later loop that walks
                                                        // it the other way marks it in objInside, after
                                                        // which it takes no part in any walk.
                                                        if (goodReverse.ContainsKey(vd.ObjectId))
                                                        {
                                                            if (goodReverse[vd.ObjectId] != vd.IsReversed)
                                                            {
                                                                objInside.Add(vd.ObjectId);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            goodReverse.Add(vd.ObjectId, vd.IsReversed);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    ProgressBar.Hide();
                }
            }
        }

        /// <summary>
        /// Result of GetPolygonPlacement. Inside means A lies in B, and Containing means A holds B.
        /// </summary>
        protected enum PolygonPlacement { Inside, Containing, Outside }
        
        /// <summary>
        /// Classifies polygon A against polygon B by testing every vertex of each against the other
        /// (arcs are first split into chords). Inside means all of A's vertices lie in B but not
        /// all of B's lie in A; Containing is the reverse; every other case, including both or
        /// neither, is reported as Outside.
        /// </summary>
        protected PolygonPlacement GetPolygonPlacement(List<Vertex2d> polyAin, List<Vertex2d> polyBin)
        {
            List<Vertex2d> polyA = SegmentizePolyArc(polyAin);
            List<Vertex2d> polyB = SegmentizePolyArc(polyBin);
            PolygonPlacement res = PolygonPlacement.Outside;
            bool firstTest = true;
            foreach (var vx in polyA)
            {
                // Stops at the first vertex of A that is outside B. Vertices on B's boundary can
                // test either way, as isPointInsidePolygon shows, so polygons that share vertices
                // can fall through to Outside.
                if (!isPointInsidePolygon(vx, polyB.ToArray()))
                {
                    firstTest = false;
                    break;
                }
            }

            bool secondTest = true;
            foreach (var vx in polyB)
            {
                if (!isPointInsidePolygon(vx, polyA.ToArray()))
                {
                    secondTest = false;
                    break;
                }
            }
            if (firstTest && !secondTest)
            {
                res = PolygonPlacement.Inside;
            }
            else if (secondTest && !firstTest)
            {
                res = PolygonPlacement.Containing;
            }
            return res;
        }
        /// <summary>
        /// Absolute shoelace area with the closing edge included. Bulges are ignored.
        /// </summary>
        protected double PolygonArea(Polyline poly)
        {
            /// only for polyline
            double areasum = 0;
            // s is the last index, so the method needs at least one vertex. If the last vertex
            // repeats the first, the closing term adds 0. The unit square (0,0), (1,0), (1,1),
            // (0,1) gives 0.5 × |2| = 1.
            int s = poly.vertices.Count() - 1;

            for (int i = 0; i < s; i++)
            {
                areasum += poly.vertices[i].x * poly.vertices[i + 1].y - poly.vertices[i + 1].x * poly.vertices[i].y;
            }
            areasum += poly.vertices[s].x * poly.vertices[0].y - poly.vertices[0].x * poly.vertices[s].y;

            return Math.Abs(0.5 * areasum);
        }

        /// <summary>
        /// Sums the straight distances between consecutive vertices. Bulges are ignored, and a
        /// closed polyline's closing edge is counted only if its first vertex is repeated at the
        /// end.
        /// </summary>
        protected double LineLength(Polyline poly)
        {
            double retval = 0;
            int s = poly.vertices.Count() - 1;

            for (int i = 0; i < s; i++)
            {
                retval += Math.Sqrt(Math.Pow(poly.vertices[i + 1].x - poly.vertices[i].x, 2.0) +
                    Math.Pow(poly.vertices[i + 1].y - poly.vertices[i].y, 2.0));
            }
            return retval;
        }

        protected void AddVertexToList(Vertex2d vx, ref List<Vertex2d> lst)
        {
            // A vertex is appended only when it differs from the previous one, so slicing never
            // produces zero-length segments.
            if (lst.Count == 0 || !PointsMatch(VxToPointD(vx), VxToPointD(lst.Last()), g_precision))
                lst.Add(vx);
        }

        /// <summary>
        /// Computes the arc for a bulge by a trigonometric route. ang is half the included angle
        /// (bulge = tan(θ/4)), and the centre lies from p1 in the direction of the chord angle plus
        /// π/2 − ang. For p1 = (0,0), p2 = (2,0) and bulge 1, it gives centre (1,0), radius 1 and
        /// angles 180 to 360 degrees, the same as BulgeToArc.
        /// </summary>
        protected void BulgeToArc2(double bulge, Vertex2d p1, Vertex2d p2,
            ref Vertex2d center, ref double radius, ref double sAng, ref double eAng)
        {
            double ang = 2 * Math.Atan(bulge);
            // hypAngLen = (chord / 2) / sin(ang). Its sign follows the bulge and its absolute
            // value is the radius; a zero bulge divides by zero.
            double hypAngLen = new Vector3(p2.x - p1.x, p2.y - p1.y, 0).Length / 2.0 / Math.Sin(ang);

            double angleOffset = Math.PI / 2.0 - ang + Math.Atan2((p2.y - p1.y), (p2.x - p1.x));

            center.x = p1.x + (hypAngLen) * Math.Cos(angleOffset);
            center.y = p1.y + (hypAngLen) * Math.Sin(angleOffset);

            radius = Math.Abs(hypAngLen);


            // A negative bulge swaps which end is the start, so the returned arc always runs
            // counter-clockwise with eAng ≥ sAng.
            if (bulge < 0)
            {
                sAng = Math.Atan2(p2.y - center.y, p2.x - center.x);
                eAng = Math.Atan2(p1.y - center.y, p1.x - center.x);
            }
            else
            {
                eAng = Math.Atan2(p2.y - center.y, p2.x - center.x);
                sAng = Math.Atan2(p1.y - center.y, p1.x - center.x);
            }

            if (eAng < sAng)
                eAng += 2 * Math.PI;

            sAng = sAng * 180.0 / Math.PI;
            eAng = eAng * 180.0 / Math.PI;
        }

        /// <summary>
        /// Computes the arc for a bulge between p1 and p2. A negative bulge swaps the endpoints so
        /// the arc always runs counter-clockwise from the new start, with angles in degrees and
        /// eAng ≥ sAng. The sagitta is ds = half-chord × |bulge|. For example, chord 2 with bulge 1
        /// gives ds = 1 and radius 1.
        /// </summary>
        protected void BulgeToArc(double bulge, Vertex2d p1, Vertex2d p2,
            ref Vertex2d center, ref double radius, ref double sAng, ref double eAng)
        {
            double x1, y1, x2, y2;

            x1 = p1.x;
            y1 = p1.y;
            x2 = p2.x;
            y2 = p2.y;

            // With a negative bulge the end points are swapped, so the counter-clockwise arc
            // computed below runs from p2 to p1.
            if (bulge < 0.0)
            {
                double tmpVar;
                tmpVar = x1;
                x1 = x2;
                x2 = tmpVar;
                tmpVar = y1;
                y1 = y2;
                y2 = tmpVar;
            }

            double x, y, Cx, Cy;
            Vector3 vPt = new Vector3(x2, y2, 0.0) - new Vector3(x1, y1, 0.0);
            double stLen = vPt.Length;
            // ds is the sagitta, the height of the arc above the chord midpoint. For a chord of 2
            // with bulge 0.5, ds = 0.5 and the radius works out to (1 + 0.25) / 1 = 1.25.
            double ds = stLen / 2.0 * Math.Abs(bulge);
            // Radius from half-chord c and sagitta s: r = (c² + s²) / (2s). A zero bulge divides
            // by zero here, so callers pass only bulged vertices.
            radius = ((stLen / 2.0) * (stLen / 2.0) + ds * ds) / (2 * ds);
            vPt *= 0.5;
            Vector3 vPt2 = new Vector3(vPt);


            // Turns the half-chord a quarter turn counter-clockwise, so that it points to the left
            // of the travel direction x1→x2.
            x = vPt2.X;
            vPt2.X = -vPt2.Y;
            vPt2.Y = x;

            vPt2 = ~vPt2;
            // The centre sits on that perpendicular through the chord midpoint, at radius − ds
            // from it. For the chord (0,0)–(2,0) with bulge 0.5, this gives (1, 0.75), and the arc
            // dips to (1, −0.5).
            vPt2 = new Vector3(x1, y1, 0.0) + vPt + vPt2 * (radius - ds);

            Cx = vPt2.X;
            Cy = vPt2.Y;

            Vector3 vPt3 = new Vector3(x1, y1, 0.0) - vPt2;
            // The start and end angles are measured from the centre to the end points, which may
            // have been swapped.
            sAng = Math.Atan2(vPt3.Y, vPt3.X);

            Vector3 vPt4 = new Vector3(x2, y2, 0.0) - vPt2;
            eAng = Math.Atan2(vPt4.Y, vPt4.X);

            // Keeps eAng ≥ sAng so the arc always sweeps counter-clockwise from start to end. In
            // the bulge 0.5 example the angles are about −143.13 and −36.87 degrees.
            if (eAng < sAng)
                eAng = eAng + 2.0 * Math.PI;

            sAng *= 180.0 / Math.PI;
            eAng *= 180.0 / Math.PI;

            center.x = Cx;
            center.y = Cy;
        }

        /// <summary>
        /// Adds the straight segment p1→p2 to ptList as a new Line on layer "clean" with a fresh
        /// id. It is skipped if its ends match within g_precision or if it is already present in
        /// either direction. Bulges of p1 and p2 are ignored.
        /// </summary>
        protected void AddLineToList(Vertex2d p1, Vertex2d p2, ref List<Entity> ptList)
        {
            Vector3 cPt = new Vector3(p2.x - p1.x, p2.y - p1.y, 0.0);
            // A line shorter than g_precision would merge its own endpoints, so the tolerance
            // drops to 0.3 times its length for all later comparisons.
            if (cPt.Length < g_precision && cPt.Length > 0.00001)
            {
                /// total mismatch;                
                g_precision = cPt.Length * 0.3;
            }

            // After any shrink above, a segment whose ends still fall inside the box tolerance is
            // skipped. For example, a 0.05 line sets g_precision to 0.015 and is then kept.
            if (PointsMatch(p1, p2, g_precision))
            {
                return;
            }

            Line line = new Line(this.VxToPoint3d(p1), this.VxToPoint3d(p2));
            line.Layer = "clean";
            line.ObjectId = idGen++;
            updateLineExtent(ref line);
            // Each check scans the whole of ptList, so building a list this way is quadratic in
            // its length.
            if (CheckNoDuplicates(line, ptList))
                ptList.Add(line);
        }

        /// <summary>
        /// Adds the bulged segment p1→p2 as an Arc using p1's bulge, which must be non-zero.
        /// BulgeToArc makes every arc counter-clockwise, so a negative-bulge segment is stored with
        /// its ends swapped.
        /// </summary>
        protected void AddArcToList(Vertex2d p1, Vertex2d p2, ref List<Entity> ptList)
        {
            if (PointsMatch(p1, p2, g_precision))
            {
                return;
            }

            double r = 0.0;
            double sAng = 0.0;
            double eAng = 0.0;
            Vertex2d cen = new Vertex2d();

            BulgeToArc(p1.bulge, p1, p2, ref cen, ref r, ref sAng, ref eAng);
            // The arc's angles come from BulgeToArc and are in degrees.
            Arc arc = new Arc(new Point3d(cen.x, cen.y, 0.0), r,
                sAng, eAng);
            arc.Layer = "clean";
            arc.ObjectId = idGen++;
            updateArcExtent(ref arc);
            if (CheckNoDuplicates(arc, ptList))
                ptList.Add(arc);
        }

        /// <summary>
        /// Adds an arc from a centre, a radius and angles in degrees, on layer "clean" with a fresh
        /// id, unless it is too small or a geometric duplicate.
        /// </summary>
        protected void AddArcToList(Vertex2d center, double radius, double sAng, double eAng,
            ref List<Entity> ptList)
        {
            // Arcs with sweep × radius below 0.01 are dropped. The sweep is in degrees, so this is
            // not the true arc length.
            if ((Math.Abs(eAng - sAng) * radius) < 0.01)
                return;


            // For example, a 0.5 degree sweep on radius 0.01 gives 0.005 and was dropped above.
            Arc arc = new Arc(new Point3d(center.x, center.y, 0.0), radius,
                sAng, eAng);
            arc.Layer = "clean";
            arc.ObjectId = idGen++;
            updateArcExtent(ref arc);
            if (CheckNoDuplicates(arc, ptList))
                ptList.Add(arc);
        }

        /// <summary>
        /// Adds a spline on layer "clean" with a fresh id. Fewer than two control points, or a
        /// first pair within g_precision, adds nothing. Unlike the line and arc helpers, it does no
        /// duplicate check.
        /// </summary>
        protected void AddSplineToList(int ndegree, List<Point3d> cpts, List<double> kv, ref List<Entity> ptList)
        {
            if (cpts.Count < 2 || PointsMatch(cpts[0], cpts[1], g_precision))
                return;

            Spline sp = new Spline(ndegree, new List<Point3d>(), cpts, kv);
            sp.Layer = "clean";
            sp.ObjectId = idGen++;
            updateSplineExtent(ref sp);
            ptList.Add(sp);
        }

        /// <summary>
        /// Point at startAngle degrees on the arc's circle. For centre (0,0), radius 2 and
        /// startAngle 90, it is (0,2) up to rounding in the cosine.
        /// </summary>
        protected Point3d GetArcStartPoint(Arc arc)
        {
            Vector3 centPt = new Vector3(arc.center.x, arc.center.y, 0.0);
            Vector3 addPt = new Vector3(arc.radius * Math.Cos(arc.startAngle * Math.PI / 180.0),
                arc.radius * Math.Sin(arc.startAngle * Math.PI / 180.0),0.0);
            centPt += addPt;
            return new Point3d(centPt.X, centPt.Y, 0);
        }

        /// <summary>
        /// The same construction at endAngle.
        /// </summary>
        protected Point3d GetArcEndPoint(Arc arc)
        {
            Vector3 centPt = new Vector3(arc.center.x, arc.center.y, 0.0);
            Vector3 addPt = new Vector3(arc.radius * Math.Cos(arc.endAngle * Math.PI / 180.0),
                arc.radius * Math.Sin(arc.endAngle * Math.PI / 180.0), 0.0);
            centPt += addPt;
            return new Point3d(centPt.X, centPt.Y, 0);
        }

        /// <summary>
        /// Bulge is tan(sweep/4), with the sign set by direction. For example, a 180 degree arc
        /// gives 1.
        /// </summary>
        protected double GetBulgeFromArc(Arc arc, bool isCCW)
        {
            // A 90 degree sweep gives tan(22.5°) ≈ 0.4142. The arc's angles must be in degrees.
            double bulge = Math.Tan((arc.endAngle - arc.startAngle) * Math.PI / 180/ 4) * ((isCCW) ? 1 : -1);
            return bulge;
        }

        /// <summary>
        /// Direction of travel where a walk along the arc begins. Counter-clockwise walks start at
        /// the arc's start point and head along the radius turned +90 degrees; clockwise walks
        /// start at its end point and head along the radius turned −90 degrees. For centre (0,0),
        /// radius 1 and startAngle 0, the counter-clockwise result points along (0,1).
        /// </summary>
        protected Vector3 GetArcStartTangent(Arc arc, bool isCCW)
        {
            Vector3 tgVec;
            if (isCCW)
            {
                var cPt = GetArcStartPoint(arc);
                tgVec = new Vector3(-(cPt.y - arc.center.y), cPt.x - arc.center.x,0);
            }
            else
            {
                var cPt = GetArcEndPoint(arc);
                tgVec = new Vector3(cPt.y - arc.center.y, -(cPt.x - arc.center.x), 0);
            }

            tgVec = ~tgVec;
            return tgVec;
        }

        /// <summary>
        /// Direction of travel where a walk along the arc ends. It is taken at the arc's end point
        /// for counter-clockwise walks and at its start point for clockwise ones, with the same
        /// quarter turns as GetArcStartTangent.
        /// </summary>
        protected Vector3 GetArcEndTangent(Arc arc, bool isCCW)
        {
            Vector3 tgVec;
            if (isCCW)
            {
                var cPt = GetArcEndPoint(arc);
                tgVec = new Vector3(-(cPt.y - arc.center.y), cPt.x - arc.center.x, 0);
            }
            else
            {
                var cPt = GetArcStartPoint(arc);
                tgVec = new Vector3(cPt.y - arc.center.y, -(cPt.x - arc.center.x), 0);
            }

            tgVec = ~tgVec;
            return tgVec;
        }

        /// <summary>
        /// Heading of the bulged segment p1→p2 as it leaves p1. BulgeToArc swaps the ends for a
        /// negative bulge, so its arc then starts at p2. Finding the start point at p2 means the
        /// segment runs clockwise, and the tangent is then taken at p1 with the clockwise turn.
        /// </summary>
        protected Vector3 GetArcStartTangent(Vertex2d p1, Vertex2d p2)
        {
            Arc arc = new Arc();
            /// bulge to arc start agle
            {
                Vertex2d center = new Vertex2d();
                double sAng = 0.0;
                double eAng = 0.0;
                double r = 0.0;
                BulgeToArc(p1.bulge, p1, p2, ref center, ref r, ref sAng, ref eAng);
                Arc arc1 = new Arc();
                arc1.center = this.VxToPoint3d(center);
                arc1.startAngle = sAng;
                arc1.endAngle = eAng;
                arc1.radius = r;
                arc = arc1;
            }

            Point3d cPt = GetArcStartPoint(arc);
            bool isCCW = true;
            if (PointsMatch(cPt, this.VxToPoint3d(p2), this.g_precision))
            {
                isCCW = false;
            }
            return GetArcStartTangent(arc, isCCW);
        }

        /// <summary>
        /// Heading of the bulged segment p1→p2 as it arrives at p2. For a negative bulge the arc
        /// from BulgeToArc ends at p1, which the check below detects, so the tangent is taken at
        /// p2, the arc's start, with the clockwise turn.
        /// </summary>
        protected Vector3 GetArcEndTangent(Vertex2d p1, Vertex2d p2)
        {
            Arc arc = new Arc();
            /// bulge to arc start agle
            {
                Vertex2d center = new Vertex2d();
                double sAng = 0.0;
                double eAng = 0.0;
                double r = 0.0;
                BulgeToArc(p1.bulge, p1, p2, ref center, ref r, ref sAng, ref eAng);
                Arc arc1 = new Arc();
                arc1.center = this.VxToPoint3d(center);
                arc1.startAngle = sAng;
                arc1.endAngle = eAng;
                arc1.radius = r;
                arc = arc1;
            }

            Point3d cPt = GetArcEndPoint(arc);
            bool isCCW = true;
            if (PointsMatch(cPt, this.VxToPoint3d(p1), this.g_precision))
            {
                isCCW = false;
            }
            return GetArcEndTangent(arc, isCCW);
        }

        /// <summary>
        /// Reverses vertex order and moves each bulge onto the vertex that now starts that segment,
        /// flipping its sign. The last vertex gets 0. The list gets copies of the vertices, so the
        /// piece they came from keeps its bulges.
        /// </summary>
        protected void ReversePolyVertices(ref List<Vertex2d> vert)
        {
            // The Select builds new vertex objects before reversing, so the assignments below
            // leave the caller's vertices alone. The list needs at least one vertex, because
            // Last() throws on an empty list.
            vert = vert.Select(v => new Vertex2d(v.x, v.y, v.bulge)).Reverse().ToList();
            for (int i = 0; i < vert.Count - 1; i++)
            {
                // For A (bulge 0.5), B (bulge 0), C, reversed to C, B, A: C gets −0 = 0 from B,
                // and B gets −0.5 from A, so the segment B→A bends the same way A→B did.
                vert[i].bulge = -vert[i + 1].bulge;
            }
            int c = vert.Count;
            vert.Last().bulge = 0.0;
        }

        /// <summary>
        /// Records whether piece ObjectId was walked reversed in a loop attempt. Finished loops
        /// copy these records into goodReverse.
        /// </summary>
        protected struct PolyDir
        {
            public int ObjectId;
            public bool IsReversed;
        }

        /// <summary>
        /// A candidate piece for the next step of a walk, with the direction in which it must be
        /// walked to continue from the current end.
        /// </summary>
        protected struct PolyOriented
        {
            public Polyline polyline;
            public bool isReversed;
        }

        /// <summary>
        /// Lines match with endpoints in either order. Arcs match only when the endpoints and
        /// bulges agree in the same direction, or in the opposite direction with opposite bulges.
        /// </summary>
        protected bool ObjectsGeomMatch(Entity en1, Entity en2)
        {
            // Entities of different types never match, so a circle and a full arc over it are not
            // duplicates.
            if (en1.GetType() != en2.GetType())
                return false;

            bool res = false;
            if (en1.GetType() == typeof(Line))
            {
                Line line1 = (Line)en1;
                Line line2 = (Line)en2;
                if ((PointsMatch(line1.startPt, line2.startPt, g_precision) && (PointsMatch(line1.endPt, line2.endPt, g_precision))) ||
                    (PointsMatch(line1.startPt, line2.endPt, g_precision) && (PointsMatch(line1.endPt, line2.startPt, g_precision)))
                    )
                {
                    res = true;
                }
            }
            else if (en1.GetType() == typeof(Arc))
            {
                Arc arc1 = (Arc)en1;
                Arc arc2 = (Arc)en2;
                // Both bulges are taken as counter-clockwise, so each depends only on its arc's
                // sweep.
                double bulge1 = GetBulgeFromArc(arc1, true);
                double bulge2 = GetBulgeFromArc(arc2, true);
                Point3d a1 = GetArcStartPoint(arc1);
                Point3d a2 = GetArcStartPoint(arc2);
                Point3d b1 = GetArcEndPoint(arc1);
                Point3d b2 = GetArcEndPoint(arc2);
                if ((PointsMatch(a1, a2, g_precision) && (PointsMatch(b1, b2, g_precision)) && ((Math.Abs(bulge1 - bulge2) < 0.01)) ||
                    (PointsMatch(a1, b2, g_precision) && (PointsMatch(b1, a2, g_precision)) && ((Math.Abs(bulge1 + bulge2) < 0.01))
                    )))
                {
                    res = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Returns false when any entry with a different ObjectId has matching geometry, so an
        /// entity already in the list is not compared with itself. Each call scans the whole list.
        /// </summary>
        protected bool CheckNoDuplicates(Entity ent, List<Entity> entArr)
        {
            bool noDuplicates = true;
            foreach (var en in entArr)
            {
                if (ent.ObjectId != en.ObjectId)
                if (ObjectsGeomMatch(ent, en))
                {
                    noDuplicates = false;
                    break;
                }
            }
            return noDuplicates;
        }

        /// <summary>
        /// Turns one entity into lines and arcs appended to segEntities, with fresh ids and
        /// duplicates dropped. Blocks recurse, splines become 49 chords from 50 points, and closed
        /// polylines gain a straight closing edge.
        /// </summary>
        protected void ClassifyObject(Entity ent, ref List<Entity> segEntities)
        {
            // A block reference is expanded through the active document's database, and each
            // contained entity is classified in turn, recursing through nested blocks.
            if (ent.GetType() == typeof(BlockRef))
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                BlockRef curBlk = (BlockRef)(ent);
                List<Entity> curEnts = doc.Database.GetBlockRefEntities(curBlk);
                foreach (var enit in curEnts)
                {
                    if (enit != null)
                    {
                        ClassifyObject(enit, ref segEntities);
                    }
                }
            }
            else
            if (ent.GetType() == typeof(Spline))
            {
                Spline sp2 = (Spline)ent;
                // 50 points give 49 chords. Each goes through AddLineToList, which can shrink
                // g_precision and drops duplicates.
                List<Point3d> sp2par = sp2.GetInterpolatedPoints(50);

                for (int j = 0; j < sp2par.Count - 1; j++)
                {
                    AddLineToList(Point3dToVx(sp2par[j]), Point3dToVx(sp2par[j + 1]), ref segEntities);
                }
            }
            else
            if (ent.GetType() == typeof(Polyline) || ent.GetType() == typeof(Polyline3D))
            {
                Polyline pline;

                if (ent.GetType() == typeof(Polyline3D))
                {
                    pline = new Polyline();
                    Polyline3D dpoly = (Polyline3D)ent;
                    foreach (Point3d p3d in dpoly.points)
                    {
                        pline.AddVertex(new Vertex2d(p3d.x, p3d.y, 0));
                    }

                    // A flattened 3D polyline is always treated as open.
                    pline.closed = false;
                }
                else
                    pline = (Polyline)ent;

                // Segment i uses the bulge of vertex i: 0 makes a line and any other value makes
                // an arc.
                for (int i = 0; i < pline.vertices.Count() - 1; i++)
                {
                    if (pline.vertices[i].bulge == 0.0)
                    {
                        AddLineToList(pline.vertices[i], pline.vertices[i + 1], ref segEntities);
                    }
                    else
                    {
                        AddArcToList(pline.vertices[i], pline.vertices[i + 1], ref segEntities);
                    }
                }

                if (pline.closed)
                {
                    int count = pline.vertices.Count();
                    AddLineToList(pline.vertices[count - 1], pline.vertices[0], ref segEntities);
                }
            }
            else
            {
                // Any other entity is added as it is. Types other than Line and Arc, such as
                // Circle, keep their own ObjectId, and since ObjectsGeomMatch only compares lines
                // and arcs, a circle is never found to be a duplicate.
                bool nonDupl = true;

                if (ent.GetType() == typeof(Line))
                {
                    Line line = (Line)ent;
                    Point3d s_p = line.startPt;
                    Point3d e_p = line.endPt;
                    Vector3 a_p = new Vector3(e_p.x - s_p.x, e_p.y - s_p.y, 0.0);
                    if (a_p.Length < g_precision && a_p.Length > 0.00001)
                    {
                        /// total mismatch;                
                        g_precision = a_p.Length * 0.3;
                    }

                    // A line whose ends fall within g_precision is dropped, though it still
                    // receives a fresh id.
                    if (PointsMatch(s_p, e_p, g_precision))
                    {
                        nonDupl = false;
                    }
                    // Reused lines and arcs get a fresh id too, so ids from separate blocks or
                    // entities never collide in the grid index.
                    line.ObjectId = idGen++;
                }
                else if (ent.GetType() == typeof(Arc))
                {
                    Arc arc = (Arc)ent;
                    Point3d s_p = this.GetArcStartPoint(arc);
                    Point3d e_p = this.GetArcEndPoint(arc);
                    // An arc whose start and end points coincide, such as a full 0 to 360 degree
                    // arc, is dropped here.
                    if (PointsMatch(s_p, e_p, g_precision))
                    {
                        nonDupl = false;
                    }
                    arc.ObjectId = idGen++;
                }

                if (nonDupl)
                {
                    if (!CheckNoDuplicates(ent, segEntities))
                        nonDupl = false;
                }

                if (nonDupl)
                {
                    segEntities.Add(ent);
                }
            }
        }

        /// <summary>
        /// Collects the closed loops that can be traced from the entities in objArr and fills
        /// outPts with the loops that contain pt. outPts[0] is the closest loop around pt, and each
        /// later entry is a loop found inside it. When objArr holds more than spmaxsegs ids, only
        /// the spmaxsegs entities whose extent centres lie nearest to pt are used.
        /// </summary>
        public void GetPolygonAroundPoint(Vertex2d pt, int[] objArr, 
            int spmaxsegs,
            out List<List<Vertex2d>> outPts)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            // outPts is created empty, so a caller that finds nothing around pt gets an empty
            // list.
            outPts = new List<List<Vertex2d>>();
            // pts holds loops that do not contain pt and were found before any loop around pt, so
            // they can be placed as holes later.
            List<List<Vertex2d>> pts = new List<List<Vertex2d>>();
            int tmax = 0;

            List<int> objList;
            // Sorting by distance from the extent centre keeps the nearby geometry even when the
            // selection is large. For example, with spmaxsegs = 500 and 2000 ids, only the 500
            // nearest entities take part.
            if (objArr.Length > spmaxsegs)
            {
                List<ObjectWithDistance> distArr = new List<ObjectWithDistance> { };
                foreach (var objId in objArr)
                {
                    // Only live entities are ranked, and the others are left out before the cap is
                    // applied.
                    Entity ent = doc.Database.GetEntity(objId);
                    if (ent != null && !ent.IsErased)
                    if (ent != null && !ent.IsErased)
                    {
                        // Distance is measured from pt to the centre of each entity's extent, so
                        // an entity is ranked by its centre, not by its nearest point.
                        Vertex2d eVx = new Vertex2d(0.5 * (ent.Extent.x1 + ent.Extent.x2),
                        0.5 * (ent.Extent.y1 + ent.Extent.y2), 0.0);
                        var vDist = new Vector3(eVx.x - pt.x, eVx.y - pt.y, 0.0);
                        ObjectWithDistance ow = new ObjectWithDistance(ent.ObjectId, vDist.Length);
                        distArr.Add(ow);
                    }
                }
                int smax = spmaxsegs;
                var objxx = distArr;
                var objDa = objxx.OrderBy((o) => o.Distance).Select((a) => a.ObjId);

                var objDist = objDa.ToList();
                int objDistC = objDist.Count;
                // Caps the list at spmaxsegs; if there are fewer live entities, all of them are
                // kept.
                objDistC = (objDistC > smax) ? smax : objDistC;
                objList = objDist.GetRange(0, objDistC);
            }
            else
            {
                // Small selections use every id as given. Erased or missing entities are filtered
                // in the loop below.
                objList = new List<int>(objArr);
            }

            // Receives the split pieces: lines and arcs broken at every intersection, with no
            // geometric duplicates among them.
            List<Entity> segEntities = new List<Entity>();

            // start construct polygons
            {
                if (objList.Count > 0)
                {
                    // Show2 and SetPos2 drive the progress bar used by this method.
                    ProgressBar.Show2("Cleaning topology...");

                    int i = 0;
                    int ssCount = objList.Count;

                    // objPtsSeg receives the simple pieces produced by ClassifyObject.
                    List<Entity> objPtsSeg = new List<Entity>();
                    foreach (int objId in objList)
                    {
                        ProgressBar.SetPos2((int)((i / (double)ssCount) * 100.0));
                        i++;

                        Entity curEnt = doc.Database.GetEntity(objId);

                        if (curEnt != null && !curEnt.IsErased)
                        {
                            if (curEnt != null)
                            {
                                if (curEnt.GetType() == typeof(Line) || curEnt.GetType() == typeof(Polyline)
                                    || curEnt.GetType() == typeof(Polyline3D) || curEnt.GetType() == typeof(Arc) || curEnt.GetType() == typeof(Circle)
                                    || curEnt.GetType() == typeof(BlockRef) || curEnt.GetType() == typeof(Spline))
                                {
                                    // Splines and polylines are broken into single lines or arcs
                                    // here, and block references are expanded recursively. After
                                    // this step objPtsSeg holds only simple entities, each with a
                                    // fresh id.
                                    ClassifyObject(curEnt, ref objPtsSeg);
                                }
                            }
                        }
                    }

                    ProgressBar.Hide2();
                    ProgressBar.Show2("Exploding entities...");

                    i = 0;
                    ssCount = objPtsSeg.Count;

                    // The second pass cuts each piece at the points where other pieces cross it
                    // and puts the sub-pieces into segEntities.
                    foreach (Entity curEnt in objPtsSeg)
                    {
                        ProgressBar.SetPos2((int)((i / (double)ssCount) * 100.0));
                        i++;

                        // Holds the hits on this piece from all other pieces; equal tVal values
                        // are kept once.
                        List<EntitySegment> iseg = new List<EntitySegment>();

                        // This is quadratic in the number of pieces. The spmaxsegs limit above is
                        // what keeps it bounded.
                        foreach (Entity cEnt in objPtsSeg)
                        {
                            // A piece is never tested against itself.
                            if (cEnt.ObjectId != curEnt.ObjectId)
                            {
                                if (curEnt.GetType() == typeof(Line))
                                {
                                    Line line = (Line)curEnt;
                                    List<EntitySegment> sgm;
                                    // Hits carry the parameter along this line, and the sort below
                                    // depends on it.
                                    if (checkLineIntersection(line, cEnt, out sgm))
                                    {
                                        foreach (var iSeg in sgm)
                                        {
                                            // Line intersections are deduplicated by parameter
                                            // only, so two other entities crossing at the same
                                            // point add a single split.
                                            if (!iseg.Any(sgp => sgp.tVal == iSeg.tVal))
                                                iseg.Add(iSeg);
                                        }
                                    }
                                }
                                else if (curEnt.GetType() == typeof(Arc))
                                {
                                    Arc arc = (Arc)curEnt;
                                    List<EntitySegment> sgm;
                                    // Hits carry polar angles in degrees about this arc's centre.
                                    if (checkArcIntersection(arc, cEnt, out sgm))
                                    {
                                        foreach (var iSeg in sgm)
                                        {
                                            if (!iseg.Any(sgp => sgp.tVal == iSeg.tVal))
                                                iseg.Add(iSeg);
                                        }
                                    }
                                }
                                else if (curEnt.GetType() == typeof(Circle))
                                {
                                    Circle circ = (Circle)curEnt;
                                    // A circle is checked as a 0 to 360 degree arc, so the same
                                    // angle-based hits come back.
                                    Arc arc = new Arc(circ.center, circ.radius, 0.0, 360.0);
                                    List<EntitySegment> sgm;
                                    if (checkArcIntersection(arc, cEnt, out sgm))
                                    {
                                        foreach (var iSeg in sgm)
                                        {
                                            if (!iseg.Any(sgp => sgp.tVal == iSeg.tVal))
                                                iseg.Add(iSeg);
                                        }
                                    }
                                }
                                else if (curEnt.GetType() == typeof(Spline))
                                {
                                    Spline sp = (Spline)curEnt;
                                    List<EntitySegment> sgm;
                                    if (checkSplineIntersection(sp, cEnt, out sgm))
                                    {
                                        foreach (var iSeg in sgm)
                                        {
                                            if (!iseg.Any(sgp => sgp.tVal == iSeg.tVal))
                                                iseg.Add(iSeg);
                                        }
                                    }
                                }
                            }
                        }

                        // A piece with hits is cut; one without hits is passed on whole in the
                        // else branch.
                        if (iseg.Count > 0)
                        {
                            if (curEnt.GetType() == typeof(Line))
                            {
                                // Splitting only works if the pieces are cut in order along the
                                // line. Parameters at or beyond the ends (0 or 1) are skipped, so
                                // an endpoint touching another entity never produces a zero-length
                                // piece.
                                iseg = iseg.OrderBy((k2) => k2.tVal).ToList();

                                // pLastPt walks along the line from its start, and each cut ends
                                // one sub-line and starts the next. For a line (0,0)–(10,0) cut at
                                // t 0.3 and 0.7, the sub-lines run from 0 to 3, 3 to 7 and 7 to 10
                                // along x.
                                Point3d startPt = ((Line)curEnt).startPt;
                                Point3d endPt = ((Line)curEnt).endPt;
                                Vertex2d pLastPt = new Vertex2d(startPt.x, startPt.y, 0.0);

                                foreach (var litm in iseg)
                                {
                                    if (litm.tVal <= 0 || litm.tVal >= 1.0)
                                        continue;
                                    // AddLineToList drops sub-lines whose ends match within
                                    // g_precision and any geometric duplicates, so two cuts very
                                    // close together leave no sliver.
                                    AddLineToList(pLastPt, litm.vx, ref segEntities);
                                    pLastPt = litm.vx;
                                }

                                // The last sub-line always runs to the line's own end point.
                                AddLineToList(pLastPt, Point3dToVx(endPt), ref segEntities);
                            }
                            else if (curEnt.GetType() == typeof(Arc))
                            {
                                // The sub-arcs share the arc's centre and radius and differ only
                                // in their angles.
                                Vertex2d cen = Point3dToVx(((Arc)curEnt).center);
                                double rad = ((Arc)curEnt).radius;

                                double startAngle = ((Arc)curEnt).startAngle;
                                double endAngle = ((Arc)curEnt).endAngle;

                                // The arc's end points feed the sentinel entries below.
                                Point3d startPt = GetArcStartPoint((Arc)curEnt);
                                Point3d endPt = GetArcEndPoint((Arc)curEnt);

                                // Arc tVal values are polar angles in degrees from atan2, which
                                // lie in (-180, 180], while the arc's own angles can fall outside
                                // that range. The two passes below drop hits within 0.1 degrees of
                                // either end and shift the others by 360 so they sort between
                                // startAngle and endAngle. For example, on an arc from 300 to 420
                                // a hit at -30 becomes 330.
                                EntitySegment faSg = new EntitySegment();
                                EntitySegment lastSg = new EntitySegment();
                                faSg.tVal = startAngle;
                                faSg.vx = Point3dToVx(startPt);
                                lastSg.tVal = endAngle;
                                lastSg.vx = Point3dToVx(endPt);

                                var iegr = new List<EntitySegment>(iseg);

                                // Hits within 0.1 degrees of the start angle are removed first, so
                                // the start point is not emitted twice. The +360 shift then
                                // applies to angles below the start.
                                iegr.RemoveAll((o) => Math.Abs(o.tVal - startAngle) < 0.1);
                                iseg = iegr.Select<EntitySegment, EntitySegment>((o) =>
                                {
                                    EntitySegment esg = new EntitySegment();
                                    esg.tVal = o.tVal + 360.0;
                                    esg.vx = o.vx;
                                    return (o.tVal - 0.01 < startAngle) ? esg : o;
                                }).ToList();

                                iegr = new List<EntitySegment>(iseg);
                                iegr.RemoveAll((o) => Math.Abs(o.tVal - endAngle) < 0.1);
                                iseg = iegr.Select<EntitySegment, EntitySegment>((o) =>
                                {
                                    EntitySegment esg = new EntitySegment();
                                    esg.tVal = o.tVal - 360.0;
                                    esg.vx = o.vx;
                                    return (o.tVal + 0.01 > endAngle) ? esg : o;
                                }).ToList();

                                // Adding both end angles as sentinels keeps the list well formed.
                                // The loop below skips them because of its strict bounds.
                                iseg.Add(faSg);
                                iseg.Add(lastSg);
                                iseg = iseg.OrderBy((k2) => k2.tVal).ToList();

                                foreach (var litm in iseg)
                                {
                                    if (litm.tVal <= startAngle || litm.tVal >= endAngle)
                                        continue;
                                    // Each cut ends one counter-clockwise sub-arc at that angle
                                    // and starts the next. AddArcToList drops tiny sub-arcs and
                                    // duplicates.
                                    AddArcToList(cen, rad, startAngle, litm.tVal, ref segEntities);
                                    startAngle = litm.tVal;
                                }

                                // The last sub-arc runs from the final cut to the arc's end angle.
                                AddArcToList(cen, rad, startAngle, endAngle, ref segEntities);
                            }
                            else if (curEnt.GetType() == typeof(Circle))
                            {
                                // A circle with hits becomes counter-clockwise sub-arcs that
                                // together cover 0 to 360 degrees.
                                Vertex2d cen = Point3dToVx(((Circle)curEnt).center);
                                double rad = ((Circle)curEnt).radius;

                                double startAngle = 0.0;
                                double endAngle = 360.0;

                                // A circle is handled as a 0 to 360 degree arc, so its
                                // intersection hits are split the same way as an arc's.
                                Arc arc1 = new Arc(new Point3d(cen.x, cen.y, 0), rad, startAngle, endAngle);

                                Point3d startPt = GetArcStartPoint(arc1);
                                Point3d endPt = GetArcEndPoint(arc1);

                                EntitySegment faSg = new EntitySegment();
                                EntitySegment lastSg = new EntitySegment();
                                faSg.tVal = startAngle;
                                faSg.vx = Point3dToVx(startPt);
                                lastSg.tVal = endAngle;
                                lastSg.vx = Point3dToVx(endPt);

                                var iegr = new List<EntitySegment>(iseg);

                                // For a circle hit at −90 degrees: it is not within 0.1 of 0, and
                                // −90.01 < 0, so it becomes 270. With the sentinels 0 and 360, the
                                // circle is cut into arcs from 0 to 270 and from 270 to 360.
                                iegr.RemoveAll((o) => Math.Abs(o.tVal - startAngle) < 0.1);
                                iseg = iegr.Select<EntitySegment, EntitySegment>((o) =>
                                {
                                    EntitySegment esg = new EntitySegment();
                                    esg.tVal = o.tVal + 360.0;
                                    esg.vx = o.vx;
                                    return (o.tVal - 0.01 < startAngle) ? esg : o;
                                }).ToList();

                                iegr = new List<EntitySegment>(iseg);
                                iegr.RemoveAll((o) => Math.Abs(o.tVal - endAngle) < 0.1);
                                iseg = iegr.Select<EntitySegment, EntitySegment>((o) =>
                                {
                                    EntitySegment esg = new EntitySegment();
                                    esg.tVal = o.tVal - 360.0;
                                    esg.vx = o.vx;
                                    return (o.tVal + 0.01 > endAngle) ? esg : o;
                                }).ToList();

                                iseg.Add(faSg);
                                iseg.Add(lastSg);
                                iseg = iseg.OrderBy((k2) => k2.tVal).ToList();

                                foreach (var litm in iseg)
                                {
                                    if (litm.tVal <= startAngle || litm.tVal >= endAngle)
                                        continue;
                                    AddArcToList(cen, rad, startAngle, litm.tVal, ref segEntities);
                                    startAngle = litm.tVal;
                                }

                                // The closing sub-arc ends at 360, the same point as 0, so the
                                // sub-arcs form a closed ring.
                                AddArcToList(cen, rad, startAngle, endAngle, ref segEntities);
                            }
                        }
                        else
                        {
                            // Pieces with no intersections are copied over as they are, unless an
                            // identical piece is already present. A circle becomes a full 360
                            // degree arc.
                            if (CheckNoDuplicates(curEnt,segEntities))
                            {
                                if (curEnt.GetType() == typeof(Circle))
                                {
                                    Circle circ = (Circle)curEnt;
                                    AddArcToList(Point3dToVx(circ.center), circ.radius, 0.0, 360.0, ref segEntities);
                                }
                                else
                                {
                                    // The piece object itself is passed on, with its current id.
                                    segEntities.Add(curEnt);
                                }
                            }
                        }
                    }

                    // In topology-clean mode the split pieces are written to the drawing and no
                    // loops are traced.
                    if (isPolygonTopoClean)
                    {
                        foreach (var lbArr in segEntities)
                        {
                            // Line and arc pieces go onto layer "Clean", and other pieces keep
                            // their layer. Every piece is appended, and the selected entities stay
                            // in the drawing.
                            if (lbArr.GetType() == typeof(Line) || lbArr.GetType() == typeof(Arc))
                            {
                                lbArr.Layer = "Clean";
                            }
                            doc.Database.AppendEntity(lbArr);
                        }
                        ProgressBar.Hide2();
                        return;
                    }

                    // The grid is sized so each cell holds roughly 200 pieces on average. For
                    // example, 1000 pieces gives (999 / 200) + 1 = 5, a 5 x 5 grid.
                    int gridSize = (segEntities.Count - 1) / 200 + 1;
                    var grid = new List<Entity>[gridSize, gridSize];
                    Dictionary<int, List<XYIndex>> indexAssoc = new Dictionary<int, List<XYIndex>>();

                    for (int gx = 0; gx < gridSize; gx++)
                    {
                        for (int gy = 0; gy < gridSize; gy++)
                        {
                            grid[gx, gy] = new List<Entity>();
                        }
                    }

                    // lrc starts inverted so the first extent sets every side.
                    Rect lrc = new Rect(99999999.0, 99999999.0,
                        -99999999.0, -99999999.0);

                    double maxw = 0.0;
                    double maxh = 0.0;

                    foreach (var ent in segEntities)  /// determine minmax
                    {
                        Rect rc = ent.Extent;
                        if ((rc.x2 - rc.x1) > maxw)
                        {
                            maxw = (rc.x2 - rc.x1);
                        }
                        if ((rc.y2 - rc.y1) > maxh)
                        {
                            maxh = (rc.y2 - rc.y1);
                        }

                        if (rc.x1 < lrc.x1)
                        {
                            lrc.x1 = rc.x1;
                        }
                        if (rc.y1 < lrc.y1)
                        {
                            lrc.y1 = rc.y1;
                        }
                        if (rc.x2 > lrc.x2)
                        {
                            lrc.x2 = rc.x2;
                        }
                        if (rc.y2 > lrc.y2)
                        {
                            lrc.y2 = rc.y2;
                        }
                    }

                    double lw = lrc.x2 - lrc.x1;
                    double lh = lrc.y2 - lrc.y1;
                    // The cell width and height come from the box around all pieces.
                    double lmaxw = lw / gridSize;
                    double lmaxh = lh / gridSize;

                    // The tiny epsilon keeps the entity at the far edge (x1 equal to the maximum)
                    // from getting an index of gridSize, which would fall outside the grid.
                    lmaxw += 0.0000000001;
                    lmaxh += 0.0000000001;

                    foreach (var ent in segEntities) /// put into grid cell
                    {
                        int xi = 0;
                        int yi = 0;
                        // Cells are chosen by the lower-left corner of each extent only. The 3x3
                        // neighbourhood gathered below is what lets a trace find pieces whose
                        // corner falls in an adjacent cell. A piece longer than one cell can still
                        // be missed.
                        getAreaIndex(ent, lrc.x1, lrc.y1, lmaxw, lmaxh, ref xi, ref yi);
                        grid[xi, yi].Add(ent);

                        List<XYIndex> xyArr = new List<XYIndex>();
                        xyArr.Add(new XYIndex(xi, yi));
                        var neigh = getNeighbours(xyArr.Last(), gridSize);
                        xyArr.AddRange(neigh);

                        // Each piece id maps to its own cell plus its valid neighbours. Ids must
                        // be unique here, which is why every piece got a fresh idGen id.
                        indexAssoc.Add(ent.ObjectId, xyArr);
                    }

                    // Holds pieces of loops already accepted. They are not used as starts again,
                    // though other walks may still pass through them.
                    List<int> polyIds = new List<int>();
                    // Holds pieces on the single-candidate chains of failed walks; they are never
                    // used as starts.
                    List<int> polyFails = new List<int>();
                    // A piece listed in goodIds was found running straight back against the
                    // incoming direction (a 180 degree turn) and is never chosen again.
                    List<int> goodIds = new List<int>();
                    // Stores the direction each piece was walked in its first completed loop. A
                    // later walk in the same direction is refused, so each side of a shared edge
                    // is used by only one loop.
                    Dictionary<int, bool> goodReverse = new Dictionary<int, bool>();
                    // Pieces that have been walked in both directions are excluded from all
                    // further tracing.
                    List<int> objInside = new List<int>();

                    ProgressBar.Hide2();
                    ProgressBar.Show2("Making polygons...");

                    int ii = 0;
                    int iiMax = segEntities.Count;
                    polyIds.Clear();
                    // Holds pieces that sat on a dead-end chain leading into a fork. These are
                    // never used as loop starts.
                    List<int> failsOnStart = new List<int>();
                    // Every piece is tried as the start of a loop, in the order in which
                    // segEntities holds them.
                    foreach (var poly1 in segEntities)
                    {
                        ProgressBar.SetPos2((int)((ii / (double)iiMax) * 100.0));
                        ii++;

                        // A piece is skipped as a start if any of the bookkeeping lists excludes
                        // it.
                        if (!objInside.Contains(poly1.ObjectId))
                        {
                            if (!polyIds.Any(oid => oid == poly1.ObjectId))
                            {
                                if (!polyFails.Any(oid => oid == poly1.ObjectId))
                                {
                                    if (!goodIds.Any(oid => oid == poly1.ObjectId))
                                    {
                                        if (!failsOnStart.Any(oid => oid == poly1.ObjectId))
                                        {
                                            bool failedStart = false;

                                            // Collects single-candidate pieces over both attempts.
                                            // If no closed loop results, they go into polyFails.
                                            List<int> tmpIds = new List<int>();
                                            bool failedPolyline;
                                            List<PolyDir> visitedDir;
                                            List<int> visitedIds;
                                            List<Vertex2d> verts;
                                            bool isArc;
                                            Vertex2d arcCenter;
                                            double arcRadius;
                                            bool polyfinished;
                                            // The first attempt walks the piece forward. If that
                                            // does not close, or closes with the wrong
                                            // orientation, a second attempt walks it reversed, and
                                            // the loop always ends after that second attempt.
                                            while (true)
                                            {
                                                // Set at the start of each attempt and not changed
                                                // afterwards, so every fork hands the chain
                                                // collected so far to failsOnStart.
                                                failedPolyline = true;

                                                visitedDir = new List<PolyDir>();
                                                visitedIds = new List<int>();
                                                visitedIds.Add(poly1.ObjectId);

                                                // verts starts as the start piece alone and grows as
                                                // pieces are appended.
                                                verts = new List<Vertex2d>();

                                                isArc = false;
                                                arcCenter = new Vertex2d(0.0, 0.0, 0.0);
                                                arcRadius = 0.0;

                                                if (poly1.GetType() == typeof(Line))
                                                {
                                                    Line line = (Line)poly1;                                                    
                                                    // A line start gives two straight vertices.
                                                    verts.Add(Point3dToVx(line.startPt));
                                                    verts.Add(Point3dToVx(line.endPt));
                                                }
                                                else if (poly1.GetType() == typeof(Arc))
                                                {
                                                    Arc arc = (Arc)poly1;
                                                    Point3d startE = GetArcStartPoint(arc);
                                                    Point3d endE = GetArcEndPoint(arc);
                                                    double bulge = GetBulgeFromArc(arc, true);

                                                    // The arc's start vertex carries its
                                                    // counter-clockwise bulge, so a reversed attempt
                                                    // flips it through ReversePolyVertices.
                                                    verts.Add(new Vertex2d(startE.x, startE.y, bulge));
                                                    verts.Add(Point3dToVx(endE));

                                                    // An arc whose ends meet is a full circle. It forms
                                                    // a loop by itself and no walk is needed.
                                                    if (PointsMatch(startE, endE, g_precision))
                                                    {
                                                        isArc = true;
                                                        arcCenter.x = arc.center.x;
                                                        arcCenter.y = arc.center.y;
                                                        arcRadius = arc.radius;
                                                    }
                                                }
                                                

                                                if (failedStart)
                                                {
                                                    // Reversing also moves the bulges so they stay on
                                                    // the correct segments, with their signs flipped.
                                                    ReversePolyVertices(ref verts);
                                                    visitedDir.Add(new PolyDir() { ObjectId = poly1.ObjectId, IsReversed = true });
                                                }
                                                else
                                                {
                                                    visitedDir.Add(new PolyDir() { ObjectId = poly1.ObjectId, IsReversed = false });
                                                }

                                                // startPt is where the loop must return to close.
                                                // lastNextPt and lastPt give the heading at the
                                                // current end.
                                                Vertex2d startPt = verts[0];
                                                Vertex2d lastNextPt = verts[verts.Count - 2];
                                                Vertex2d lastPt = verts.Last();

                                                polyfinished = false;

                                                // A full circle is already a loop, so the walk below
                                                // is skipped.
                                                if (isArc)
                                                {
                                                    polyfinished = true;
                                                }

                                                // curpId picks the grid cells that are searched, and
                                                // lastpId tracks the previous piece.
                                                int curpId = poly1.ObjectId;

                                                int lastpId = -1;

                                                while (!polyfinished)
                                                {
                                                    // The incoming heading is the direction of the last
                                                    // chord, or the arc's end tangent when the last
                                                    // segment bulges. It is compared against the
                                                    // outgoing heading of each candidate.
                                                    double pAngle = 0.0;
                                                    // The bulge of lastNextPt belongs to the segment
                                                    // that ends at lastPt, so a non-zero value means the
                                                    // walk arrives along an arc.
                                                    if (lastNextPt.bulge == 0.0)
                                                        pAngle = Math.Atan2(lastPt.y - lastNextPt.y, lastPt.x - lastNextPt.x);
                                                    else
                                                    {
                                                        // The end tangent of that arc segment at lastPt
                                                        // gives the arrival heading.
                                                        Vector3 tgc = this.GetArcEndTangent(lastNextPt, lastPt);
                                                        pAngle = Math.Atan2(tgc.Y, tgc.X);
                                                    }

                                                    var visList = new List<PolyOriented>();
                                                    // The cells stored for the current piece define
                                                    // where candidates are looked for, so the search
                                                    // area moves with the walk.
                                                    var cellList = indexAssoc[curpId];
                                                    foreach (var xyl in cellList)
                                                    {
                                                        var objs = grid[xyl.x, xyl.y];
                                                        foreach (var obj in objs)
                                                        {
                                                            int poly2id = obj.ObjectId;
                                                            // Candidates are pieces in the nearby cells whose
                                                            // start or end matches the current end point. Pieces
                                                            // already in this walk, already excluded, or already
                                                            // on the output list are skipped.
                                                            if (!visList.Any(o => o.polyline.ObjectId == poly2id) &&
                                                                !visitedIds.Any(oid => oid == poly2id) &&
                                                                !goodIds.Any(oid => oid == poly2id) &&
                                                                !objInside.Contains(poly2id)
                                                                )
                                                            {
                                                                Polyline poly2;

                                                                // Every candidate is turned into a polyline view, so
                                                                // that both ends and the bulge of its first segment
                                                                // can be read the same way.
                                                                if (obj.GetType() == typeof(Polyline))
                                                                {
                                                                    poly2 = (Polyline)obj;
                                                                }
                                                                else if (obj.GetType() == typeof(Line))
                                                                {
                                                                    // A line becomes a temporary two-vertex polyline
                                                                    // that keeps the line's id.
                                                                    var ply = (Line)obj;
                                                                    poly2 = new Polyline();
                                                                    poly2.ObjectId = obj.ObjectId;
                                                                    poly2.AddVertex(new Vertex2d(ply.startPt.x, ply.startPt.y, 0));
                                                                    poly2.AddVertex(new Vertex2d(ply.endPt.x, ply.endPt.y, 0));
                                                                }
                                                                else if (obj.GetType() == typeof(Arc))
                                                                {
                                                                    var ply = (Arc)obj;
                                                                    poly2 = new Polyline();
                                                                    poly2.ObjectId = obj.ObjectId;
                                                                    // An arc becomes its start vertex, carrying its
                                                                    // counter-clockwise bulge, followed by its end
                                                                    // vertex.
                                                                    poly2.AddVertex(new Vertex2d(GetArcStartPoint(ply).x, GetArcStartPoint(ply).y, GetBulgeFromArc(ply, true)));
                                                                    poly2.AddVertex(new Vertex2d(GetArcEndPoint(ply).x, GetArcEndPoint(ply).y, 0));
                                                                }
                                                                else if (obj.GetType() == typeof(Circle))
                                                                {
                                                                    var cpl = (Circle)obj;
                                                                    // A circle becomes a 0 to 360 degree arc, whose two
                                                                    // vertices coincide.
                                                                    var ply = new Arc(cpl.center, cpl.radius, 0, 360.0);
                                                                    poly2 = new Polyline();
                                                                    poly2.ObjectId = obj.ObjectId;
                                                                    poly2.AddVertex(new Vertex2d(GetArcStartPoint(ply).x, GetArcStartPoint(ply).y, GetBulgeFromArc(ply, true)));
                                                                    poly2.AddVertex(new Vertex2d(GetArcEndPoint(ply).x, GetArcEndPoint(ply).y, 0));
                                                                }
                                                                else
                                                                {
                                                                    // Only line, arc, circle and polyline pieces can
                                                                    // appear here after the splitting above. Any other
                                                                    // type aborts the whole search.
                                                                    ed.WriteMessage("Error: Segment not line/arc/circle/polyline!");
                                                                    ProgressBar.Hide2();
                                                                    return;
                                                                }

                                                                // The candidate is walked forward when its start
                                                                // meets the current end and reversed when its end
                                                                // does. If both do, only forward is offered.
                                                                Vertex2d startP = lastPt;
                                                                Vertex2d curStartPt = poly2.vertices[0];
                                                                Vertex2d curLastPt = poly2.vertices[poly2.vertices.Count() - 1];

                                                                if (PointsMatch(VxToPointD(startP), VxToPointD(curStartPt), g_precision))
                                                                {
                                                                    PolyOriented rp = new PolyOriented()
                                                                    { polyline = poly2, isReversed = false };
                                                                    visList.Add(rp);
                                                                }
                                                                else if (PointsMatch(VxToPointD(startP), VxToPointD(curLastPt), g_precision))
                                                                {
                                                                    PolyOriented rp = new PolyOriented()
                                                                    { polyline = poly2, isReversed = true };
                                                                    visList.Add(rp);
                                                                }

                                                                // A candidate is dropped if it would be walked in
                                                                // the same direction it was already used in a
                                                                // finished loop.
                                                                if (visList.Count > 0 && goodReverse.ContainsKey(visList.Last().polyline.ObjectId) && goodReverse[visList.Last().polyline.ObjectId] == visList.Last().isReversed)
                                                                {
                                                                    visList.RemoveAt(visList.Count() - 1);
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // With no way on, the walk has reached an open end
                                                    // and this attempt fails.
                                                    if (visList.Count() == 0)
                                                    {
                                                        break;
                                                    }
                                                    // A single candidate means the walk continues
                                                    // through a plain joint. Those pieces are remembered
                                                    // in tmpIds so they can be marked if the walk fails.
                                                    if (visList.Count() == 1) /// dead end
                                                    {
                                                        tmpIds.Add(visList[0].polyline.ObjectId);
                                                    }
                                                    else
                                                    {
                                                        if (failedPolyline)
                                                        {
                                                            failsOnStart.AddRange(tmpIds);
                                                        }
                                                    }

                                                    int visCount = visList.Count();

                                                    PolyOriented rPoly = new PolyOriented()
                                                    { polyline = null, isReversed = false };
                                                    // ngl holds the smallest turn so far, and 1000 is
                                                    // larger than any unwrapped turn.
                                                    var ngl = 1000.0;

                                                    foreach (var polC in visList)
                                                    {
                                                        Vertex2d startP;
                                                        Vertex2d startP2;
                                                        if (polC.isReversed)
                                                        {
                                                            startP = polC.polyline.vertices.Last();
                                                            startP2 = polC.polyline.vertices[polC.polyline.vertices.Count() - 2];
                                                            // When a piece is walked backwards, its arc runs
                                                            // from the last vertex with the opposite bulge, so
                                                            // the tangent below is taken for the reversed arc.
                                                            startP.bulge = -startP2.bulge;
                                                        }
                                                        else
                                                        {
                                                            startP = polC.polyline.vertices[0];
                                                            startP2 = polC.polyline.vertices[1];
                                                        }

                                                        double ngAngle = 0.0;

                                                        // A straight first segment gives its chord heading,
                                                        // and a bulged one gives the arc's start tangent.
                                                        if (startP.bulge == 0.0)
                                                        {
                                                            ngAngle = Math.Atan2(startP2.y - startP.y, startP2.x - startP.x);
                                                        }
                                                        else
                                                        {
                                                            Vector3 srtTan = GetArcStartTangent(startP, startP2);
                                                            ngAngle = Math.Atan2(srtTan.Y, srtTan.X);
                                                        }

                                                        // This unwraps the turn so that the difference
                                                        // between the new and incoming headings stays within
                                                        // about ±π. The candidate with the smallest signed
                                                        // turn is taken, which makes the walk always choose
                                                        // the same side at a fork.
                                                        if (Math.Abs(ngAngle - pAngle) > Math.PI)
                                                        {
                                                            // For example, an arrival heading of −160 degrees
                                                            // and a candidate at 150 differ by 310. Subtracting
                                                            // a full turn makes the candidate −210, a turn of
                                                            // −50 degrees, which is 50 degrees clockwise.
                                                            if (pAngle <= 0 && ngAngle >= 0)
                                                            {
                                                                ngAngle -= Math.PI * 2;
                                                            }
                                                            if (pAngle >= 0 && ngAngle <= 0)
                                                            {
                                                                ngAngle += Math.PI * 2;
                                                            }
                                                        }

                                                        // A turn of nearly π (within 0.1 radians) means the
                                                        // candidate doubles straight back along the incoming
                                                        // piece. It is excluded instead of being chosen.
                                                        if (Math.Abs(Math.Abs(ngAngle - pAngle) - Math.PI) < 0.1)
                                                        {
                                                            goodIds.Add(polC.polyline.ObjectId);
                                                        }
                                                        else
                                                        if ((ngAngle - pAngle) < ngl)
                                                        {
                                                            // The most negative turn wins, which is the most
                                                            // clockwise one, so turns of −50 and +30 degrees
                                                            // pick the −50 candidate.
                                                            ngl = ngAngle - pAngle;
                                                            rPoly = polC;
                                                        }
                                                    }

                                                    if (rPoly.polyline != null)
                                                    {
                                                        // The shared junction vertex is dropped from verts
                                                        // before the next piece's vertices are appended, so
                                                        // it appears only once.
                                                        verts.RemoveAt(verts.Count() - 1);
                                                        List<Vertex2d> addArr = new List<Vertex2d>();
                                                        // A reversed candidate is appended as a reversed
                                                        // copy with its bulges moved and negated, and the
                                                        // piece itself is unchanged.
                                                        if (rPoly.isReversed)
                                                        {
                                                            var revList = rPoly.polyline.vertices.ToList();
                                                            ReversePolyVertices(ref revList);

                                                            addArr.AddRange(revList);
                                                        }
                                                        else
                                                        {
                                                            addArr.AddRange(rPoly.polyline.vertices.ToList());
                                                        }
                                                        verts.AddRange(addArr);

                                                        lastpId = curpId;
                                                        curpId = rPoly.polyline.ObjectId;

                                                        // The piece joins this walk, so it cannot be chosen
                                                        // again until the next attempt.
                                                        visitedIds.Add(rPoly.polyline.ObjectId);
                                                        visitedDir.Add(new PolyDir() { ObjectId = rPoly.polyline.ObjectId, IsReversed = rPoly.isReversed });
                                                        // The new end and the vertex before it give the next
                                                        // arrival heading.
                                                        lastPt = verts.Last();
                                                        lastNextPt = verts[verts.Count - 2];

                                                        // The loop is closed once the walk comes back to its
                                                        // start point. The duplicate closing vertex is
                                                        // removed so verts is an open ring.
                                                        if (PointsMatch(VxToPointD(startPt), VxToPointD(lastPt),g_precision))
                                                        {
                                                            verts.RemoveAt(verts.Count() - 1);
                                                            polyfinished = true;
                                                        }
                                                        tmax++;
                                                    }
                                                }

                                                // A full circle needs no second attempt, and the
                                                // reversed attempt always ends the loop.
                                                if (isArc || failedStart)
                                                {
                                                    break;
                                                }

                                                if (polyfinished)
                                                {
                                                    // Only loops with the orientation accepted by
                                                    // isPolygonCW are kept. A loop with the other
                                                    // orientation triggers the reversed attempt.
                                                    if (isPolygonCW(verts))
                                                    {
                                                        break;
                                                    }
                                                    failedStart = true;
                                                }
                                                else
                                                {
                                                    failedStart = true;
                                                }
                                            }

                                            // Recomputed for the final verts. For a loop closed on
                                            // the reversed attempt, this is the first orientation
                                            // check.
                                            bool isPolyCw = isPolygonCW(verts);

                                            bool isPtInside = false;

                                            // A full circle is always accepted. Its inside test is
                                            // done with distance from the centre instead.
                                            if (isArc)
                                            {
                                                isPolyCw = true;
                                            }

                                            // Only a closed loop whose orientation isPolygonCW
                                            // accepts is placed. Other loops enter neither outPts
                                            // nor goodReverse.
                                            if (polyfinished)
                                            {
                                                if (isPolyCw)
                                                {
                                                    if (!isArc)
                                                    {
                                                        var wver = verts.ToArray();
                                                        isPtInside = isPointInsidePolygon(pt, wver);
                                                        // The first vertex is appended again after the
                                                        // inside test so the stored loop is closed
                                                        // explicitly.
                                                        verts.Add(new Vertex2d(verts[0].x, verts[0].y, 0.0));
                                                    }
                                                    else
                                                    {
                                                        isPtInside = isPointInsideCircle(pt, arcCenter, arcRadius);
                                                        verts.Clear();
                                                        // The circle is stored as two half-circle vertices,
                                                        // each with bulge 1.0, followed by the start point
                                                        // repeated with bulge 0. This lets the polygon
                                                        // helpers split it into chords.
                                                        var pv1 = new Vertex2d(arcCenter.x + arcRadius, arcCenter.y, 1.0);
                                                        var pv2 = new Vertex2d(arcCenter.x - arcRadius, arcCenter.y, 1.0);
                                                        var pb1 = new Vertex2d(arcCenter.x + arcRadius, arcCenter.y, 0.0);
                                                        verts.Add(pv1);
                                                        verts.Add(pv2);
                                                        verts.Add(pb1);
                                                    }

                                                    if (!isPtInside)
                                                    {
                                                        // A loop that does not contain pt is kept as a hole
                                                        // only if it lies inside the current enclosing loop
                                                        // and inside none of the holes already kept.
                                                        // Otherwise it is parked in pts, because the
                                                        // enclosing loop may only be found later.
                                                        if (outPts.Count > 0 && GetPolygonPlacement(verts, outPts[0]) == PolygonPlacement.Inside)
                                                        {
                                                            bool placeConflict = false;
                                                            // A loop inside one of the kept holes is nested
                                                            // deeper and is not added.
                                                            for (int ec = 1; ec < outPts.Count; ec++)
                                                            {
                                                                if (GetPolygonPlacement(verts, outPts[ec]) == PolygonPlacement.Inside)
                                                                {
                                                                    placeConflict = true;
                                                                    break;
                                                                }
                                                            }
                                                            if (!placeConflict)
                                                                outPts.Add(verts);
                                                        }
                                                        else
                                                            pts.Add(verts);
                                                    }
                                                    else
                                                    {
                                                        // The first loop found around pt becomes outPts[0].
                                                        // Any loops parked earlier that lie inside it are
                                                        // then added as holes.
                                                        if (outPts.Count == 0)
                                                        {
                                                            outPts.Add(verts);
                                                            // Parked loops that lie inside the new enclosing
                                                            // loop become holes, unless they lie inside a hole
                                                            // already added in this pass.
                                                            for (int cj = 0; cj < pts.Count; cj++)
                                                            {

                                                                if (GetPolygonPlacement(pts[cj], verts) == PolygonPlacement.Inside)
                                                                {
                                                                    bool placeConflict = false;

                                                                    for (int ec = 1; ec < outPts.Count; ec++)
                                                                    {
                                                                        if (GetPolygonPlacement(pts[cj], outPts[ec]) == PolygonPlacement.Inside)
                                                                        {
                                                                            placeConflict = true;
                                                                            break;
                                                                        }
                                                                    }

                                                                    if (!placeConflict)
                                                                        outPts.Add(pts[cj]);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A tighter loop around pt replaces the current
                                                            // enclosing loop. Holes that do not lie inside the
                                                            // new one are then removed.
                                                            if (GetPolygonPlacement(verts, outPts[0]) == PolygonPlacement.Inside)
                                                            {
                                                                // The new loop takes slot 0. A loop around pt that
                                                                // is not inside the current one skips this block and
                                                                // is discarded, so outPts[0] can only get tighter.
                                                                outPts.RemoveAt(0);
                                                                outPts.Insert(0, verts);
                                                                // Walks backwards so that each RemoveAt leaves the
                                                                // indices still to be visited unchanged.
                                                                for (int ec = outPts.Count - 1; ec >= 1; ec--)
                                                                {
                                                                    if (GetPolygonPlacement(outPts[ec], verts) != PolygonPlacement.Inside)
                                                                    {
                                                                        outPts.RemoveAt(ec);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Single-candidate pieces from the failed walks are
                                                // barred from starting later walks.
                                                polyFails.AddRange(tmpIds);
                                            }

                                            // Only accepted loops record their pieces' directions
                                            // in goodReverse and mark doubly used pieces as done.
                                            if (polyfinished)
                                            {
                                                if (isPolyCw)
                                                {
                                                    // Pieces of the accepted loop are no longer used as
                                                    // starts.
                                                    polyIds.AddRange(visitedIds);
                                                    foreach (var vd in visitedDir)
                                                    {
                                                        if (goodReverse.ContainsKey(vd.ObjectId))
                                                        {
                                                            if (goodReverse[vd.ObjectId] != vd.IsReversed)
                                                            {
                                                                objInside.Add(vd.ObjectId);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            goodReverse.Add(vd.ObjectId, vd.IsReversed);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    ProgressBar.Hide2();
                }
            }
        }
    }
}
