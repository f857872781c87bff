/*
 * Provides null-tolerant helpers over AgentGeoContent: packing, copying, tag filtering,
 * transforming, and looking up a point, plane or centre by tag. Null content is treated as empty,
 * and a blank tag means every item. GetByTag feeds ReleaseGeometry and ReleaseValues, which hand
 * out copies from the per-item helpers and drop items that yield nothing. The resolve methods scan
 * items in list order and return the first item with the tag that produces a usable value through
 * BEAgentGeoItemOps.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace AgentPacker
{
    public static class BEAgentGeoContentOps
    {
        public static AgentGeoContent Pack(IEnumerable<AgentGeoItem> items)
        {
            return new AgentGeoContent(items);
        }

        /// <summary>
        /// Null input yields new empty content rather than null. A non-null result also depends on
        /// DuplicateGeometry returning an AgentGeoContent; otherwise the `as` cast gives null.
        /// </summary>
        public static AgentGeoContent Duplicate(AgentGeoContent content)
        {
            if (content == null)
                return new AgentGeoContent();

            return content.DuplicateGeometry() as AgentGeoContent;
        }

        /// <summary>
        /// Returns a new list holding the same item references, minus null entries. Adding to or
        /// removing from this list leaves the content's own list unchanged.
        /// </summary>
        public static List<AgentGeoItem> GetItems(AgentGeoContent content)
        {
            List<AgentGeoItem> result = new List<AgentGeoItem>();

            if (content == null || content.Items == null)
                return result;

            for (int i = 0; i < content.Items.Count; i++)
            {
                AgentGeoItem item = content.Items[i];
                if (item != null)
                    result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// A blank tag returns every non-null item through GetItems instead of filtering.
        /// </summary>
        public static List<AgentGeoItem> GetByTag(AgentGeoContent content, string tag)
        {
            if (content == null)
                return new List<AgentGeoItem>();

            if (string.IsNullOrWhiteSpace(tag))
                return GetItems(content);

            return content.GetByTag(tag);
        }

        /// <summary>
        /// Items whose geometry copy comes back null are skipped, so the result can hold fewer
        /// entries than the items that matched the tag.
        /// </summary>
        public static List<GeometryBase> ReleaseGeometry(AgentGeoContent content, string tag)
        {
            List<GeometryBase> result = new List<GeometryBase>();
            List<AgentGeoItem> items = GetByTag(content, tag);

            for (int i = 0; i < items.Count; i++)
            {
                GeometryBase geo = BEAgentGeoItemOps.ReleaseGeometry(items[i]);
                if (geo != null)
                    result.Add(geo);
            }

            return result;
        }

        /// <summary>
        /// Plane items come out as boxed Plane values and the others as geometry copies, so callers
        /// must check the element type.
        /// </summary>
        public static List<object> ReleaseValues(AgentGeoContent content, string tag)
        {
            List<object> result = new List<object>();
            List<AgentGeoItem> items = GetByTag(content, tag);

            for (int i = 0; i < items.Count; i++)
            {
                object value = BEAgentGeoItemOps.ReleaseValue(items[i]);
                if (value != null)
                    result.Add(value);
            }

            return result;
        }

        public static AgentGeoContent TransformAll(AgentGeoContent content, Transform transform)
        {
            if (content == null)
                return new AgentGeoContent();

            AgentGeoContent result = content.Transform(transform) as AgentGeoContent;
            // The fallback means callers always get a content object, even when Transform does not
            // return an AgentGeoContent.
            return result ?? new AgentGeoContent();
        }

        /// <summary>
        /// Builds new content in the original item order. Items whose tag equals the given tag,
        /// compared ordinally and case-sensitively, are transformed. All other items are duplicated
        /// unchanged.
        /// </summary>
        public static AgentGeoContent TransformByTag(AgentGeoContent content, string tag, Transform transform)
        {
            if (content == null || content.Items == null)
                return new AgentGeoContent();

            if (string.IsNullOrWhiteSpace(tag))
                return TransformAll(content, transform);

            List<AgentGeoItem> newItems = new List<AgentGeoItem>();

            for (int i = 0; i < content.Items.Count; i++)
            {
                AgentGeoItem item = content.Items[i];
                if (item == null)
                    continue;

                // For example, with tag "a" and items [a, b], the result is [a transformed, copy
                // of b]. Null entries are dropped along the way.
                AgentGeoItem newItem = (item.Tag == tag)
                    ? BEAgentGeoItemOps.Transform(item, transform)
                    : BEAgentGeoItemOps.Duplicate(item);

                if (newItem != null)
                    newItems.Add(newItem);
            }

            return new AgentGeoContent(newItems);
        }

        /// <summary>
        /// An item with the right tag that is not a point or plane item does not end the search. A
        /// later item with the same tag can still match, and only the first success is returned.
        /// </summary>
        public static bool TryResolvePointByKey(AgentGeoContent content, string key, out Point3d point)
        {
            point = Point3d.Unset;

            if (content == null || content.Items == null || string.IsNullOrWhiteSpace(key))
                return false;

            for (int i = 0; i < content.Items.Count; i++)
            {
                AgentGeoItem item = content.Items[i];
                if (item == null || item.Tag != key)
                    continue;

                if (BEAgentGeoItemOps.TryGetPoint(item, out point))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only plane items with a valid plane can succeed. Geometry items with the key are passed
        /// over.
        /// </summary>
        public static bool TryResolvePlaneByKey(AgentGeoContent content, string key, out Plane plane)
        {
            plane = Plane.Unset;

            if (content == null || content.Items == null || string.IsNullOrWhiteSpace(key))
                return false;

            for (int i = 0; i < content.Items.Count; i++)
            {
                AgentGeoItem item = content.Items[i];
                if (item == null || item.Tag != key)
                    continue;

                if (BEAgentGeoItemOps.TryGetPlane(item, out plane))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A plane item contributes its origin. A geometry item contributes the centre of its
        /// bounding box.
        /// </summary>
        public static bool TryResolveBoundingBoxCenterByKey(AgentGeoContent content, string key, out Point3d center)
        {
            center = Point3d.Unset;

            if (content == null || content.Items == null || string.IsNullOrWhiteSpace(key))
                return false;

            for (int i = 0; i < content.Items.Count; i++)
            {
                AgentGeoItem item = content.Items[i];
                if (item == null || item.Tag != key)
                    continue;

                if (BEAgentGeoItemOps.TryGetBoundingBoxCenter(item, out center))
                    return true;
            }

            return false;
        }
    }
}
