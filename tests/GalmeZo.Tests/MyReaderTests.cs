/*
 * Checks that MyReader.ReadEntity turns each WW.Cad DXF entity into the matching GalmeZo entity,
 * copying geometry and converting radian angles to degrees. Each test builds DXF objects in memory
 * with the small helpers P and Q and reads them one at a time. Results are compared as Xy strings
 * or value arrays, with angles passed through Round where the conversion leaves floating-point
 * noise. Dimensions, the shared properties (colour, layer, linetype, weight) and hatches each get
 * their own test because they map many source fields onto fixed slots. An entity kind the reader
 * does not handle yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalmeZo.DatabaseServices;
using GalmeZo.Geometry;
using GalmeZoTools;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;
using WW.Math;
using Xunit;
using Hatch = GalmeZo.DatabaseServices.Hatch;
using Path = WW.Cad.Model.Entities.DxfHatch.BoundaryPath;

namespace GalmeZo.Tests
{
    public class MyReaderTests
    {
        private static Point3D P(double x, double y, double z = 0)
        {
            return new Point3D { X = x, Y = y, Z = z };
        }

        private static Point2D Q(double x, double y)
        {
            return new Point2D { X = x, Y = y };
        }

        /// <summary>
        /// Joins x, y and z with commas, so a whole point compares as one string such as "1,2,3".
        /// </summary>
        private static string Xy(Point3d p)
        {
            return p.x + "," + p.y + "," + p.z;
        }

        /// <summary>
        /// Rounding to six decimals absorbs the tiny error left when radians such as Math.PI * 1.5
        /// are turned into degrees, so 270 compares exactly.
        /// </summary>
        private static double Round(double d)
        {
            return Math.Round(d, 6);
        }

        [Fact]
        public void EachEntityTypeBecomesItsGalmeZoEntityWithAnglesInDegrees()
        {
            Line line = (Line)MyReader.ReadEntity(new DxfLine { Start = P(1, 2, 3), End = P(4, 5, 6) });
            Assert.Equal("1,2,3 4,5,6", Xy(line.startPt) + " " + Xy(line.endPt));

            Viewport vp = (Viewport)MyReader.ReadEntity(new DxfViewport { Center = P(5, 4), Size = new Vector2D { X = 200, Y = 100 }, ViewCenter = Q(7, 8), ViewHeight = 50 });
            // viewWidth is expected as 100 though only ViewHeight 50 is set, which matches the
            // viewport's 200 by 100 shape: 50 × 200 / 100 = 100.
            Assert.Equal(new[] { 200.0, 100, 7, 100, 50 }, new[] { vp.width, vp.height, vp.viewCenter.x, vp.viewWidth, vp.viewHeight });

            // Rotation π/2 radians is expected as 90 degrees.
            Text text = (Text)MyReader.ReadEntity(new DxfText { AlignmentPoint1 = P(1, 1), Text = "A", Height = 2, Rotation = Math.PI / 2 });
            Assert.Equal(new object[] { "A", 2.0, 90.0 }, new object[] { text.text, text.height, text.rotation });

            MText mtext = (MText)MyReader.ReadEntity(new DxfMText { InsertionPoint = P(3, 3), Text = "B", Height = 1, AttachmentPoint = AttachmentPoint.BottomCenter });
            // The BottomCenter attachment point is expected as alignment code 8, stored as a
            // short.
            Assert.Equal(new object[] { "B", (short)8, "3,3,0" }, new object[] { mtext.text, mtext.alignment, Xy(mtext.insertPoint) });

            BlockRef insert = (BlockRef)MyReader.ReadEntity(new DxfInsert { Block = new DxfBlock { Name = "Door" }, InsertionPoint = P(2, 3), ScaleFactor = new WW.Math.Vector3D { X = 2, Y = 3 }, Rotation = Math.PI / 2 });
            Assert.Equal(new object[] { "Door", 2.0, 3.0, 90.0 }, new object[] { insert.blockName, insert.scaleX, insert.scaleY, insert.rotation });

            Assert.Equal("9,8,7", Xy(((GalmeZo.DatabaseServices.Point)MyReader.ReadEntity(new DxfPoint { Position = P(9, 8, 7) })).vertex));
            Assert.Equal(4, ((Circle)MyReader.ReadEntity(new DxfCircle { Center = P(0, 0), Radius = 4 })).radius);

            Arc arc = (Arc)MyReader.ReadEntity(new DxfArc { Center = P(0, 0), Radius = 2, StartAngle = Math.PI, EndAngle = Math.PI * 1.5 });
            Assert.Equal(new[] { 180.0, 270 }, new[] { Round(arc.startAngle), Round(arc.endAngle) });

            Ellipse ellipse = (Ellipse)MyReader.ReadEntity(new DxfEllipse { Center = P(1, 1), MajorAxisEndPoint = new WW.Math.Vector3D { X = 3, Y = 4 }, MinorAxisEndPoint = new WW.Math.Vector3D { Y = 2 }, EndParameter = Math.PI });
            // The major radius is the length of the axis vector (3,4), which is 5, and the minor
            // radius is the length of (0,2); parameters 0 and π come out as 0 and 180 degrees.
            Assert.Equal(new[] { 5.0, 2, 0, 180 }, new[] { ellipse.radiusMajor, ellipse.radiusMinor, ellipse.startAngle, Round(ellipse.endAngle) });

            DxfLwPolyline lw = new DxfLwPolyline { Closed = true };
            lw.Vertices.Add(new DxfLwPolyline.Vertex { X = 1, Y = 2, Bulge = 0.5 });
            Polyline pl = (Polyline)MyReader.ReadEntity(lw);
            Assert.Equal("(1,2)", BCUtilsTests.Shape(pl.vertices));
            Assert.Equal(0.5, pl.vertices[0].bulge);
            Assert.True(pl.closed);

            // Closed is left unset here, so the resulting polyline must report open.
            DxfPolyline2D p2 = new DxfPolyline2D();
            p2.Vertices.Add(new DxfVertex2D { X = 3, Y = 4, Bulge = -1 });
            Polyline pl2 = (Polyline)MyReader.ReadEntity(p2);
            Assert.Equal(-1, pl2.vertices[0].bulge);
            Assert.False(pl2.closed);

            DxfPolyline3D p3 = new DxfPolyline3D();
            p3.Vertices.Add(new DxfVertex3D { X = 5, Y = 6, Z = 7 });
            Assert.Equal("5,6,7", Xy(((Polyline3D)MyReader.ReadEntity(p3)).points.Single()));

            DxfSpline spline = new DxfSpline { Degree = 2 };
            spline.ControlPoints.AddRange(new[] { P(0, 0, 5), P(1, 1, 5), P(2, 0, 5) });
            spline.FitPoints.Add(P(1, 0.5, 5));
            spline.Knots.AddRange(new double[] { 0, 0, 0, 1, 1, 1 });
            Spline sp = (Spline)MyReader.ReadEntity(spline);
            // Control and fit points were given at z = 5 but are expected at z = 0, so spline
            // points are flattened to the plane; all six knots are kept.
            Assert.Equal(new object[] { 2, "1,1,0", "1,0.5,0", 6 }, new object[] { sp.nDegree, Xy(sp.controlPoints[1]), Xy(sp.fitPoints[0]), sp.knotVector.Count });

            // A bare DxfEntity is none of the handled kinds, so the reader returns null rather
            // than throwing.
            Assert.Null(MyReader.ReadEntity(new DxfEntity()));
        }

        [Fact]
        public void EachDimensionKindFillsItsTypeCodeAndPointSlots()
        {
            DxfDimensionStyle style = new DxfDimensionStyle { Name = "Std" };
            // Sets the style, text and text point that every dimension needs, checks the style
            // name, and returns the type code, the six definition points and the text point as x,y
            // pairs, then the rotation in degrees.
            Func<DxfDimension, string> read = d =>
            {
                d.DimensionStyle = style;
                d.Text = "<>";
                d.TextMiddlePoint = P(9, 9);
                Dimension dim = (Dimension)MyReader.ReadEntity(d);
                Assert.Equal("Std", dim.styleName);
                return dim.type + " " + string.Join(" ", new[] { dim.defPoint1, dim.defPoint2, dim.defPoint3, dim.defPoint4, dim.defPoint5, dim.defPoint6, dim.textPoint }.Select(p => p.x + "," + p.y)) + " " + Round(dim.rotation);
            };

            // Linear is type 0: the two extension-line origins and the dimension-line location
            // fill slots 1 to 3, unused slots stay at the origin, and the π/2 rotation reads as
            // 90.
            Assert.Equal("0 1,0 2,0 3,0 0,0 0,0 0,0 9,9 90", read(new DxfDimension.Linear { ExtensionLine1StartPoint = P(1, 0), ExtensionLine2StartPoint = P(2, 0), DimensionLineLocation = P(3, 0), Rotation = Math.PI / 2 }));
            Assert.Equal("1 1,0 2,0 3,0 0,0 0,0 0,0 9,9 0", read(new DxfDimension.Aligned { ExtensionLine1StartPoint = P(1, 0), ExtensionLine2StartPoint = P(2, 0), DimensionLineLocation = P(3, 0) }));
            // Radial is type 4: the centre fills slots 1 and 3 and the arc point fills slots 2, 4
            // and 5.
            Assert.Equal("4 1,1 2,1 1,1 2,1 2,1 0,0 9,9 0", read(new DxfDimension.Radial { Center = P(1, 1), ArcLineIntersectionPoint = P(2, 1) }));
            // Angular3Point is type 5: the two extension-line origins appear in slots 1 and 2 and
            // again in 3 and 4, the vertex goes to slot 5 and the arc point to slot 6.
            Assert.Equal("5 1,0 0,1 1,0 0,1 0,0 2,2 9,9 0", read(new DxfDimension.Angular3Point { ExtensionLine1StartPoint = P(1, 0), ExtensionLine2StartPoint = P(0, 1), AngleVertex = P(0, 0), DimensionLineArcPoint = P(2, 2) }));
            // Angular4Point is type 2: slots 1, 2, 3 and 5 hold the first line's start and end and
            // the second line's start and end, slot 4 stays at the origin, and the arc point is
            // slot 6.
            Assert.Equal("2 1,0 2,0 0,1 0,0 0,2 3,3 9,9 0", read(new DxfDimension.Angular4Point { ExtensionLine1StartPoint = P(1, 0), ExtensionLine1EndPoint = P(2, 0), ExtensionLine2StartPoint = P(0, 1), ExtensionLine2EndPoint = P(0, 2), DimensionLineArcPoint = P(3, 3) }));
        }

        [Fact]
        public void ColourLayerLinetypeAndWeightAreCopied()
        {
            // Reads a point carrying only the given colour and returns the integer colour the
            // reader assigned.
            Func<EntityColor, int> colourOf = c => MyReader.ReadEntity(new DxfPoint { Color = c }).Color;

            // A true colour yields its RGB value and ignores the index; an indexed colour yields
            // the index and ignores the RGB value.
            Assert.Equal(0x102030, colourOf(new EntityColor { ColorType = ColorType.ByColor, Rgb = 0x102030, ColorIndex = 5 }));
            Assert.Equal(5, colourOf(new EntityColor { ColorType = ColorType.ByColorIndex, Rgb = 0x102030, ColorIndex = 5 }));
            // ByLayer and ByBlock map to the fixed codes 256 and 0 whatever index is stored.
            Assert.Equal(256, colourOf(new EntityColor { ColorType = ColorType.ByLayer, ColorIndex = 5 }));
            Assert.Equal(0, colourOf(new EntityColor { ColorType = ColorType.ByBlock, ColorIndex = 5 }));

            Entity e = MyReader.ReadEntity(new DxfPoint { Layer = new DxfLayer { Name = "Walls" }, LineType = new DxfLineType { Name = "Dashed" }, LineWeight = 35 });
            Assert.Equal(new object[] { "Walls", "Dashed", 35 }, new object[] { e.Layer, e.Linetype, e.Linewidth });
        }

        [Fact]
        public void HatchKeepsPolylineAndEdgeBoundariesAndItsPattern()
        {
            // The hatch carries a pattern, so the first read must report solidFill 0; the same
            // object is reused at the end with its pattern removed.
            DxfHatch hatch = new DxfHatch { Name = "ANSI31", HatchPatternAngle = Math.PI / 4, Scale = 2, ElevationPoint = P(0, 0, 1), Pattern = new DxfPattern { Description = "Iron" } };
            DxfPattern.Line patLine = new DxfPattern.Line { Angle = Math.PI / 2, BasePoint = Q(1, 1), Offset = new Vector2D { X = 0.5, Y = 0.25 } };
            patLine.DashLengths.AddRange(new[] { 1.0, -0.5 });
            hatch.Pattern.Lines.Add(patLine);
            // First boundary: a closed polyline path with one bulged vertex, which must come back
            // as a single closed Polyline.
            Path poly = new Path { IsPolyline = true, PolylineData = new Path.Polyline { Closed = true } };
            poly.PolylineData.Vertices.Add(new Path.Polyline.Vertex { X = 1, Y = 2, Bulge = 0.3 });
            hatch.BoundaryPaths.Add(poly);
            // Second boundary: one edge of each kind, ending with a spline that has no fit-point
            // data, which must come out with an empty fitPoints list.
            Path edges = new Path();
            edges.Edges.Add(new Path.LineEdge { Start = Q(0, 0), End = Q(1, 0) });
            edges.Edges.Add(new Path.ArcEdge { Center = Q(1, 1), Radius = 1, StartAngle = -Math.PI / 2, EndAngle = 0 });
            edges.Edges.Add(new Path.EllipseEdge { Center = Q(2, 1), MajorAxisEndPoint = new Vector2D { X = 3, Y = 4 }, MinorAxisEndPoint = new Vector2D { X = 1 }, EndAngle = Math.PI });
            Path.SplineEdge splineEdge = new Path.SplineEdge { Degree = 2, FitPointData = new Path.SplineEdge.FitData() };
            splineEdge.ControlPoints.AddRange(new[] { Q(0, 0), Q(1, 1), Q(2, 0) });
            splineEdge.FitPointData.FitPoints.Add(Q(1, 0.5));
            edges.Edges.Add(splineEdge);
            edges.Edges.Add(new Path.SplineEdge { Degree = 3 });
            hatch.BoundaryPaths.Add(edges);

            Hatch h = (Hatch)MyReader.ReadEntity(hatch);

            Assert.Equal(0, h.solidFill);
            Boundary polyBoundary = h.boundaries[0];
            Assert.True(polyBoundary.isPolyline);
            Polyline ring = (Polyline)polyBoundary.entities.Single();
            Assert.Equal(new object[] { "(1,2)", 0.3, true }, new object[] { BCUtilsTests.Shape(ring.vertices), ring.vertices[0].bulge, ring.closed });
            Boundary edgeBoundary = h.boundaries[1];
            Assert.False(edgeBoundary.isPolyline);
            // An edge path becomes one entity per edge, in the same order.
            Assert.Equal(new[] { typeof(Line), typeof(Arc), typeof(Ellipse), typeof(Spline), typeof(Spline) }, edgeBoundary.entities.Select(x => x.GetType()));
            // Arc edge angles −π/2 and 0 are expected as −90 and 0 degrees.
            Assert.Equal(new[] { -90.0, 0 }, new[] { Round(((Arc)edgeBoundary.entities[1]).startAngle), ((Arc)edgeBoundary.entities[1]).endAngle });
            Ellipse el = (Ellipse)edgeBoundary.entities[2];
            // As with a DXF ellipse, the major radius is the length of (3,4), which is 5, and the
            // minor radius is the length of (1,0).
            Assert.Equal(new[] { 5.0, 1, 3, 180 }, new[] { el.radiusMajor, el.radiusMinor, el.startPoint.x, Round(el.endAngle) });
            Assert.Equal("1,0.5", string.Join(" ", ((Spline)edgeBoundary.entities[3]).fitPoints.Select(p => p.x + "," + p.y)));
            Assert.Empty(((Spline)edgeBoundary.entities[4]).fitPoints);
            HatchPattern pattern = h.pattern;
            // The pattern name is taken from the hatch's Name, the description from its pattern,
            // and the π/4 pattern angle becomes 45 degrees.
            Assert.Equal(new object[] { "ANSI31", "Iron", 45.0, 2.0 }, new object[] { pattern.name, pattern.description, Round(pattern.angle), pattern.scale });
            PatternDefLine defLine = pattern.lines.Single();
            // The pattern line's Offset (0.5, 0.25) becomes dx and dy, and the negative dash
            // length is kept with its sign.
            Assert.Equal(new[] { 90.0, 1, 0.5, 0.25, 1, -0.5 }, new[] { Round(defLine.angle), defLine.basePoint.x, defLine.dx, defLine.dy, defLine.dashLengths[0], defLine.dashLengths[1] });

            // Without a pattern the same hatch reads as solid: solidFill 1 and no pattern object.
            hatch.Pattern = null;
            Hatch solid = (Hatch)MyReader.ReadEntity(hatch);
            Assert.Equal(1, solid.solidFill);
            Assert.Null(solid.pattern);
        }
    }
}
