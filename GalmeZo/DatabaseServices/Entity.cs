/*
 * Base for the geometry classes in this namespace. It adds a layer, linetype, color, line width,
 * layout index, erased flag and extent rectangle to DBObject, all stored as given. Line, Arc,
 * Circle and the other shapes add their own fields on top.
 */
using System.Runtime.InteropServices;

namespace GalmeZo.DatabaseServices
{
    public class Entity : DBObject
    {
        /// <summary>
        /// Together with the new ObjectId below, this field hides DBObject.ObjectId. The id read
        /// through an Entity reference and the id read through a DBObject reference are therefore
        /// two separate values, and setting one leaves the other unchanged.
        /// </summary>
        private int _objectId;
        private string _layer;
        private int _color;
        private int _linewidth;
        private string _linetype;
        private int _layoutIndex;
        private bool _isErased;
        private Rect _extent;

        public new int ObjectId
        {
            get
            {
                return _objectId;
            }
            set
            {
                _objectId = value;
            }
        }

        public string Layer
        {
            get
            {
                return _layer;
            }
            set
            {
                _layer = value;
            }
        }

        public int Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
            }
        }

        public int Linewidth
        {
            get
            {
                return _linewidth;
            }
            set
            {
                _linewidth = value;
            }
        }

        public string Linetype
        {
            get
            {
                return _linetype;
            }
            set
            {
                _linetype = value;
            }
        }

        public int LayoutIndex
        {
            get
            {
                return _layoutIndex;
            }
            set
            {
                _layoutIndex = value;
            }
        }

        /// <summary>
        /// MarshalAs U1 keeps this bool one byte wide across interop. Setting it only records the
        /// flag; nothing here removes the entity from a list such as Block.Objects.
        /// </summary>
        public bool IsErased
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _isErased;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                _isErased = value;
            }
        }

        /// <summary>
        /// Null until set, and not recomputed when a subclass's geometry changes.
        /// </summary>
        public Rect Extent
        {
            get
            {
                return _extent;
            }
            set
            {
                _extent = value;
            }
        }
    }
}
