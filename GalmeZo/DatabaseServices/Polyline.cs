/*
 * Holds a 2D polyline as an ordered list of Vertex2d plus a closed flag. AddVertex appends to the
 * end, so the order of calls is the order of the vertices.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GalmeZo.Geometry;

namespace GalmeZo.DatabaseServices
{
    public class Polyline : Entity
    {
        private List<Vertex2d> _vertices;
        private bool _closed;

        /// <summary>
        /// Keeps the caller's list itself, so later changes to pts change this polyline. A null pts
        /// makes AddVertex throw NullReferenceException.
        /// </summary>
        public Polyline(List<Vertex2d> pts, [MarshalAs(UnmanagedType.U1)] bool isClosed)
        {
            _vertices = pts;
            _closed = isClosed;
        }

        /// <summary>
        /// Starts with an empty list and closed set to false.
        /// </summary>
        public Polyline()
        {
            _vertices = new List<Vertex2d>();
        }

        public void AddVertex(Vertex2d v)
        {
            _vertices.Add(v);
        }

        public List<Vertex2d> vertices
        {
            get
            {
                return _vertices;
            }
            set
            {
                _vertices = value;
            }
        }

        public bool closed
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _closed;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                _closed = value;
            }
        }
    }
}
