/*
 * Holds a layer's name, color, line width, line type and visibility in private fields, set once by
 * the constructor and then read or replaced through plain properties. The constructor never sets
 * _id, so it stays 0 until the id setter runs.
 */
using System.Runtime.InteropServices;

namespace GalmeZo.DatabaseServices
{
    /// <summary>
    /// id is a separate field from the inherited ObjectId. Setting one never changes the other.
    /// </summary>
    public class Layer : DBObject
    {
        private int _id;
        private string _name;
        private int _color;
        private int _linewidth;
        private string _linetype;
        private bool _visible;

        /// <summary>
        /// Values are stored as given, with no range or null checks. Visible crosses interop as a
        /// one-byte value.
        /// </summary>
        public Layer(string Name, int Color, int Linewidth, string Linetype, [MarshalAs(UnmanagedType.U1)] bool Visible)
        {
            _name = Name;
            _color = Color;
            _linewidth = Linewidth;
            _linetype = Linetype;
            _visible = Visible;
        }

        /// <summary>
        /// Because of new, this property hides the base member. Code holding the object through a
        /// DBObject reference reaches the base member instead of _id.
        /// </summary>
        public new int id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// Hidden the same way as id, so a DBObject reference does not read or write _name.
        /// </summary>
        public new string name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public int color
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

        public int linewidth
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

        public string linetype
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

        /// <summary>
        /// visible is false on a newly constructed Layer until set.
        /// </summary>
        public bool visible
        {
            // Marshalled as one byte across interop.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _visible;
            }
            // The incoming value uses the same one-byte marshalling as the getter's return.
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                _visible = value;
            }
        }
    }
}
