/*
 * Holds a style name and sixteen further values, each exposed through a property that reads and
 * writes its field with no conversion or range check. The values keep the C# types declared here
 * (int, double, short, string), so code filling them from another source must convert to these
 * widths. A new instance has null strings and zero numbers until set. It derives from DBObject, so
 * it also carries ObjectId.
 */
namespace GalmeZo.DatabaseServices
{
    public class DimStyle : DBObject
    {
        private string _styleName;
        /// <summary>
        /// DIMCLRD, DIMCLRE, DIMCLRT and DIMTAD are int, while DIMLUNIT, DIMDEC, DIMADEC and
        /// arrowType are short. A value above 32767 does not fit the short ones and must be
        /// range-checked before the cast.
        /// </summary>
        private int _dimclrd;
        private double _dimdle;
        private int _dimclre;
        private double _dimexe;
        private double _dimexo;
        /// <summary>
        /// DIMBLK1 and DIMBLK2 are separate strings, null until set, and no code here ties them to
        /// arrowType.
        /// </summary>
        private string _dimblk1;
        private string _dimblk2;
        /// <summary>
        /// The double values (DIMDLE, DIMEXE, DIMEXO, DIMASZ, DIMTXT, DIMGAP) carry no sign or unit
        /// check, so a negative value is stored as is.
        /// </summary>
        private double _dimasz;
        private int _dimclrt;
        private double _dimtxt;
        private int _dimtad;
        private double _dimgap;
        private short _dimlunit;
        private short _dimdec;
        private short _dimadec;
        private short _arrowType;

        /// <summary>
        /// styleName is null until set and is separate from the ObjectId that DBObject holds.
        /// </summary>
        public new string styleName
        {
            get
            {
                return _styleName;
            }
            set
            {
                _styleName = value;
            }
        }

        public int DIMCLRD
        {
            get
            {
                return _dimclrd;
            }
            set
            {
                _dimclrd = value;
            }
        }

        public double DIMDLE
        {
            get
            {
                return _dimdle;
            }
            set
            {
                _dimdle = value;
            }
        }

        public int DIMCLRE
        {
            get
            {
                return _dimclre;
            }
            set
            {
                _dimclre = value;
            }
        }

        public double DIMEXE
        {
            get
            {
                return _dimexe;
            }
            set
            {
                _dimexe = value;
            }
        }

        public double DIMEXO
        {
            get
            {
                return _dimexo;
            }
            set
            {
                _dimexo = value;
            }
        }

        public string DIMBLK1
        {
            get
            {
                return _dimblk1;
            }
            set
            {
                _dimblk1 = value;
            }
        }

        public string DIMBLK2
        {
            get
            {
                return _dimblk2;
            }
            set
            {
                _dimblk2 = value;
            }
        }

        public double DIMASZ
        {
            get
            {
                return _dimasz;
            }
            set
            {
                _dimasz = value;
            }
        }

        public int DIMCLRT
        {
            get
            {
                return _dimclrt;
            }
            set
            {
                _dimclrt = value;
            }
        }

        public double DIMTXT
        {
            get
            {
                return _dimtxt;
            }
            set
            {
                _dimtxt = value;
            }
        }

        public int DIMTAD
        {
            get
            {
                return _dimtad;
            }
            set
            {
                _dimtad = value;
            }
        }

        public double DIMGAP
        {
            get
            {
                return _dimgap;
            }
            set
            {
                _dimgap = value;
            }
        }

        public short DIMLUNIT
        {
            get
            {
                return _dimlunit;
            }
            set
            {
                _dimlunit = value;
            }
        }

        public new short DIMDEC
        {
            get
            {
                return _dimdec;
            }
            set
            {
                _dimdec = value;
            }
        }

        public short DIMADEC
        {
            get
            {
                return _dimadec;
            }
            set
            {
                _dimadec = value;
            }
        }

        public short arrowType
        {
            get
            {
                return _arrowType;
            }
            set
            {
                _arrowType = value;
            }
        }
    }
}
