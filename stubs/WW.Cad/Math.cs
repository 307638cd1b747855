// Stand-in for the WW.Cad library (WW.Math, WW.Cad.IO, WW.Cad.Model and below), which no
// registry here serves and whose DWG reader cannot be had: it holds only the types and members
// that GalmeZoTools' MyCommands.cs and MyReader.cs use, as plain classes with settable members.
// DwgReader reads a drawing stored as XML, these classes serialized with XmlSerializer.
namespace WW.Math
{
    public struct Point2D
    {
        public double X;
        public double Y;
    }

    public struct Point3D
    {
        public double X;
        public double Y;
        public double Z;
    }

    public struct Vector2D
    {
        public double X;
        public double Y;

        public double GetLength()
        {
            return System.Math.Sqrt(X * X + Y * Y);
        }
    }

    public struct Vector3D
    {
        public double X;
        public double Y;
        public double Z;

        public double GetLength()
        {
            return System.Math.Sqrt(X * X + Y * Y + Z * Z);
        }
    }
}
