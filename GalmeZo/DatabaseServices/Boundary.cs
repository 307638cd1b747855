/*
 * Pairs an array of entities with a polyline flag. The parameterless constructor leaves the array
 * null and the flag false.
 */
using System.Runtime.InteropServices;

namespace GalmeZo.DatabaseServices
{
    public class Boundary
    {
        private bool _isPolyline;
        private Entity[] _entities;

        /// <summary>
        /// MarshalAs(UnmanagedType.U1) makes the bool cross interop as a single byte, matching the
        /// getter and setter below.
        /// </summary>
        public Boundary(Entity[] ent, [MarshalAs(UnmanagedType.U1)] bool isPoly)
        {
            _entities = ent;
            _isPolyline = isPoly;
        }

        public Boundary() { }

        public bool isPolyline
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _isPolyline;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                _isPolyline = value;
            }
        }

        public Entity[] entities
        {
            get
            {
                return _entities;
            }
            set
            {
                _entities = value;
            }
        }
    }
}
