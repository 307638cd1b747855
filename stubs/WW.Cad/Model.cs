// Stand-in for the WW.Cad library (see Math.cs): the drawing and its colours.
using System.Collections.Generic;
using System.Xml.Serialization;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Objects;
using WW.Cad.Model.Tables;
using WW.Math;

namespace WW.Cad.Model
{
    public enum ColorType
    {
        ByLayer,
        ByBlock,
        ByColor,
        ByColorIndex
    }

    public enum LinearUnitFormat
    {
        Scientific,
        Decimal,
        Engineering,
        Architectural
    }

    public enum DimensionTextVerticalAlignment
    {
        Centered,
        Above
    }

    public class EntityColor
    {
        public ColorType ColorType;
        public short ColorIndex;
        public int Rgb;
    }

    public class DxfModel
    {
        public List<DxfLineType> LineTypes = new List<DxfLineType>();
        public List<DxfLayer> Layers = new List<DxfLayer>();
        public List<DxfDimensionStyle> DimensionStyles = new List<DxfDimensionStyle>();
        public List<DxfBlock> Blocks = new List<DxfBlock>();
        public List<DxfEntity> Entities = new List<DxfEntity>();
        public List<DxfLayout> Layouts = new List<DxfLayout>();
        public List<DxfVPort> VPorts = new List<DxfVPort>();

        /// <summary>
        /// The layouts in tab order, the model layout first; the file keeps them in that order.
        /// </summary>
        [XmlIgnore]
        public List<DxfLayout> OrderedLayouts
        {
            get { return Layouts; }
        }
    }

    public class DxfBlock
    {
        public string Name;
        public Point3D BasePoint;
        public List<DxfEntity> Entities = new List<DxfEntity>();
    }
}
