// Stand-in for the WW.Cad library (see Math.cs): the drawing's entities.
using System.Collections.Generic;
using System.Xml.Serialization;
using WW.Cad.Model.Tables;
using WW.Math;

namespace WW.Cad.Model.Entities
{
    public enum AttachmentPoint
    {
        TopLeft = 1,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }

    [XmlInclude(typeof(DxfLine)), XmlInclude(typeof(DxfViewport)), XmlInclude(typeof(DxfText)), XmlInclude(typeof(DxfMText))]
    [XmlInclude(typeof(DxfInsert)), XmlInclude(typeof(DxfPoint)), XmlInclude(typeof(DxfCircle)), XmlInclude(typeof(DxfArc))]
    [XmlInclude(typeof(DxfEllipse)), XmlInclude(typeof(DxfLwPolyline)), XmlInclude(typeof(DxfPolyline2D)), XmlInclude(typeof(DxfPolyline3D))]
    [XmlInclude(typeof(DxfSpline)), XmlInclude(typeof(DxfHatch)), XmlInclude(typeof(DxfDimension.Linear)), XmlInclude(typeof(DxfDimension.Aligned))]
    [XmlInclude(typeof(DxfDimension.Radial)), XmlInclude(typeof(DxfDimension.Angular3Point)), XmlInclude(typeof(DxfDimension.Angular4Point))]
    public class DxfEntity
    {
        public EntityColor Color = new EntityColor();
        public DxfLayer Layer = new DxfLayer();
        public DxfLineType LineType = new DxfLineType { Name = "ByLayer" };
        public short LineWeight;
    }

    public class DxfLine : DxfEntity
    {
        public Point3D Start;
        public Point3D End;
    }

    public class DxfViewport : DxfEntity
    {
        public Point3D Center;
        public Vector2D Size;
        public Point2D ViewCenter;
        public double ViewHeight;
        public short Status;
    }

    public class DxfText : DxfEntity
    {
        public Point3D AlignmentPoint1;
        public string Text;
        public double Height;
        public double Rotation;
    }

    public class DxfMText : DxfEntity
    {
        public Point3D InsertionPoint;
        public string Text;
        public double Height;
        public AttachmentPoint AttachmentPoint = AttachmentPoint.TopLeft;
    }

    public class DxfInsert : DxfEntity
    {
        public DxfBlock Block;
        public Point3D InsertionPoint;
        public Vector3D ScaleFactor;
        public double Rotation;
    }

    public class DxfPoint : DxfEntity
    {
        public Point3D Position;
    }

    public class DxfCircle : DxfEntity
    {
        public Point3D Center;
        public double Radius;
    }

    public class DxfArc : DxfEntity
    {
        public Point3D Center;
        public double Radius;
        public double StartAngle;
        public double EndAngle;
    }

    public class DxfEllipse : DxfEntity
    {
        public Point3D Center;
        public Vector3D MajorAxisEndPoint;
        public Vector3D MinorAxisEndPoint;
        public double StartParameter;
        public double EndParameter;
    }

    public class DxfLwPolyline : DxfEntity
    {
        public List<Vertex> Vertices = new List<Vertex>();
        public bool Closed;

        [XmlType("LwPolylineVertex")]
        public class Vertex
        {
            public double X;
            public double Y;
            public double Bulge;
        }
    }

    public class DxfVertex2D
    {
        public double X;
        public double Y;
        public double Bulge;
    }

    public class DxfPolyline2D : DxfEntity
    {
        public List<DxfVertex2D> Vertices = new List<DxfVertex2D>();
        public bool Closed;
    }

    public class DxfVertex3D
    {
        public double X;
        public double Y;
        public double Z;
    }

    public class DxfPolyline3D : DxfEntity
    {
        public List<DxfVertex3D> Vertices = new List<DxfVertex3D>();
    }

    public class DxfSpline : DxfEntity
    {
        public int Degree;
        public List<Point3D> ControlPoints = new List<Point3D>();
        public List<Point3D> FitPoints = new List<Point3D>();
        public List<double> Knots = new List<double>();
    }

    public class DxfDimension : DxfEntity
    {
        public string Text;
        public DxfDimensionStyle DimensionStyle;
        public Point3D TextMiddlePoint;
        public bool UseTextMiddlePoint;

        public class Linear : DxfDimension
        {
            public Point3D ExtensionLine1StartPoint;
            public Point3D ExtensionLine2StartPoint;
            public Point3D DimensionLineLocation;
            public double Rotation;
        }

        public class Aligned : DxfDimension
        {
            public Point3D ExtensionLine1StartPoint;
            public Point3D ExtensionLine2StartPoint;
            public Point3D DimensionLineLocation;
        }

        public class Radial : DxfDimension
        {
            public Point3D Center;
            public Point3D ArcLineIntersectionPoint;
        }

        public class Angular3Point : DxfDimension
        {
            public Point3D ExtensionLine1StartPoint;
            public Point3D ExtensionLine2StartPoint;
            public Point3D AngleVertex;
            public Point3D DimensionLineArcPoint;
        }

        public class Angular4Point : DxfDimension
        {
            public Point3D ExtensionLine1StartPoint;
            public Point3D ExtensionLine1EndPoint;
            public Point3D ExtensionLine2StartPoint;
            public Point3D ExtensionLine2EndPoint;
            public Point3D DimensionLineArcPoint;
        }
    }

    public class DxfPattern
    {
        public string Description;
        public List<Line> Lines = new List<Line>();

        [XmlType("PatternLine")]
        public class Line
        {
            public double Angle;
            public Point2D BasePoint;
            public Vector2D Offset;
            public List<double> DashLengths = new List<double>();
        }
    }

    public class DxfHatch : DxfEntity
    {
        public string Name;
        public DxfPattern Pattern;
        public double HatchPatternAngle;
        public double Scale = 1;
        public Point3D ElevationPoint;
        public List<BoundaryPath> BoundaryPaths = new List<BoundaryPath>();

        public class BoundaryPath
        {
            public bool IsPolyline;
            public Polyline PolylineData;
            public List<Edge> Edges = new List<Edge>();

            [XmlType("BoundaryPolyline")]
            public class Polyline
            {
                public List<Vertex> Vertices = new List<Vertex>();
                public bool Closed;

                [XmlType("BoundaryVertex")]
                public class Vertex
                {
                    public double X;
                    public double Y;
                    public double Bulge;
                }
            }

            [XmlInclude(typeof(LineEdge)), XmlInclude(typeof(ArcEdge)), XmlInclude(typeof(EllipseEdge)), XmlInclude(typeof(SplineEdge))]
            public class Edge
            {
            }

            public class LineEdge : Edge
            {
                public Point2D Start;
                public Point2D End;
            }

            public class ArcEdge : Edge
            {
                public Point2D Center;
                public double Radius;
                public double StartAngle;
                public double EndAngle;
            }

            public class EllipseEdge : Edge
            {
                public Point2D Center;
                public Vector2D MajorAxisEndPoint;
                public Vector2D MinorAxisEndPoint;
                public double StartAngle;
                public double EndAngle;
            }

            public class SplineEdge : Edge
            {
                public int Degree;
                public List<Point2D> ControlPoints = new List<Point2D>();
                public List<double> Knots = new List<double>();
                public FitData FitPointData;

                public class FitData
                {
                    public List<Point2D> FitPoints = new List<Point2D>();
                }
            }
        }
    }
}
