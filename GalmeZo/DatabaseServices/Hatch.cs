/*
 * Groups a hatch's boundary array, optional pattern and fill settings behind settable properties;
 * the constructor stores each argument in its field and the properties read or write them
 * directly, with no check that solidFill and pattern agree.
 */
using GalmeZo.Geometry;

namespace GalmeZo.DatabaseServices
{
    /// <summary>
    /// A hatch: its boundaries and pattern. solidFill is 1 for a hatch with no pattern, which is then
    /// null.
    /// </summary>
    public class Hatch : Entity
    {
        private Point3d _elevationPoint;
        /// <summary>
        /// An array is a reference, so the hatch shares it with the caller: changes made to its
        /// elements after construction show through boundaries.
        /// </summary>
        private Boundary[] _boundaries;
        private HatchPattern _pattern;
        /// <summary>
        /// Signed byte; values other than 1 are stored unchanged and given no meaning here.
        /// </summary>
        private sbyte _solidFill;
        /// <summary>
        /// An int rather than a bool, so any value the caller passes is kept as is.
        /// </summary>
        private int _associative;

        public Hatch(Point3d elevPt, Boundary[] bounds, HatchPattern pat, sbyte isSolid, int assoc)
        {
            _elevationPoint = elevPt;
            _boundaries = bounds;
            _pattern = pat;
            _solidFill = isSolid;
            _associative = assoc;
        }

        public Point3d elevationPoint
        {
            get
            {
                return _elevationPoint;
            }
            set
            {
                _elevationPoint = value;
            }
        }

        public Boundary[] boundaries
        {
            get
            {
                return _boundaries;
            }
            set
            {
                _boundaries = value;
            }
        }

        public HatchPattern pattern
        {
            get
            {
                return _pattern;
            }
            set
            {
                _pattern = value;
            }
        }

        public sbyte solidFill
        {
            get
            {
                return _solidFill;
            }
            set
            {
                _solidFill = value;
            }
        }

        public int associative
        {
            get
            {
                return _associative;
            }
            set
            {
                _associative = value;
            }
        }
    }
}
