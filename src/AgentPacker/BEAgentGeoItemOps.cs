/*
 * Provides null-tolerant helpers for a single AgentGeoItem. An item that carries a plane
 * (HasPlane) is read through its plane before its geometry is considered, in ReleaseValue,
 * TryGetPoint and TryGetBoundingBoxCenter. Geometry is released as a duplicate, so callers can
 * change what they receive without touching the item.
 */
using Rhino.Geometry;

namespace AgentPacker
{
    public static class BEAgentGeoItemOps
    {
        public static AgentGeoItem Duplicate(AgentGeoItem item)
        {
            if (item == null)
                return null;

            return item.DuplicateGeometry() as AgentGeoItem;
        }

        public static GeometryBase ReleaseGeometry(AgentGeoItem item)
        {
            if (item == null || item.Value == null)
                return null;

            // Duplicate gives the caller its own geometry, so edits to the result stay out of the
            // item.
            return item.Value.Duplicate();
        }

        public static object ReleaseValue(AgentGeoItem item)
        {
            if (item == null)
                return null;

            // The plane wins even if Value is also set, so such an item never releases its
            // geometry through this method.
            if (item.HasPlane)
                return item.PlaneValue;

            if (item.Value == null)
                return null;

            return item.Value.Duplicate();
        }

        public static bool HasTag(AgentGeoItem item, string tag)
        {
            if (item == null)
                return false;

            // A blank tag matches any non-null item. Otherwise the tag must be equal under
            // ordinal, case-sensitive comparison.
            if (string.IsNullOrWhiteSpace(tag))
                return true;

            return item.Tag == tag;
        }

        public static AgentGeoItem Transform(AgentGeoItem item, Transform transform)
        {
            if (item == null)
                return null;

            return item.Transform(transform) as AgentGeoItem;
        }

        public static bool TryGetPoint(AgentGeoItem item, out Point3d point)
        {
            point = Point3d.Unset;

            if (item == null)
                return false;

            // For a plane item the origin is written to point even when the plane is invalid, but
            // the method then returns false.
            if (item.HasPlane)
            {
                point = item.PlaneValue.Origin;
                return item.PlaneValue.IsValid;
            }

            if (item.Value == null)
                return false;

            // Only Rhino Point geometry counts as a point. Curves, meshes and other geometry
            // return false.
            Point p = item.Value as Point;
            if (p != null)
            {
                point = p.Location;
                return true;
            }

            return false;
        }

        public static bool TryGetPlane(AgentGeoItem item, out Plane plane)
        {
            plane = Plane.Unset;

            if (item == null)
                return false;

            if (!item.HasPlane)
                return false;

            plane = item.PlaneValue;
            return plane.IsValid;
        }

        public static bool TryGetBoundingBoxCenter(AgentGeoItem item, out Point3d center)
        {
            center = Point3d.Unset;

            if (item == null)
                return false;

            if (item.HasPlane)
            {
                center = item.PlaneValue.Origin;
                return item.PlaneValue.IsValid;
            }

            if (item.Value == null)
                return false;

            // GetBoundingBox(true) asks for an accurate box. If the box is invalid, for example
            // for geometry without extent, the method returns false and leaves center Unset.
            BoundingBox bbox = item.Value.GetBoundingBox(true);
            if (!bbox.IsValid)
                return false;

            center = bbox.Center;
            return true;
        }
    }
}
