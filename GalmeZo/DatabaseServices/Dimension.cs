/*
 * Carries one dimension entity as a set of settable values: the constructor takes all thirteen in
 * a fixed positional order and stores each in its field, and every property is a direct field read
 * or write. No member checks the type code against the listed ones, reads the flags or relates the
 * definition points to each other, so what each point means depends on the type code and on
 * whoever fills the object.
 */
using GalmeZo.Geometry;

namespace GalmeZo.DatabaseServices
{
    /// <summary>
    /// Type is the DXF dimension type code (0 linear, 1 aligned, 2 angular, 4 radius, 5 angular
    /// three-point). The six definition points are kept in the order the reader gives them.
    /// </summary>
    public class Dimension : Entity
    {
        private int _type;
        /// <summary>
        /// The flags are stored as one whole integer; no bit is tested or masked here.
        /// </summary>
        private int _flags;
        /// <summary>
        /// Stored as passed, so it may be null or empty; nothing here fills in a measured value.
        /// </summary>
        private string _text;
        private string _styleName;
        private Point3d _defPoint1;
        private Point3d _defPoint2;
        private Point3d _defPoint3;
        private Point3d _defPoint4;
        private Point3d _defPoint5;
        private Point3d _defPoint6;
        /// <summary>
        /// Kept whatever useTextPoint says; nothing here ties the two together, so reading
        /// textPoint returns the stored point even when the flag is false.
        /// </summary>
        private Point3d _textPoint;
        /// <summary>
        /// Stored as given with no normalisation to a range, so 370 stays 370 rather than becoming
        /// 10.
        /// </summary>
        private double _rotation;
        private bool _useTextPoint;

        /// <summary>
        /// Thirteen positional parameters, with p1 to p6 going to defPoint1 to defPoint6 in that
        /// order; swapping two Point3d arguments still compiles and silently reorders the
        /// definition points.
        /// </summary>
        public Dimension(int Type, int Flags, string Text, string StyleName, Point3d p1, Point3d p2, Point3d p3, Point3d p4, Point3d p5, Point3d p6, Point3d textPt, double Rotation, bool useTextPt)
        {
            _type = Type;
            _flags = Flags;
            _text = Text;
            _styleName = StyleName;
            _defPoint1 = p1;
            _defPoint2 = p2;
            _defPoint3 = p3;
            _defPoint4 = p4;
            _defPoint5 = p5;
            _defPoint6 = p6;
            _textPoint = textPt;
            _rotation = Rotation;
            _useTextPoint = useTextPt;
        }

        /// <summary>
        /// The setter accepts any int, including codes outside those listed, and nothing else in
        /// the object changes when the type changes.
        /// </summary>
        public int type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public int flags
        {
            get
            {
                return _flags;
            }
            set
            {
                _flags = value;
            }
        }

        public string text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }

        public string styleName
        {
            get
            {
                return _styleName;
            }
            set
            {
                _styleName = value;
            }
        }

        public Point3d defPoint1
        {
            get
            {
                return _defPoint1;
            }
            set
            {
                _defPoint1 = value;
            }
        }

        public Point3d defPoint2
        {
            get
            {
                return _defPoint2;
            }
            set
            {
                _defPoint2 = value;
            }
        }

        public Point3d defPoint3
        {
            get
            {
                return _defPoint3;
            }
            set
            {
                _defPoint3 = value;
            }
        }

        public Point3d defPoint4
        {
            get
            {
                return _defPoint4;
            }
            set
            {
                _defPoint4 = value;
            }
        }

        public Point3d defPoint5
        {
            get
            {
                return _defPoint5;
            }
            set
            {
                _defPoint5 = value;
            }
        }

        public Point3d defPoint6
        {
            get
            {
                return _defPoint6;
            }
            set
            {
                _defPoint6 = value;
            }
        }

        public Point3d textPoint
        {
            get
            {
                return _textPoint;
            }
            set
            {
                _textPoint = value;
            }
        }

        public double rotation
        {
            get
            {
                return _rotation;
            }
            set
            {
                _rotation = value;
            }
        }

        public bool useTextPoint
        {
            get
            {
                return _useTextPoint;
            }
            set
            {
                _useTextPoint = value;
            }
        }
    }
}
