/*
 * Holds a straight segment as a start point and an end point, stored as given. The parameterless
 * constructor leaves both null.
 */
using GalmeZo.Geometry;

namespace GalmeZo.DatabaseServices
{
    public class Line : Entity
    {
        /// <summary>
        /// Point3d references shared with callers, so moving a returned point moves the line. Equal
        /// start and end points are accepted.
        /// </summary>
        private Point3d _startPt;
        private Point3d _endPt;

        public Line(Point3d p1, Point3d p2)
        {
            _startPt = p1;
            _endPt = p2;
        }

        public Line() { }

        public Point3d startPt
        {
            get
            {
                return _startPt;
            }
            set
            {
                _startPt = value;
            }
        }

        public Point3d endPt
        {
            get
            {
                return _endPt;
            }
            set
            {
                _endPt = value;
            }
        }
    }
}
