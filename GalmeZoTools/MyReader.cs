/*
 * ReadEntity takes one entity from a CadLib DXF model and returns a newly built
 * GalmeZo.DatabaseServices entity, or null when the runtime type has no branch. Control runs
 * through one chain of exact type checks, each casting the input, converting its points through
 * the two ConvPt overloads, turning radian angles into degrees and calling one GalmeZo
 * constructor. Hatches go furthest, rebuilding each boundary path and pattern line as nested
 * GalmeZo objects. After any branch succeeds, color, layer, linetype and line weight are copied
 * onto the result. The class holds no state, so calls are independent and need no order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using WW.Cad.Model;
using WW.Cad.Model.Tables;
using WW.Math;
using WW.Cad.IO;
using WW.Cad.Model.Entities;

using GalmeZo;
using GalmeZo.Geometry;
using GalmeZo.DatabaseServices;

namespace GalmeZoTools
{
    /// <summary>
    /// Turns one CadLib DXF entity into the matching SybeBex entity. Each supported type has its
    /// own branch, and the common attributes are copied afterwards.
    /// </summary>
    public class MyReader
    {
        /// <summary>
        /// Copies X, Y and Z one to one, so a CadLib 3D point keeps its full position in the
        /// GalmeZo point.
        /// </summary>
        private static GalmeZo.Geometry.Point3d ConvPt(WW.Math.Point3D ptIn)
        {
            return new GalmeZo.Geometry.Point3d(ptIn.X, ptIn.Y, ptIn.Z);
        }
        /// <summary>
        /// A 2D point has no Z, so the result lies on the plane Z = 0; hatch edges and hatch
        /// pattern base points use this overload.
        /// </summary>
        private static GalmeZo.Geometry.Point3d ConvPt(WW.Math.Point2D ptIn)
        {
            return new GalmeZo.Geometry.Point3d(ptIn.X, ptIn.Y, 0);
        }

        /// <summary>
        /// Returns null for every type without a branch below, so callers must check the result
        /// before use. The input must not be null, since its GetType() is called first.
        /// </summary>
        public static GalmeZo.DatabaseServices.Entity ReadEntity(WW.Cad.Model.Entities.DxfEntity entity)
        {
            // Stays null unless a branch matches; the attribute copy at the end is guarded by this
            // null check.
            GalmeZo.DatabaseServices.Entity entityToRead = null;

            // Each test compares the exact runtime type with ==, not "is", so a subclass of a
            // handled type matches no branch and the method returns null for it.
            if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfLine))
            {
                WW.Cad.Model.Entities.DxfLine line = (WW.Cad.Model.Entities.DxfLine)entity;
                // Start and End are 3D points, so the line keeps any Z the DXF file gives.
                GalmeZo.DatabaseServices.Line lineWrite = new Line( ConvPt(line.Start), ConvPt(line.End) );
                entityToRead = lineWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfViewport))
            {
                WW.Cad.Model.Entities.DxfViewport view = (WW.Cad.Model.Entities.DxfViewport)entity;
                // The fourth size argument is a view width derived from ViewHeight and the
                // viewport's own aspect ratio. For example, Size = (200, 100) and ViewHeight = 50
                // give 50 * 200 / 100 = 100, a 100 by 50 view. With Size.Y = 0 the double division
                // yields infinity or NaN rather than throwing.
                GalmeZo.DatabaseServices.Viewport viewWrite = new Viewport( ConvPt(view.Center), view.Size.X, view.Size.Y,
                                                                           ConvPt(view.ViewCenter),
                                                                           view.ViewHeight * view.Size.X / view.Size.Y, view.ViewHeight );
                entityToRead = viewWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfText))
            {
                WW.Cad.Model.Entities.DxfText text = (WW.Cad.Model.Entities.DxfText)entity;
                // The text is placed at AlignmentPoint1, and Rotation is in radians, so
                // multiplying by 180/π gives degrees: a rotation of π/2 becomes 90.
                GalmeZo.DatabaseServices.Text textWrite = new Text( ConvPt(text.AlignmentPoint1), text.Text, text.Height, (text.Rotation * 180.0 / System.Math.PI) );
                entityToRead = textWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfMText))
            {
                WW.Cad.Model.Entities.DxfMText mtext = (WW.Cad.Model.Entities.DxfMText)entity;
                // Maps the nine attachment positions row by row, top to bottom and left to right,
                // to 1..9: TopLeft is 1, MiddleCenter is 5, BottomRight is 9. A value matching
                // none of them keeps the starting value 1.
                short attachmentPoint = 1;
                if (mtext.AttachmentPoint == WW.Cad.Model.Entities.AttachmentPoint.TopLeft)
                {
                    attachmentPoint = 1;
                }
                else if (mtext.AttachmentPoint == WW.Cad.Model.Entities.AttachmentPoint.TopCenter)
                {
                    attachmentPoint = 2;
                }
                else if (mtext.AttachmentPoint == WW.Cad.Model.Entities.AttachmentPoint.TopRight)
                {
                    attachmentPoint = 3;
                }
                else if (mtext.AttachmentPoint == WW.Cad.Model.Entities.AttachmentPoint.MiddleLeft)
                {
                    attachmentPoint = 4;
                }
                else if (mtext.AttachmentPoint == WW.Cad.Model.Entities.AttachmentPoint.MiddleCenter)
                {
                    attachmentPoint = 5;
                }
                else if (mtext.AttachmentPoint == WW.Cad.Model.Entities.AttachmentPoint.MiddleRight)
                {
                    attachmentPoint = 6;
                }
                else if (mtext.AttachmentPoint == WW.Cad.Model.Entities.AttachmentPoint.BottomLeft)
                {
                    attachmentPoint = 7;
                }
                else if (mtext.AttachmentPoint == WW.Cad.Model.Entities.AttachmentPoint.BottomCenter)
                {
                    attachmentPoint = 8;
                }
                else if (mtext.AttachmentPoint == WW.Cad.Model.Entities.AttachmentPoint.BottomRight)
                {
                    attachmentPoint = 9;
                }
                // The fourth argument is a constant 0.0, so the DXF MText rotation is not carried
                // over, unlike the Text branch.
                GalmeZo.DatabaseServices.MText mtextWrite = new MText( ConvPt(mtext.InsertionPoint), mtext.Text, mtext.Height, 0.0, attachmentPoint );
                entityToRead = mtextWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfInsert))
            {
                WW.Cad.Model.Entities.DxfInsert insert = (WW.Cad.Model.Entities.DxfInsert)entity;
                // Only the block's name is passed, so the GalmeZo reference looks its block up by
                // name. Scale Z and the Z part of the insertion scale are not passed, and rotation
                // goes from radians to degrees.
                GalmeZo.DatabaseServices.BlockRef insertWrite = new BlockRef( insert.Block.Name, ConvPt(insert.InsertionPoint), insert.ScaleFactor.X, insert.ScaleFactor.Y, insert.Rotation * 180.0 / System.Math.PI);
                entityToRead = insertWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfPoint))
            {
                WW.Cad.Model.Entities.DxfPoint point = (WW.Cad.Model.Entities.DxfPoint)entity;
                GalmeZo.DatabaseServices.Point pointWrite = new Point( ConvPt(point.Position) );
                entityToRead = pointWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfCircle))
            {
                WW.Cad.Model.Entities.DxfCircle circle = (WW.Cad.Model.Entities.DxfCircle)entity;
                GalmeZo.DatabaseServices.Circle circleWrite = new Circle( ConvPt(circle.Center), circle.Radius );
                entityToRead = circleWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfArc))
            {
                WW.Cad.Model.Entities.DxfArc arc = (WW.Cad.Model.Entities.DxfArc)entity;
                // Both arc angles are converted separately from radians to degrees, so an arc from
                // 0 to π becomes 0 to 180.
                GalmeZo.DatabaseServices.Arc arcWrite = new Arc( ConvPt(arc.Center), arc.Radius, arc.StartAngle * 180.0 / System.Math.PI, arc.EndAngle * 180.0 / System.Math.PI );
                entityToRead = arcWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfEllipse))
            {
                WW.Cad.Model.Entities.DxfEllipse ellipse = (WW.Cad.Model.Entities.DxfEllipse)entity;
                // The two axis end points are treated as vectors, and their lengths serve as the
                // two radii. The major axis end point is also passed as a direction, with its full
                // X, Y and Z.
                double radiusX = ellipse.MajorAxisEndPoint.GetLength();
                double radiusY = ellipse.MinorAxisEndPoint.GetLength();
                GalmeZo.DatabaseServices.Ellipse ellipseWrite = new Ellipse( ConvPt(ellipse.Center),
                                                                            new GalmeZo.Geometry.Point3d(ellipse.MajorAxisEndPoint.X, ellipse.MajorAxisEndPoint.Y, ellipse.MajorAxisEndPoint.Z),
                                                                            radiusX, radiusY,
                                                                            ellipse.StartParameter * 180.0 / System.Math.PI, ellipse.EndParameter * 180.0 / System.Math.PI);
                entityToRead = ellipseWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfLwPolyline))
            {
                WW.Cad.Model.Entities.DxfLwPolyline lwPoly = (WW.Cad.Model.Entities.DxfLwPolyline)entity;
                // The count only sets the list's starting capacity. ToArray copies the vertices
                // into an array before the loop walks them.
                int count = lwPoly.Vertices.Count;
                List<GalmeZo.Geometry.Vertex2d> verticesWrite = new List<GalmeZo.Geometry.Vertex2d>(count);
                foreach (WW.Cad.Model.Entities.DxfLwPolyline.Vertex v in lwPoly.Vertices.ToArray() )
                {
                    // Bulge is carried over unchanged, so arc segments between vertices keep their
                    // curvature. The entity's elevation is not passed, only X and Y.
                    verticesWrite.Add( new GalmeZo.Geometry.Vertex2d(v.X, v.Y, v.Bulge) );
                }
                GalmeZo.DatabaseServices.Polyline lwPolyWrite = new Polyline(verticesWrite, lwPoly.Closed);
                entityToRead = lwPolyWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfPolyline2D))
            {
                WW.Cad.Model.Entities.DxfPolyline2D poly2d = (WW.Cad.Model.Entities.DxfPolyline2D)entity;
                // Handled the same way as the lightweight polyline, so a 2D polyline and an
                // LwPolyline with the same vertices and closed flag give equal Polyline objects.
                int count = poly2d.Vertices.Count;
                List<GalmeZo.Geometry.Vertex2d> verticesWrite = new List<GalmeZo.Geometry.Vertex2d>(count);
                foreach (WW.Cad.Model.Entities.DxfVertex2D v in poly2d.Vertices.ToArray())
                {
                    verticesWrite.Add(new GalmeZo.Geometry.Vertex2d(v.X, v.Y, v.Bulge));
                }
                GalmeZo.DatabaseServices.Polyline poly2dWrite = new Polyline(verticesWrite, poly2d.Closed);
                entityToRead = poly2dWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfPolyline3D))
            {
                WW.Cad.Model.Entities.DxfPolyline3D poly3d = (WW.Cad.Model.Entities.DxfPolyline3D)entity;
                int count = poly3d.Vertices.Count;
                // Keeps X, Y and Z of each vertex, but no closed flag is passed to Polyline3D,
                // unlike the two 2D polyline branches.
                List<GalmeZo.Geometry.Point3d> verticesWrite = new List<GalmeZo.Geometry.Point3d>(count);
                foreach (WW.Cad.Model.Entities.DxfVertex3D v in poly3d.Vertices.ToArray() )
                {
                    verticesWrite.Add(new GalmeZo.Geometry.Point3d(v.X, v.Y, v.Z));
                }
                GalmeZo.DatabaseServices.Polyline3D poly3dWrite = new Polyline3D(verticesWrite);
                entityToRead = poly3dWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfSpline))
            {
                WW.Cad.Model.Entities.DxfSpline spline = (WW.Cad.Model.Entities.DxfSpline)entity;
                List<GalmeZo.Geometry.Point3d> controlWrite = new List<GalmeZo.Geometry.Point3d>();
                // Control points and fit points are both read as 3D points, but each is stored
                // with Z set to 0, so the spline is flattened to the XY plane.
                foreach ( WW.Math.Point3D cp in spline.ControlPoints )
                {
                    controlWrite.Add(new GalmeZo.Geometry.Point3d(cp.X, cp.Y, 0));
                }
                List<GalmeZo.Geometry.Point3d> fitWrite = new List<GalmeZo.Geometry.Point3d>();
                foreach ( WW.Math.Point3D fp in spline.FitPoints )
                {
                    fitWrite.Add(new GalmeZo.Geometry.Point3d(fp.X, fp.Y, 0));
                }
                // Degree and Knots go through unchanged. The knot vector is passed as the spline
                // holds it, with no copy or check that its length fits the degree and control
                // point count.
                GalmeZo.DatabaseServices.Spline splineWrite = new Spline( spline.Degree, fitWrite, controlWrite, spline.Knots );
                entityToRead = splineWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfDimension.Linear))
            {
                WW.Cad.Model.Entities.DxfDimension.Linear dimen = (WW.Cad.Model.Entities.DxfDimension.Linear)entity;
                // The leading 0 is the DXF type code for a rotated (linear) dimension. The three
                // zero points fill argument slots that only the radial and angular branches use.
                // This is the only dimension branch that passes a rotation, in degrees.
                GalmeZo.DatabaseServices.Dimension dimenWrite = new Dimension(0, 0, dimen.Text, dimen.DimensionStyle.Name,
                                                                                ConvPt(dimen.ExtensionLine1StartPoint), ConvPt(dimen.ExtensionLine2StartPoint),
                                                                                ConvPt(dimen.DimensionLineLocation),
                                                                                new GalmeZo.Geometry.Point3d(0, 0, 0),
                                                                                new GalmeZo.Geometry.Point3d(0, 0, 0),
                                                                                new GalmeZo.Geometry.Point3d(0, 0, 0),
                                                                                ConvPt(dimen.TextMiddlePoint),
                                                                                dimen.Rotation * 180.0 / System.Math.PI,
                                                                                dimen.UseTextMiddlePoint);
                entityToRead = dimenWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfDimension.Aligned))
            {
                WW.Cad.Model.Entities.DxfDimension.Aligned dimen = (WW.Cad.Model.Entities.DxfDimension.Aligned)entity;
                // Type code 1 is the DXF aligned dimension. It uses the same points as the linear
                // branch but passes rotation 0, since an aligned dimension follows its extension
                // points.
                GalmeZo.DatabaseServices.Dimension dimenWrite = new Dimension(1, 0, dimen.Text, dimen.DimensionStyle.Name,
                                                                                ConvPt(dimen.ExtensionLine1StartPoint), ConvPt(dimen.ExtensionLine2StartPoint),
                                                                                ConvPt(dimen.DimensionLineLocation),
                                                                                new GalmeZo.Geometry.Point3d(0, 0, 0),
                                                                                new GalmeZo.Geometry.Point3d(0, 0, 0),
                                                                                new GalmeZo.Geometry.Point3d(0, 0, 0),
                                                                                ConvPt(dimen.TextMiddlePoint),
                                                                                0,
                                                                                dimen.UseTextMiddlePoint);
                entityToRead = dimenWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfDimension.Radial))
            {
                WW.Cad.Model.Entities.DxfDimension.Radial dimen = (WW.Cad.Model.Entities.DxfDimension.Radial)entity;
                // Type code 4 is the DXF radius dimension. The center and the point where the
                // dimension line meets the arc fill several slots: both appear in the first pair,
                // the center again in the third slot, and the arc point in the next two.
                GalmeZo.DatabaseServices.Dimension dimenWrite = new Dimension(4, 0, dimen.Text, dimen.DimensionStyle.Name,
                                                                                ConvPt(dimen.Center), ConvPt(dimen.ArcLineIntersectionPoint),
                                                                                ConvPt(dimen.Center),
                                                                                ConvPt(dimen.ArcLineIntersectionPoint),
                                                                                ConvPt(dimen.ArcLineIntersectionPoint),
                                                                                new GalmeZo.Geometry.Point3d(0, 0, 0),
                                                                                ConvPt(dimen.TextMiddlePoint),
                                                                                0,
                                                                                dimen.UseTextMiddlePoint);
                entityToRead = dimenWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfDimension.Angular3Point))
            {
                WW.Cad.Model.Entities.DxfDimension.Angular3Point dimen = (WW.Cad.Model.Entities.DxfDimension.Angular3Point)entity;
                // Type code 5 is the DXF three point angular dimension. Both extension line start
                // points are passed twice, and the angle vertex and the arc point through which
                // the dimension line passes follow in the next two slots.
                GalmeZo.DatabaseServices.Dimension dimenWrite = new Dimension(5, 0, dimen.Text, dimen.DimensionStyle.Name,
                                                                                ConvPt(dimen.ExtensionLine1StartPoint), ConvPt(dimen.ExtensionLine2StartPoint),
                                                                                ConvPt(dimen.ExtensionLine1StartPoint),
                                                                                ConvPt(dimen.ExtensionLine2StartPoint),
                                                                                ConvPt(dimen.AngleVertex),
                                                                                ConvPt(dimen.DimensionLineArcPoint),
                                                                                ConvPt(dimen.TextMiddlePoint),
                                                                                0,
                                                                                dimen.UseTextMiddlePoint);
                entityToRead = dimenWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfDimension.Angular4Point))
            {
                WW.Cad.Model.Entities.DxfDimension.Angular4Point dimen = (WW.Cad.Model.Entities.DxfDimension.Angular4Point)entity;
                GalmeZo.DatabaseServices.Dimension dimenWrite = new Dimension(2, 0, dimen.Text, dimen.DimensionStyle.Name,
                                                                                ConvPt(dimen.ExtensionLine1StartPoint), ConvPt(dimen.ExtensionLine1EndPoint),
                                                                                ConvPt(dimen.ExtensionLine2StartPoint), 
                                                                                new GalmeZo.Geometry.Point3d(0, 0, 0),
                                                                                ConvPt(dimen.ExtensionLine2EndPoint),
                                                                                ConvPt(dimen.DimensionLineArcPoint),
                                                                                ConvPt(dimen.TextMiddlePoint),
                                                                                0,
                                                                                dimen.UseTextMiddlePoint);
                entityToRead = dimenWrite;
            }
            else if (entity.GetType() == typeof(WW.Cad.Model.Entities.DxfHatch))
            {
                WW.Cad.Model.Entities.DxfHatch hatch = (WW.Cad.Model.Entities.DxfHatch)entity;
                int count = hatch.BoundaryPaths.Count;
                // One Boundary slot per path. Index i moves on once per path in either branch, so
                // each slot is filled, in the hatch's own path order.
                GalmeZo.DatabaseServices.Boundary[] boundariesWrite = new GalmeZo.DatabaseServices.Boundary[count];
                int i = 0;
                foreach(WW.Cad.Model.Entities.DxfHatch.BoundaryPath b in hatch.BoundaryPaths )
                {
                    // A polyline path becomes one Polyline wrapped in a one element array, and the
                    // true flag marks the Boundary as polyline based.
                    if(b.IsPolyline)
                    {
                        List<GalmeZo.Geometry.Vertex2d> verticesWrite = new List<GalmeZo.Geometry.Vertex2d>(b.PolylineData.Vertices.Count);
                        foreach(WW.Cad.Model.Entities.DxfHatch.BoundaryPath.Polyline.Vertex v in b.PolylineData.Vertices)
                        {
                            verticesWrite.Add( new GalmeZo.Geometry.Vertex2d(v.X, v.Y, v.Bulge) );
                        }
                        GalmeZo.DatabaseServices.Entity[] entitiesWrite = new GalmeZo.DatabaseServices.Entity[1];
                        entitiesWrite[0] = new GalmeZo.DatabaseServices.Polyline( verticesWrite, b.PolylineData.Closed );
                        boundariesWrite[i] = new GalmeZo.DatabaseServices.Boundary( entitiesWrite, true );
                    }
                    else
                    {
                        // The array is sized to the edge count, but j moves on only for the four
                        // edge types handled below. An edge of any other type is skipped, so its
                        // slots stay null at the end of the array.
                        GalmeZo.DatabaseServices.Entity[] entitiesWrite = new GalmeZo.DatabaseServices.Entity[b.Edges.Count];
                        int j = 0;
                        foreach(WW.Cad.Model.Entities.DxfHatch.BoundaryPath.Edge e in b.Edges)
                        {
                            // Exact type comparison again, so a subclass of one of these edge
                            // types is treated as unknown and skipped.
                            System.Type edgeType = e.GetType();
                            if (edgeType == typeof(WW.Cad.Model.Entities.DxfHatch.BoundaryPath.LineEdge))
                            {
                                WW.Cad.Model.Entities.DxfHatch.BoundaryPath.LineEdge ledge = (WW.Cad.Model.Entities.DxfHatch.BoundaryPath.LineEdge)e;
                                entitiesWrite[j] = new GalmeZo.DatabaseServices.Line(ConvPt(ledge.Start), ConvPt(ledge.End));
                                j++;
                            }
                            else if (edgeType == typeof(WW.Cad.Model.Entities.DxfHatch.BoundaryPath.ArcEdge))
                            {
                                WW.Cad.Model.Entities.DxfHatch.BoundaryPath.ArcEdge arcedge = (WW.Cad.Model.Entities.DxfHatch.BoundaryPath.ArcEdge)e;
                                entitiesWrite[j] = new GalmeZo.DatabaseServices.Arc(ConvPt(arcedge.Center), arcedge.Radius, arcedge.StartAngle * 180.0 / System.Math.PI, arcedge.EndAngle * 180.0 / System.Math.PI);
                                j++;
                            }
                            else if (edgeType == typeof(WW.Cad.Model.Entities.DxfHatch.BoundaryPath.EllipseEdge))
                            {
                                WW.Cad.Model.Entities.DxfHatch.BoundaryPath.EllipseEdge ellipseedge = (WW.Cad.Model.Entities.DxfHatch.BoundaryPath.EllipseEdge)e;
                                double radiusX = ellipseedge.MajorAxisEndPoint.GetLength();
                                double radiusY = ellipseedge.MinorAxisEndPoint.GetLength();
                                // The hatch edge's major axis end point is 2D, so Z is set to 0,
                                // unlike the ellipse entity branch, which keeps Z.
                                GalmeZo.Geometry.Point3d majorEndPoint = new GalmeZo.Geometry.Point3d(ellipseedge.MajorAxisEndPoint.X, ellipseedge.MajorAxisEndPoint.Y, 0);
                                entitiesWrite[j] = new GalmeZo.DatabaseServices.Ellipse(ConvPt(ellipseedge.Center), majorEndPoint, radiusX, radiusY, ellipseedge.StartAngle * 180.0 / System.Math.PI, ellipseedge.EndAngle * 180.0 / System.Math.PI);
                                j++;
                            }
                            else if (edgeType == typeof(WW.Cad.Model.Entities.DxfHatch.BoundaryPath.SplineEdge))
                            {
                                WW.Cad.Model.Entities.DxfHatch.BoundaryPath.SplineEdge splineedge = (WW.Cad.Model.Entities.DxfHatch.BoundaryPath.SplineEdge)e;
                                List<GalmeZo.Geometry.Point3d> controlPoints = new List<GalmeZo.Geometry.Point3d>();
                                foreach (WW.Math.Point2D cp in splineedge.ControlPoints)
                                {
                                    controlPoints.Add( new GalmeZo.Geometry.Point3d(cp.X, cp.Y, 0) );
                                }
                                List<GalmeZo.Geometry.Point3d> fitPoints = new List<GalmeZo.Geometry.Point3d>();
                                // FitPointData may be null for a spline edge defined only by
                                // control points. Then an empty fit point list is passed rather
                                // than null.
                                if (splineedge.FitPointData != null)
                                {
                                    foreach (WW.Math.Point2D fp in splineedge.FitPointData.FitPoints)
                                    {
                                        fitPoints.Add(new GalmeZo.Geometry.Point3d(fp.X, fp.Y, 0));
                                    }
                                }
                                entitiesWrite[j] = new GalmeZo.DatabaseServices.Spline(splineedge.Degree, fitPoints, controlPoints, splineedge.Knots);
                                j++;
                            }

                        }
                        // The false flag marks an edge based boundary. Compare with the true flag
                        // used for polyline paths above.
                        boundariesWrite[i] = new GalmeZo.DatabaseServices.Boundary(entitiesWrite, false);
                    }
                    i++;
                }

                GalmeZo.Geometry.Point3d elevationPoint = ConvPt(hatch.ElevationPoint);
                GalmeZo.DatabaseServices.HatchPattern pattern = null;
                // isSolid is 1 exactly when the hatch has no pattern. In that case pattern stays
                // null and no pattern lines are built.
                sbyte isSolid = 0;
                if(hatch.Pattern == null)
                {
                    isSolid = 1;
                }
                if(isSolid == 0)
                {
                    // Reaches here only when Pattern is not null, so hatch.Pattern.Lines is safe
                    // to read. i is reset to 0 because it was last used to count boundary paths.
                    GalmeZo.DatabaseServices.PatternDefLine[] patLinesWrite = new GalmeZo.DatabaseServices.PatternDefLine[hatch.Pattern.Lines.Count];
                    i = 0;
                    foreach (WW.Cad.Model.Entities.DxfPattern.Line p in hatch.Pattern.Lines)
                    {
                        // Each pattern line gives its angle in degrees, a 2D base point lifted to
                        // Z = 0, its offset split into X and Y, and its dash lengths copied into a
                        // new array.
                        patLinesWrite[i] = new GalmeZo.DatabaseServices.PatternDefLine(p.Angle * 180.0 / System.Math.PI,
                                                                                            ConvPt(p.BasePoint),
                                                                                            p.Offset.X, p.Offset.Y, p.DashLengths.ToArray());
                        i++;
                    }

                    // The pattern's name comes from the hatch's Name, and its description from the
                    // DXF pattern. The hatch's own pattern angle, in degrees, and its scale are
                    // applied at the pattern level.
                    pattern = new GalmeZo.DatabaseServices.HatchPattern(hatch.Name, hatch.Pattern.Description, 0, hatch.HatchPatternAngle * 180.0 / System.Math.PI,
                                                                            hatch.Scale, false, patLinesWrite);

                }

                // For a solid hatch, pattern is null and isSolid is 1. Otherwise the pattern built
                // above goes with isSolid 0. The trailing argument is a constant 0.
                GalmeZo.DatabaseServices.Hatch hatchWrite = new Hatch( elevationPoint, boundariesWrite, pattern, isSolid, 0 );
                entityToRead = hatchWrite;

            }

            // Common attributes are copied only after a type branch built an entity, so an
            // unsupported input returns null without reading its color or layer.
            if(entityToRead != null)
            {
                // ByColor passes the Rgb value as a packed integer straight into Color.
                if (entity.Color.ColorType == WW.Cad.Model.ColorType.ByColor)
                {
                    entityToRead.Color = entity.Color.Rgb;
                }
                else if (entity.Color.ColorType == WW.Cad.Model.ColorType.ByColorIndex)
                {
                    // An indexed color keeps its ACI number, so index 1 stays 1.
                    entityToRead.Color = (int)entity.Color.ColorIndex;
                }
                else if (entity.Color.ColorType == WW.Cad.Model.ColorType.ByLayer)
                {
                    // 256 is the ACI value for BYLAYER, the entity's color taken from its layer.
                    entityToRead.Color = 256;
                }
                else if (entity.Color.ColorType == WW.Cad.Model.ColorType.ByBlock)
                {
                    // 0 is the ACI value for BYBLOCK. Any color type not matched by these four
                    // branches leaves Color at whatever the GalmeZo constructor set.
                    entityToRead.Color = 0;
                }
                // Layer and Linetype are copied by name only, so they must resolve to layers and
                // linetypes defined on the GalmeZo side. Entity.Layer and Entity.LineType are read
                // without a null check.
                entityToRead.Layer = entity.Layer.Name;
                entityToRead.Linetype = entity.LineType.Name;
                // The LineWeight value is cast straight to int, with no unit conversion.
                entityToRead.Linewidth = (int)entity.LineWeight;
            }

            // Either a fully built entity with its common attributes set, or null for an
            // unsupported DXF type.
            return entityToRead;
        }
    }
}
