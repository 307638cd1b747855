namespace GalmeZo.ApplicationServices
{
    /// <summary>
    /// The running CAD program, as plug-ins see it.
    /// </summary>
    public static class Application
    {
        private static DocumentManager _documentManager = new DocumentManager();

        public static DocumentManager DocumentManager
        {
            get
            {
                return _documentManager;
            }
        }
    }
}
