// Stand-in for the WW.Cad library (see Math.cs): a layout and what it holds.
using System.Collections.Generic;
using WW.Cad.Model.Entities;

namespace WW.Cad.Model.Objects
{
    public class DxfLayout
    {
        public List<DxfEntity> Entities = new List<DxfEntity>();
        public List<DxfViewport> Viewports = new List<DxfViewport>();
    }
}
