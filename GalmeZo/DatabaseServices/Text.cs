/*
 * Holds text as an insertion point, a string, a height and a rotation, all stored as passed. MText
 * holds the same four values plus an alignment.
 */
using GalmeZo.Geometry;

namespace GalmeZo.DatabaseServices
{
    public class Text : Entity
    {
        private Point3d _insertPoint;
        private string _text;
        private double _height;
        private double _rotation;

        /// <summary>
        /// The parameter named Text shadows the class name inside this constructor only. No value
        /// is checked, so a null string or a zero height is kept.
        /// </summary>
        public Text(Point3d pt, string Text, double Height, double Rotation)
        {
            _insertPoint = pt;
            _text = Text;
            _height = Height;
            _rotation = Rotation;
        }

        /// <summary>
        /// Leaves insertPoint and text null and height and rotation 0.
        /// </summary>
        public Text() { }

        public Point3d insertPoint
        {
            get
            {
                return _insertPoint;
            }
            set
            {
                _insertPoint = value;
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

        public double height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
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
    }
}
