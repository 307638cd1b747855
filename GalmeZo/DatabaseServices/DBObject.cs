/*
 * Base class holding an integer object id, which is 0 until set, for the classes that derive from
 * it.
 */
namespace GalmeZo.DatabaseServices
{
    public class DBObject
    {
        private int _objectId;

        public DBObject() { }

        public int ObjectId
        {
            get
            {
                return _objectId;
            }
            set
            {
                _objectId = value;
            }
        }
    }
}
