/*
 * Holds a vertex as x, y and a bulge value, stored as given; Polyline keeps these as its vertex
 * list entries.
 */
namespace GalmeZo.Geometry
{
    public class Vertex2d
    {
        private double _x;
        private double _y;
        /// <summary>
        /// bulge is kept as a plain double. Nothing here converts it or limits its range, so zero,
        /// negative and large values pass through unchanged.
        /// </summary>
        private double _bulge;

        public Vertex2d(double X, double Y, double bulg)
        {
            _x = X;
            _y = Y;
            _bulge = bulg;
        }

        public Vertex2d() { }

        public double x
        {
            get
            {
                return _x;
            }
            set
            {
                _x = value;
            }
        }

        public double y
        {
            get
            {
                return _y;
            }
            set
            {
                _y = value;
            }
        }

        public double bulge
        {
            get
            {
                return _bulge;
            }
            set
            {
                _bulge = value;
            }
        }
    }
}
