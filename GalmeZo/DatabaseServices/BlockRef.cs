/*
 * Holds a block reference as plain mutable state: the constructor stores its five arguments in
 * fields, and each property reads or writes one field with no check or conversion, so a null name,
 * a zero scale or any rotation value is kept exactly as given.
 */
using GalmeZo.Geometry;

namespace GalmeZo.DatabaseServices
{
    /// <summary>
    /// A reference to a block definition by name. Rotation is in degrees, as for the other entities.
    /// </summary>
    public class BlockRef : Entity
    {
        private string _blockName;
        private Point3d _insertPoint;
        /// <summary>
        /// The two scale factors are kept apart, so a reference can be stretched unevenly; nothing
        /// here forces them to be equal or non-zero.
        /// </summary>
        private double _scaleX;
        private double _scaleY;
        private double _rotation;

        /// <summary>
        /// Arguments go in order to name, insertion point, X scale, Y scale and rotation, with no
        /// validation.
        /// </summary>
        public BlockRef(string Name, Point3d pt, double sX, double sY, double Rotation)
        {
            _blockName = Name;
            _insertPoint = pt;
            _scaleX = sX;
            _scaleY = sY;
            _rotation = Rotation;
        }

        public string blockName
        {
            get
            {
                return _blockName;
            }
            set
            {
                _blockName = value;
            }
        }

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

        public double scaleX
        {
            get
            {
                return _scaleX;
            }
            set
            {
                _scaleX = value;
            }
        }

        public double scaleY
        {
            get
            {
                return _scaleY;
            }
            set
            {
                _scaleY = value;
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
