/*
 * Groups entities under a name and a base point. The constructor starts an empty list, AddObject
 * appends to it in call order, and Objects exposes that same list for reading or for replacement.
 * BlockId and Flags stay 0 until set.
 */
using System.Collections.Generic;
using GalmeZo.Geometry;

namespace GalmeZo.DatabaseServices
{
    public class Block
    {
        private int _blockId;
        private string _blockName;
        /// <summary>
        /// If this is replaced through Objects with null, a later AddObject throws
        /// NullReferenceException. Duplicates are kept, since List.Add does not check for them.
        /// </summary>
        private List<Entity> _objects;
        private Point3d _basePoint;
        private short _flags;

        /// <summary>
        /// Name and pnt are stored as given, with no null check.
        /// </summary>
        public Block(string Name, Point3d pnt)
        {
            _blockName = Name;
            _basePoint = pnt;
            _objects = new List<Entity>();
        }

        public void AddObject(Entity ent)
        {
            _objects.Add(ent);
        }

        public int BlockId
        {
            get
            {
                return _blockId;
            }
            set
            {
                _blockId = value;
            }
        }

        public string BlockName
        {
            get
            {
                return _blockName;
            }
            set
            {
                _blockName = value;
            }
        }

        public List<Entity> Objects
        {
            get
            {
                return _objects;
            }
            set
            {
                _objects = value;
            }
        }

        public Point3d BasePoint
        {
            get
            {
                return _basePoint;
            }
            set
            {
                _basePoint = value;
            }
        }

        public short Flags
        {
            get
            {
                return _flags;
            }
            set
            {
                _flags = value;
            }
        }
    }
}
