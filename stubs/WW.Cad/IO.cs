// Stand-in for the WW.Cad library (see Math.cs): the drawing reader.
using System.IO;
using System.Xml.Serialization;
using WW.Cad.Model;

namespace WW.Cad.IO
{
    public static class DwgReader
    {
        /// <summary>
        /// Reads a drawing stored as XML (a serialized DxfModel); a file it cannot read throws.
        /// </summary>
        public static DxfModel Read(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return (DxfModel)new XmlSerializer(typeof(DxfModel)).Deserialize(stream);
            }
        }
    }
}
