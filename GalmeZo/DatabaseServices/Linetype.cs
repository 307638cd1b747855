/*
 * Holds a name, a description, an array of doubles and a pattern length. All are set through
 * properties only, since there is no constructor that takes values.
 */
namespace GalmeZo.DatabaseServices
{
    public class Linetype : DBObject
    {
        private string _name;
        private string _description;
        /// <summary>
        /// The array is stored by reference and patternLen is kept apart from it. Nothing here
        /// derives patternLen from the array entries or checks the two against each other.
        /// </summary>
        private double[] _dashDotSpace;
        private double _patternLen;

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

        public double[] dashDotSpace
        {
            get
            {
                return _dashDotSpace;
            }
            set
            {
                _dashDotSpace = value;
            }
        }

        public double patternLen
        {
            get
            {
                return _patternLen;
            }
            set
            {
                _patternLen = value;
            }
        }
    }
}
