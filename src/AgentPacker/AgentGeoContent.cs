/*
 * Holds a list of tagged geometry items as one Grasshopper geometric value, so the group can be
 * previewed, transformed and passed along as a unit. Constructing from items, duplicating and
 * casting from other content copy each item through DuplicateGeometry, skipping nulls and items
 * whose copy is not an AgentGeoItem. Transform and Morph collect the per-item results into a new
 * content, while bounding boxes and viewport drawing are delegated item by item. Tag queries
 * return the stored items themselves, and RemoveByTag edits the list in place.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace AgentPacker
{
    /// <summary>
    /// Agent-level geometry content.
    /// Represents a tagged transformable geometry group.
    /// </summary>
    public partial class AgentGeoContent
        : GH_GeometricGoo<List<AgentGeoItem>>
        , IGH_PreviewData
    {
        /// <summary>
        /// Returns the live list, not a copy, so edits through it change this content directly.
        /// </summary>
        public List<AgentGeoItem> Items
        {
            get { return Value; }
        }

        public AgentGeoContent()
            : base(new List<AgentGeoItem>())
        {
        }

        public AgentGeoContent(IEnumerable<AgentGeoItem> items)
            : base(DuplicateItems(items))
        {
        }

        public override bool IsValid
        {
            get { return Value != null; }
        }

        public override string TypeName
        {
            get { return "Agent Geo Content"; }
        }

        public override string TypeDescription
        {
            get { return "A tagged transformable geometry group."; }
        }

        public override BoundingBox Boundingbox
        {
            get { return GetBoundingBox(); }
        }

        public BoundingBox ClippingBox
        {
            get { return Boundingbox; }
        }

        public BoundingBox GetBoundingBox()
        {
            if (Value == null || Value.Count == 0)
                return BoundingBox.Empty;

            // Seeds the result with the first usable box, then unions each later one. Example:
            // boxes from (0,0,0) to (1,1,1) and from (2,2,2) to (3,3,3) give (0,0,0) to (3,3,3).
            // Invalid items and invalid boxes are skipped, and with none left the result is Empty.
            bool found = false;
            BoundingBox bbox = BoundingBox.Empty;

            for (int i = 0; i < Value.Count; i++)
            {
                AgentGeoItem item = Value[i];
                if (item == null || item.IsValid == false)
                    continue;

                BoundingBox itemBox = item.Boundingbox;
                if (itemBox.IsValid == false)
                    continue;

                if (!found)
                {
                    bbox = itemBox;
                    found = true;
                }
                else
                {
                    bbox.Union(itemBox);
                }
            }

            return found ? bbox : BoundingBox.Empty;
        }

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            if (Value == null || Value.Count == 0)
                return BoundingBox.Empty;

            bool found = false;
            BoundingBox bbox = BoundingBox.Empty;

            for (int i = 0; i < Value.Count; i++)
            {
                AgentGeoItem item = Value[i];
                if (item == null || item.IsValid == false)
                    continue;

                // Same as the untransformed version, except that each item reports its box under
                // xform.
                BoundingBox itemBox = item.GetBoundingBox(xform);
                if (itemBox.IsValid == false)
                    continue;

                if (!found)
                {
                    bbox = itemBox;
                    found = true;
                }
                else
                {
                    bbox.Union(itemBox);
                }
            }

            return found ? bbox : BoundingBox.Empty;
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new AgentGeoContent(Value);
        }

        public override IGH_Goo Duplicate()
        {
            return DuplicateGeometry();
        }

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            List<AgentGeoItem> transformed = new List<AgentGeoItem>();

            if (Value != null)
            {
                for (int i = 0; i < Value.Count; i++)
                {
                    AgentGeoItem item = Value[i];
                    if (item == null)
                        continue;

                    // Results that are not an AgentGeoItem are dropped, and the constructor below
                    // copies the survivors again.
                    AgentGeoItem transformedItem = item.Transform(xform) as AgentGeoItem;
                    if (transformedItem != null)
                        transformed.Add(transformedItem);
                }
            }

            return new AgentGeoContent(transformed);
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            List<AgentGeoItem> morphed = new List<AgentGeoItem>();

            if (Value != null)
            {
                for (int i = 0; i < Value.Count; i++)
                {
                    AgentGeoItem item = Value[i];
                    if (item == null)
                        continue;

                    AgentGeoItem morphedItem = item.Morph(xmorph) as AgentGeoItem;
                    if (morphedItem != null)
                        morphed.Add(morphedItem);
                }
            }

            return new AgentGeoContent(morphed);
        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (Value == null)
                return;

            for (int i = 0; i < Value.Count; i++)
            {
                AgentGeoItem item = Value[i];
                if (item != null)
                    item.DrawViewportWires(args);
            }
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if (Value == null)
                return;

            for (int i = 0; i < Value.Count; i++)
            {
                AgentGeoItem item = Value[i];
                if (item != null)
                    item.DrawViewportMeshes(args);
            }
        }

        /// <summary>
        /// Matches by exact, case-sensitive equality, so a null tag finds items whose Tag is null;
        /// the result holds the stored items, not copies.
        /// </summary>
        public List<AgentGeoItem> GetByTag(string tag)
        {
            List<AgentGeoItem> result = new List<AgentGeoItem>();

            if (Value == null)
                return result;

            for (int i = 0; i < Value.Count; i++)
            {
                AgentGeoItem item = Value[i];
                if (item == null)
                    continue;

                if (item.Tag == tag)
                    result.Add(item);
            }

            return result;
        }

        public List<AgentGeoItem> GetByContainsTag(string text)
        {
            List<AgentGeoItem> result = new List<AgentGeoItem>();

            if (Value == null)
                return result;

            for (int i = 0; i < Value.Count; i++)
            {
                AgentGeoItem item = Value[i];
                if (item == null)
                    continue;

                // Case-sensitive substring match. The text must not be null, as string.Contains
                // throws on null, and an empty text matches every item with a non-null tag.
                if (item.Tag != null && item.Tag.Contains(text))
                    result.Add(item);
            }

            return result;
        }

        public override string ToString()
        {
            int count = Value == null ? 0 : Value.Count;
            return "AgentGeoContent (" + count.ToString() + " items)";
        }

        /// <summary>
        /// Scripts receive the live list, so changes made there reach this content.
        /// </summary>
        public override object ScriptVariable()
        {
            return Value;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            // The self check runs first, so a request for object or IGH_Goo gets this content. The
            // content does not implement IEnumerable<AgentGeoItem>, so a request for that type
            // falls to the next check and gets the live list, not a copy.
            if (typeof(Q).IsAssignableFrom(typeof(AgentGeoContent)))
            {
                object asSelf = this;
                target = (Q)asSelf;
                return true;
            }

            if (typeof(Q).IsAssignableFrom(typeof(List<AgentGeoItem>)))
            {
                object asList = Value;
                target = (Q)asList;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Source shapes are tried in a fixed order: another content; a GH_ObjectWrapper, which is
        /// unwrapped and retried; a single item; a typed item sequence; a goo sequence; a single
        /// goo; any other non-string sequence; and finally a direct item conversion. Content and
        /// items are copied, while goo and other values go through AgentGeoItem.CastFrom.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source == null)
                return false;

            AgentGeoContent content = source as AgentGeoContent;
            if (content != null)
            {
                Value = DuplicateItems(content.Value);
                return true;
            }

            GH_ObjectWrapper wrapper = source as GH_ObjectWrapper;
            if (wrapper != null && wrapper.Value != null)
            {
                return CastFrom(wrapper.Value);
            }

            AgentGeoItem item = source as AgentGeoItem;
            if (item != null)
            {
                // A single item always succeeds, even if its copy fails and the list stays empty.
                Value = new List<AgentGeoItem>();
                AgentGeoItem copy = item.DuplicateGeometry() as AgentGeoItem;
                if (copy != null)
                    Value.Add(copy);
                return true;
            }

            IEnumerable<AgentGeoItem> itemList = source as IEnumerable<AgentGeoItem>;
            if (itemList != null)
            {
                Value = DuplicateItems(itemList);
                return true;
            }

            IEnumerable<IGH_Goo> goos = source as IEnumerable<IGH_Goo>;
            if (goos != null)
            {
                // The list is replaced before converting, so when no goo converts, the method
                // returns false yet Value is already empty.
                Value = new List<AgentGeoItem>();
                foreach (IGH_Goo goo in goos)
                {
                    AgentGeoItem converted = new AgentGeoItem();
                    if (converted.CastFrom(goo))
                        Value.Add(converted);
                }

                return Value.Count > 0;
            }

            IGH_Goo singleGoo = source as IGH_Goo;
            if (singleGoo != null)
            {
                // A goo whose script value differs from itself is retried as that value; for
                // example, a goo holding a list is retried as that list. Only when it returns
                // itself is the goo converted directly.
                object script = singleGoo.ScriptVariable();
                if (script != null && !ReferenceEquals(script, source))
                    return CastFrom(script);

                AgentGeoItem converted = new AgentGeoItem();
                if (converted.CastFrom(singleGoo))
                {
                    Value = new List<AgentGeoItem>();
                    Value.Add(converted);
                    return true;
                }
            }

            System.Collections.IEnumerable enumerable = source as System.Collections.IEnumerable;
            // Strings are excluded so text is not walked character by character; it reaches the
            // fallback instead.
            if (enumerable != null && !(source is string))
            {
                Value = new List<AgentGeoItem>();

                foreach (object o in enumerable)
                {
                    AgentGeoItem converted = new AgentGeoItem();
                    if (converted.CastFrom(o))
                        Value.Add(converted);
                }

                return Value.Count > 0;
            }

            AgentGeoItem fallback = new AgentGeoItem();
            if (fallback.CastFrom(source))
            {
                Value = new List<AgentGeoItem>();
                Value.Add(fallback);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Null input gives an empty list, so the constructor taking items stores a non-null list.
        /// </summary>
        private static List<AgentGeoItem> DuplicateItems(IEnumerable<AgentGeoItem> items)
        {
            List<AgentGeoItem> result = new List<AgentGeoItem>();

            if (items == null)
                return result;

            foreach (AgentGeoItem item in items)
            {
                if (item == null)
                    continue;

                AgentGeoItem duplicated = item.DuplicateGeometry() as AgentGeoItem;
                if (duplicated != null)
                    result.Add(duplicated);
            }

            return result;
        }

        /// <summary>
        /// Same deep copy as DuplicateGeometry, typed as AgentGeoContent.
        /// </summary>
        public AgentGeoContent Clone()
        {
            return new AgentGeoContent(Value);
        }

        public int RemoveByTag(string tag)
        {
            if (Value == null || string.IsNullOrWhiteSpace(tag))
                return 0;

            // Unlike GetByTag, matching here ignores case, and the removal happens in place on the
            // live list; a blank tag removes nothing and returns 0.
            int removed = Value.RemoveAll(delegate(AgentGeoItem x)
            {
                return x != null &&
                       string.Equals(x.Tag, tag, StringComparison.OrdinalIgnoreCase);
            });

            return removed;
        }
    }
}
