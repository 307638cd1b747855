using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using GalmeZo.ApplicationServices;
using GalmeZo.Geometry;

namespace GalmeZo.DatabaseServices
{
    /// <summary>
    /// The drawing's store: its tables, block definitions, model-space and layout entities. It
    /// keeps copies, so a change to an entity reaches the drawing only through UpdateEntity.
    /// </summary>
    public class Database
    {
        private static readonly MethodInfo _memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private int _lastId;
        private SortedDictionary<int, Entity> _modelSpace = new SortedDictionary<int, Entity>();
        private SortedDictionary<int, Entity> _layoutSpace = new SortedDictionary<int, Entity>();
        private List<Linetype> _heldLinetypes = new List<Linetype>();
        private List<Linetype> _linetypes = new List<Linetype>();
        private List<Layer> _layers = new List<Layer>();
        private List<DimStyle> _dimStyles = new List<DimStyle>();
        private List<Block> _blocks = new List<Block>();

        internal IList<Linetype> Linetypes
        {
            get
            {
                return _linetypes.AsReadOnly();
            }
        }

        internal IList<Layer> Layers
        {
            get
            {
                return _layers.AsReadOnly();
            }
        }

        internal IList<DimStyle> DimStyles
        {
            get
            {
                return _dimStyles.AsReadOnly();
            }
        }

        internal IList<Block> Blocks
        {
            get
            {
                return _blocks.AsReadOnly();
            }
        }

        /// <summary>
        /// The model-space entities that are not erased, in id order.
        /// </summary>
        internal IList<Entity> ModelSpace
        {
            get
            {
                return Unerased(_modelSpace);
            }
        }

        /// <summary>
        /// The paper-space layouts' entities that are not erased, in id order; each one's
        /// LayoutIndex tells its layout.
        /// </summary>
        internal IList<Entity> LayoutEntities
        {
            get
            {
                return Unerased(_layoutSpace);
            }
        }

        /// <summary>
        /// Puts a copy of the entity in model space under the next ObjectId, written into e.
        /// </summary>
        public void AppendEntity(Entity e)
        {
            Store(_modelSpace, e);
        }

        /// <summary>
        /// Puts a copy of the entity in paper-space layout layoutIndex (0 is the first).
        /// </summary>
        public void AppendEntityToLayout(Entity e, int layoutIndex)
        {
            e.LayoutIndex = layoutIndex;
            Store(_layoutSpace, e);
        }

        /// <summary>
        /// A copy of the entity stored under id; null for an unknown or erased id.
        /// </summary>
        public Entity GetEntity(int id)
        {
            Entity stored = Find(id);
            return (stored == null || stored.IsErased) ? null : (Entity)Copy(stored);
        }

        /// <summary>
        /// Replaces the entity stored under e.ObjectId with a copy of e.
        /// </summary>
        public void UpdateEntity(Entity e)
        {
            if (_modelSpace.ContainsKey(e.ObjectId))
            {
                Put(_modelSpace, e);
            }
            else if (_layoutSpace.ContainsKey(e.ObjectId))
            {
                Put(_layoutSpace, e);
            }
        }

        public void RemoveEntity(int id)
        {
            Entity stored = Find(id);
            if (stored != null)
            {
                stored.IsErased = true;
            }
        }

        public void AppendBlock(Block block)
        {
            Replace(_blocks, block, block.BlockName, b => b.BlockName);
        }

        /// <summary>
        /// Holds the linetype until UpdateLinetypes puts it into the linetype table.
        /// </summary>
        public void AddLinetype(Linetype lt)
        {
            Replace(_heldLinetypes, lt, lt.name, l => l.name);
        }

        public void UpdateLinetypes()
        {
            foreach (Linetype lt in _heldLinetypes)
            {
                Replace(_linetypes, lt, lt.name, l => l.name);
            }
            _heldLinetypes.Clear();
        }

        /// <summary>
        /// Adds the layer only when its linetype is in the linetype table.
        /// </summary>
        public void AddLayer(Layer layer)
        {
            if (!_linetypes.Exists(l => SameName(l.name, layer.linetype)))
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nLayer " + layer.name + " left out: linetype " + layer.linetype + " is not loaded.");
                return;
            }
            Replace(_layers, layer, layer.name, l => l.name);
        }

        public void AddDimStyle(DimStyle ds)
        {
            Replace(_dimStyles, ds, ds.styleName, d => d.styleName);
        }

        /// <summary>
        /// Copies of the referenced block's entities placed by the reference: each point p goes to
        /// insertPoint + rotate(rotation, (scaleX * (p.x - base.x), scaleY * (p.y - base.y))), with
        /// the rotation in degrees. An unknown block gives an empty list.
        /// </summary>
        public List<Entity> GetBlockRefEntities(BlockRef blockRef)
        {
            List<Entity> placed = new List<Entity>();
            Block block = _blocks.Find(b => SameName(b.BlockName, blockRef.blockName));
            if (block == null)
            {
                return placed;
            }
            double radians = blockRef.rotation * Math.PI / 180.0;
            double cos = Math.Cos(radians), sin = Math.Sin(radians);
            double sx = blockRef.scaleX, sy = blockRef.scaleY;
            Point3d basePt = block.BasePoint, insPt = blockRef.insertPoint;
            Func<double, double, double[]> place = (x, y) =>
            {
                double dx = sx * (x - basePt.x), dy = sy * (y - basePt.y);
                return new double[] { insPt.x + cos * dx - sin * dy, insPt.y + sin * dx + cos * dy };
            };
            foreach (Entity source in block.Objects)
            {
                Entity e = (Entity)Copy(source);
                VisitPoints(e, place);
                if (e is Arc)
                {
                    Arc arc = (Arc)e;
                    arc.radius *= Math.Abs(sx);
                    arc.startAngle += blockRef.rotation;
                    arc.endAngle += blockRef.rotation;
                }
                else if (e is Circle)
                {
                    ((Circle)e).radius *= Math.Abs(sx);
                }
                else if (e is Ellipse && ((Ellipse)e).startPoint != null)
                {
                    // The major axis end is relative to the centre: it turns and scales, but does
                    // not move.
                    Ellipse el = (Ellipse)e;
                    double[] origin = place(basePt.x, basePt.y), axisEnd = place(basePt.x + el.startPoint.x, basePt.y + el.startPoint.y);
                    el.startPoint.x = axisEnd[0] - origin[0];
                    el.startPoint.y = axisEnd[1] - origin[1];
                    el.radiusMajor *= Math.Abs(sx);
                    el.radiusMinor *= Math.Abs(sx);
                }
                else if (e is BlockRef)
                {
                    BlockRef nested = (BlockRef)e;
                    nested.scaleX *= sx;
                    nested.scaleY *= sy;
                    nested.rotation += blockRef.rotation;
                }
                e.Extent = ExtentOf(e);
                placed.Add(e);
            }
            return placed;
        }

        private void Store(SortedDictionary<int, Entity> space, Entity e)
        {
            e.ObjectId = ++_lastId;
            Put(space, e);
        }

        private void Put(SortedDictionary<int, Entity> space, Entity e)
        {
            Entity stored = (Entity)Copy(e);
            stored.Extent = ExtentOf(stored);
            space[e.ObjectId] = stored;
        }

        private Entity Find(int id)
        {
            Entity stored;
            if (_modelSpace.TryGetValue(id, out stored) || _layoutSpace.TryGetValue(id, out stored))
            {
                return stored;
            }
            return null;
        }

        private static IList<Entity> Unerased(SortedDictionary<int, Entity> space)
        {
            List<Entity> list = new List<Entity>();
            foreach (Entity e in space.Values)
            {
                if (!e.IsErased)
                {
                    list.Add(e);
                }
            }
            return list.AsReadOnly();
        }

        private static bool SameName(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Adds the item, or puts it in the place of the same-named one.
        /// </summary>
        private static void Replace<T>(List<T> list, T item, string name, Func<T, string> nameOf)
        {
            int index = list.FindIndex(x => SameName(nameOf(x), name));
            if (index >= 0)
            {
                list[index] = item;
            }
            else
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// A deep copy: every object the value holds is copied too.
        /// </summary>
        private static object Copy(object o)
        {
            if (o == null || o is string || o.GetType().IsValueType)
            {
                return o;
            }
            Array array = o as Array;
            if (array != null)
            {
                Array arrayCopy = (Array)array.Clone();
                for (int i = 0; i < array.Length; i++)
                {
                    arrayCopy.SetValue(Copy(array.GetValue(i)), i);
                }
                return arrayCopy;
            }
            object copy = _memberwiseClone.Invoke(o, null);
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(copy, Copy(f.GetValue(o)));
                }
            }
            return copy;
        }

        /// <summary>
        /// The bounding rectangle of the entity's points (an arc or circle its centre plus and
        /// minus its radius); null for an entity with no points.
        /// </summary>
        private Rect ExtentOf(Entity e)
        {
            double[] box = null;
            Func<double, double, double[]> grow = (x, y) =>
            {
                box = box == null ? new double[] { x, y, x, y } : new double[] { Math.Min(box[0], x), Math.Min(box[1], y), Math.Max(box[2], x), Math.Max(box[3], y) };
                return null;
            };
            double radius = e is Arc ? ((Arc)e).radius : e is Circle ? ((Circle)e).radius : e is Ellipse ? ((Ellipse)e).radiusMajor : 0;
            Point3d center = e is Arc ? ((Arc)e).center : e is Circle ? ((Circle)e).center : e is Ellipse ? ((Ellipse)e).center : null;
            if (center != null)
            {
                grow(center.x - radius, center.y - radius);
                grow(center.x + radius, center.y + radius);
            }
            else if (e is Viewport)
            {
                Viewport vp = (Viewport)e;
                grow(vp.center.x - vp.width / 2, vp.center.y - vp.height / 2);
                grow(vp.center.x + vp.width / 2, vp.center.y + vp.height / 2);
            }
            else if (e is BlockRef)
            {
                foreach (Entity placed in GetBlockRefEntities((BlockRef)e))
                {
                    if (placed.Extent != null)
                    {
                        grow(placed.Extent.x1, placed.Extent.y1);
                        grow(placed.Extent.x2, placed.Extent.y2);
                    }
                }
                if (box == null)
                {
                    VisitPoints(e, grow);
                }
            }
            else
            {
                VisitPoints(e, grow);
            }
            return box == null ? null : new Rect(box[0], box[1], box[2], box[3]);
        }

        /// <summary>
        /// Calls visit with each point of the entity; where it returns new coordinates, the point
        /// is moved there.
        /// </summary>
        private static void VisitPoints(Entity e, Func<double, double, double[]> visit)
        {
            List<Point3d> points = new List<Point3d>();
            List<Vertex2d> vertices = new List<Vertex2d>();
            if (e is Line) { points.Add(((Line)e).startPt); points.Add(((Line)e).endPt); }
            else if (e is Polyline && ((Polyline)e).vertices != null) { vertices.AddRange(((Polyline)e).vertices); }
            else if (e is Polyline3D && ((Polyline3D)e).points != null) { points.AddRange(((Polyline3D)e).points); }
            else if (e is Arc) { points.Add(((Arc)e).center); }
            else if (e is Circle) { points.Add(((Circle)e).center); }
            else if (e is Point) { points.Add(((Point)e).vertex); }
            else if (e is Text) { points.Add(((Text)e).insertPoint); }
            else if (e is MText) { points.Add(((MText)e).insertPoint); }
            else if (e is BlockRef) { points.Add(((BlockRef)e).insertPoint); }
            else if (e is Viewport) { points.Add(((Viewport)e).center); }
            else if (e is Spline)
            {
                Spline sp = (Spline)e;
                if (sp.controlPoints != null) points.AddRange(sp.controlPoints);
                if (sp.fitPoints != null) points.AddRange(sp.fitPoints);
            }
            else if (e is Dimension)
            {
                Dimension d = (Dimension)e;
                points.AddRange(new Point3d[] { d.defPoint1, d.defPoint2, d.defPoint3, d.defPoint4, d.defPoint5, d.defPoint6, d.textPoint });
            }
            else if (e is Ellipse) { points.Add(((Ellipse)e).center); }
            else if (e is Hatch && ((Hatch)e).boundaries != null)
            {
                foreach (Boundary b in ((Hatch)e).boundaries)
                {
                    foreach (Entity edge in b.entities ?? new Entity[0])
                    {
                        if (edge != null) VisitPoints(edge, visit);
                    }
                }
            }
            foreach (Point3d p in points)
            {
                double[] moved = p == null ? null : visit(p.x, p.y);
                if (moved != null) { p.x = moved[0]; p.y = moved[1]; }
            }
            foreach (Vertex2d v in vertices)
            {
                double[] moved = visit(v.x, v.y);
                if (moved != null) { v.x = moved[0]; v.y = moved[1]; }
            }
        }
    }
}
