using System.Collections.Generic;

namespace GalmeZo.EditorInput
{
    /// <summary>
    /// The object ids of the entities a command works on.
    /// </summary>
    public class SelectionSet
    {
        private int[] _objectIds;

        public SelectionSet(IEnumerable<int> ids)
        {
            _objectIds = new List<int>(ids).ToArray();
        }

        public int Count
        {
            get
            {
                return _objectIds.Length;
            }
        }

        public int[] GetObjectIds()
        {
            return (int[])_objectIds.Clone();
        }
    }
}
