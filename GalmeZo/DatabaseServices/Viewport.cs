/*
 * Holds the two rectangles a viewport pairs, as fields set by the constructor and read or written
 * through properties. Nothing here computes the ratio between them: a 100 by 50 window on the
 * sheet showing a 1000 by 500 model area implies 1:10, but a caller has to work that out from
 * width and viewWidth itself.
 */
using GalmeZo.Geometry;

namespace GalmeZo.DatabaseServices
{
    /// <summary>
    /// A paper-space window onto model space: centre and size on the sheet, then the centre and size of
    /// the model-space area it shows.
    /// </summary>
    public class Viewport : Entity
    {
        private Point3d _center;
        /// <summary>
        /// Width and height are independent and unchecked, so the sheet window and the model view
        /// can have different aspect ratios, which this class does not reconcile.
        /// </summary>
        private double _width;
        private double _height;
        private Point3d _viewCenter;
        private double _viewWidth;
        private double _viewHeight;

        /// <summary>
        /// The first three parameters describe the sheet side, the last three the model side.
        /// </summary>
        public Viewport(Point3d cp, double Width, double Height, Point3d viewCp, double viewW, double viewH)
        {
            _center = cp;
            _width = Width;
            _height = Height;
            _viewCenter = viewCp;
            _viewWidth = viewW;
            _viewHeight = viewH;
        }

        public Point3d center
        {
            get
            {
                return _center;
            }
            set
            {
                _center = value;
            }
        }

        public double width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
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

        public Point3d viewCenter
        {
            get
            {
                return _viewCenter;
            }
            set
            {
                _viewCenter = value;
            }
        }

        public double viewWidth
        {
            get
            {
                return _viewWidth;
            }
            set
            {
                _viewWidth = value;
            }
        }

        public double viewHeight
        {
            get
            {
                return _viewHeight;
            }
            set
            {
                _viewHeight = value;
            }
        }
    }
}
