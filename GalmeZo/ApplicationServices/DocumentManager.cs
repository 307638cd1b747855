namespace GalmeZo.ApplicationServices
{
    /// <summary>
    /// Holds the open drawing; there is one from the start.
    /// </summary>
    public class DocumentManager
    {
        private Document _mdiActiveDocument = new Document();

        public Document MdiActiveDocument
        {
            get
            {
                return _mdiActiveDocument;
            }
            internal set
            {
                _mdiActiveDocument = value;
            }
        }
    }
}
