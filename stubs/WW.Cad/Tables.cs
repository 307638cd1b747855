// Stand-in for the WW.Cad library (see Math.cs): the drawing's tables.
using System.Collections.Generic;
using WW.Cad.Model;
using WW.Math;

namespace WW.Cad.Model.Tables
{
    public class DxfLineType
    {
        public string Name;
        public string Description;
        public double TotalLength;
        public List<Element> Elements = new List<Element>();

        public class Element
        {
            public double Length;
        }
    }

    public class DxfLayer
    {
        public string Name = "0";
        public EntityColor Color = new EntityColor { ColorType = ColorType.ByColorIndex, ColorIndex = 7 };
        public short LineWeight;
        public DxfLineType LineType = new DxfLineType { Name = "Continuous" };
    }

    public class DxfDimensionStyle
    {
        public string Name;
        public short AngularDimensionDecimalPlaces;
        public double ArrowSize;
        public DxfBlock ArrowBlock;
        public DxfBlock SecondArrowBlock;
        public EntityColor DimensionLineColor = new EntityColor();
        public EntityColor ExtensionLineColor = new EntityColor();
        public EntityColor TextColor = new EntityColor();
        public short DecimalPlaces;
        public double DimensionLineExtension;
        public double ExtensionLineExtension;
        public double ExtensionLineOffset;
        public double DimensionLineGap;
        public LinearUnitFormat LinearUnitFormat;
        public DimensionTextVerticalAlignment TextVerticalAlignment;
        public double TextHeight;
    }

    public class DxfVPort
    {
        public Point2D Center;
        public double Height;
    }
}
