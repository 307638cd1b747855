/*
 * Holds text with an insertion point, a string, a height, a rotation and a short alignment code,
 * all stored as passed. Text holds the same first four values without alignment, and the two
 * classes share no base beyond Entity.
 */
using GalmeZo.Geometry;

namespace GalmeZo.DatabaseServices
{
    public class MText : Entity
    {
        private Point3d _insertPoint;
        private string _text;
        private double _height;
        private double _rotation;
        private short _alignment;

        /// <summary>
        /// The parameter names Text, Height, Rotation and Alignment match the property names except
        /// in case. Nothing checks for a positive height or a particular alignment value.
        /// </summary>
        public MText(Point3d pt, string Text, double Height, double Rotation, short Alignment)
        {
            _insertPoint = pt;
            _text = Text;
            _height = Height;
            _rotation = Rotation;
            _alignment = Alignment;
        }

        /// <summary>
        /// Leaves insertPoint and text null and the numbers 0.
        /// </summary>
        public MText() { }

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

        public short alignment
        {
            get
            {
                return _alignment;
            }
            set
            {
                _alignment = value;
            }
        }
    }
}
