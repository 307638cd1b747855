/*
 * Describes a hatch pattern as plain data: the constructor fills all seven fields in parameter
 * order and each property reads or writes one field directly. A Hatch refers to one of these
 * through its pattern property, and the pattern in turn holds the PatternDefLine array for its
 * lines. Neither angle nor scale is applied to those lines here.
 */
namespace GalmeZo.DatabaseServices
{
    /// <summary>
    /// A hatch pattern: its name, angle in degrees, scale and pattern lines. Not an Entity.
    /// </summary>
    public class HatchPattern
    {
        private string _name;
        private string _description;
        private int _patternType;
        private double _angle;
        /// <summary>
        /// Not checked, so zero or a negative scale is kept.
        /// </summary>
        private double _scale;
        private bool _isDouble;
        /// <summary>
        /// An array is a reference, so the pattern shares it with whoever built it; a null or empty
        /// array is stored as it is.
        /// </summary>
        private PatternDefLine[] _lines;

        /// <summary>
        /// Parameter order matches field order: name, description, type, angle, scale, double flag,
        /// lines.
        /// </summary>
        public HatchPattern(string Name, string Description, int PatType, double Angle, double Scale, bool isDbl, PatternDefLine[] patLines)
        {
            _name = Name;
            _description = Description;
            _patternType = PatType;
            _angle = Angle;
            _scale = Scale;
            _isDouble = isDbl;
            _lines = patLines;
        }

        public string name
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

        public string description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        public int patternType
        {
            get
            {
                return _patternType;
            }
            set
            {
                _patternType = value;
            }
        }

        public double angle
        {
            get
            {
                return _angle;
            }
            set
            {
                _angle = value;
            }
        }

        public double scale
        {
            get
            {
                return _scale;
            }
            set
            {
                _scale = value;
            }
        }

        public bool isDouble
        {
            get
            {
                return _isDouble;
            }
            set
            {
                _isDouble = value;
            }
        }

        public PatternDefLine[] lines
        {
            get
            {
                return _lines;
            }
            set
            {
                _lines = value;
            }
        }
    }
}
