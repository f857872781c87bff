/*
 * Replaces an active agent with copies placed on planes carried by its own geometry, then
 * deactivates the original. Execute reads three gene parameters: a plane tag (default
 * "expansionPlane"), a spawn count (at least 1) and a list of per-child transforms. It collects
 * every valid plane whose item tag matches, falling back to the agent's current plane or world XY,
 * so there is always at least one target. For each target plane and spawn index it duplicates the
 * agent and gives the copy a new id. It maps the copy's center-key plane onto the target, applies
 * that child's transform in the moved plane's frame, sets the child's current plane to match, and
 * hands the child to the context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rhino.Geometry;

namespace AgentPacker
{
    public static class RuleActionExpansion
    {
        /// <summary>
        /// Parameter names looked up in gene.Parameters; an exact key is tried first, then a
        /// case-insensitive scan.
        /// </summary>
        private const string ParameterExpansionPlaneKey = "ExpansionPlaneKey";
        private const string ParameterSpawnCount = "SpawnCount";
        private const string ParameterChildTransforms = "ChildTransforms";

        public static void Execute(
            AgentInstance agent,
            AgentGeneInstruction gene,
            AgentSolverContext context)
        {
            // Early returns here and below leave the agent active and spawn nothing.
            if (agent == null || gene == null || context == null)
                return;

            if (!agent.IsActive)
                return;

            var content = agent.LocalGeoContent;
            if (content == null || content.Items == null)
                return;

            // Falls back to "expansionPlane" when the parameter is missing, is not a string, or is
            // blank.
            var planeKey = GetStringParameter(gene, ParameterExpansionPlaneKey, "expansionPlane");
            var expansionPlanes = TryResolvePlanesByKey(content, planeKey);
            // The fallback guarantees at least one target plane, so one pass of the spawn loop
            // always runs.
            if (expansionPlanes.Count == 0)
            {
                var fallbackPlane = agent.CurrentPlane.IsValid
                    ? agent.CurrentPlane
                    : Plane.WorldXY;

                expansionPlanes.Add(fallbackPlane);
            }

            // Clamped so zero or negative counts still spawn one child per plane; a stored 2.5
            // rounds to 2 under Math.Round's midpoint-to-even rule.
            var spawnCount = Math.Max(1, GetIntParameter(gene, ParameterSpawnCount, 1));
            // Transforms are matched to children by spawn index and reused for every plane; with
            // spawnCount 3 and two transforms, the third child on each plane gets Identity.
            var childTransforms = GetTransformListParameter(gene, ParameterChildTransforms);

            for (int p = 0; p < expansionPlanes.Count; p++)
            {
                var targetPlane = expansionPlanes[p];
                if (!targetPlane.IsValid)
                    targetPlane = agent.CurrentPlane.IsValid ? agent.CurrentPlane : Plane.WorldXY;

                for (int i = 0; i < spawnCount; i++)
                {
                    var childTransform = i < childTransforms.Count
                        ? childTransforms[i]
                        : Transform.Identity;

                    // A null duplicate is skipped without stopping the remaining spawns.
                    var child = agent.Duplicate();
                    if (child == null)
                        continue;

                    // Each child gets a fresh Guid instead of the id that Duplicate gives it.
                    child.Id = Guid.NewGuid();

                    // The child's anchor is the first valid plane in its own content tagged with
                    // the gene's center key; without one, world XY is used, so the child's world
                    // origin lands on the target.
                    if (!TryResolvePlaneByKey(child.LocalGeoContent, gene.CenterKey, out var childBasePlane))
                        childBasePlane = Plane.WorldXY;

                    var sourcePlane = childBasePlane.IsValid
                        ? childBasePlane
                        : Plane.WorldXY;

                    var placementTargetPlane = targetPlane.IsValid
                        ? targetPlane
                        : Plane.WorldXY;

                    // Maps the anchor frame onto the target frame, so the child's anchor plane
                    // ends up coinciding with the target plane.
                    var placementTransform = Transform.PlaneToPlane(sourcePlane, placementTargetPlane);

                    ApplyTransformToChild(child, placementTransform);

                    // childBasePlane is part of child geometry, so compute the child's plane
                    // after the same placement transform.
                    var transformedBasePlane = sourcePlane;
                    // Plane is a value type, so transforming this copy leaves sourcePlane
                    // unchanged.
                    transformedBasePlane.Transform(placementTransform);

                    // The per-child transform is interpreted in the moved anchor's frame, so a
                    // local X translation follows that plane's X axis rather than world X.
                    ApplyTransformAroundBasePlane(child, childTransform, transformedBasePlane);

                    var childCurrentPlane = transformedBasePlane;
                    // The same frame-relative transform is applied to the plane, so CurrentPlane
                    // tracks the transformed geometry.
                    ApplyPlaneRelativeTransform(ref childCurrentPlane, childTransform, transformedBasePlane);

                    // If the transform leaves the plane invalid (for example a zero scale), the
                    // target plane is used instead.
                    child.CurrentPlane = childCurrentPlane.IsValid
                        ? childCurrentPlane
                        : placementTargetPlane;

                    child.IsActive = true;

                    context.AddSpawnedAgent(child);
                }
            }

            // Runs once every plane has been processed, even if no child was added.
            agent.IsActive = false;
        }

        /// <summary>
        /// Conjugates a local transform by the plane frame: geometry is moved so basePlane sits on
        /// world XY, transformed, then moved back. With a base plane whose X axis is world Y, a
        /// local translation of (1,0,0) moves geometry one unit along world Y.
        /// </summary>
        private static void ApplyTransformAroundBasePlane(
            AgentInstance child,
            Transform localTransform,
            Plane basePlane)
        {
            if (child == null || child.LocalGeoContent == null)
                return;

            if (!basePlane.IsValid)
                basePlane = Plane.WorldXY;

            var toWorld = Transform.PlaneToPlane(basePlane, Plane.WorldXY);
            var toPlane = Transform.PlaneToPlane(Plane.WorldXY, basePlane);

            ApplyTransformToChild(child, toWorld);
            ApplyTransformToChild(child, localTransform);
            ApplyTransformToChild(child, toPlane);
        }

        /// <summary>
        /// Same conjugation as ApplyTransformAroundBasePlane, applied to a plane; an invalid input
        /// plane is left untouched so the caller's fallback applies.
        /// </summary>
        private static void ApplyPlaneRelativeTransform(
            ref Plane plane,
            Transform localTransform,
            Plane basePlane)
        {
            if (!plane.IsValid)
                return;

            if (!basePlane.IsValid)
                basePlane = Plane.WorldXY;

            var toWorld = Transform.PlaneToPlane(basePlane, Plane.WorldXY);
            var toPlane = Transform.PlaneToPlane(Plane.WorldXY, basePlane);

            plane.Transform(toWorld);
            plane.Transform(localTransform);
            plane.Transform(toPlane);
        }

        /// <summary>
        /// Content is replaced only when Transform returns an AgentGeoContent; otherwise the child
        /// keeps its previous content unchanged.
        /// </summary>
        private static void ApplyTransformToChild(
            AgentInstance child,
            Transform transform)
        {
            if (child == null || child.LocalGeoContent == null)
                return;

            var transformed = child.LocalGeoContent.Transform(transform) as AgentGeoContent;
            if (transformed != null)
                child.LocalGeoContent = transformed;
        }

        /// <summary>
        /// Returns the first item, in list order, whose tag matches the key case-insensitively and
        /// carries a valid plane; matching items without a plane are skipped, and the out value
        /// stays Plane.Unset on failure.
        /// </summary>
        private static bool TryResolvePlaneByKey(
            AgentGeoContent content,
            string key,
            out Plane plane)
        {
            plane = Plane.Unset;

            if (content == null || content.Items == null || string.IsNullOrWhiteSpace(key))
                return false;

            for (int i = 0; i < content.Items.Count; i++)
            {
                var item = content.Items[i];
                if (item == null)
                    continue;

                if (!string.Equals(item.Tag, key, StringComparison.OrdinalIgnoreCase))
                    continue;

                if (item.HasPlane && item.PlaneValue.IsValid)
                {
                    plane = item.PlaneValue;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects every valid plane with a case-insensitively matching tag, in item order; a null
        /// content or blank key gives an empty list.
        /// </summary>
        private static List<Plane> TryResolvePlanesByKey(
            AgentGeoContent content,
            string key)
        {
            var result = new List<Plane>();

            if (content == null || content.Items == null || string.IsNullOrWhiteSpace(key))
                return result;

            for (int i = 0; i < content.Items.Count; i++)
            {
                var item = content.Items[i];
                if (item == null)
                    continue;

                if (!string.Equals(item.Tag, key, StringComparison.OrdinalIgnoreCase))
                    continue;

                if (item.HasPlane && item.PlaneValue.IsValid)
                    result.Add(item.PlaneValue);
            }

            return result;
        }

        /// <summary>
        /// Only actual string values are accepted; other types are not converted and yield the
        /// default.
        /// </summary>
        private static string GetStringParameter(
            AgentGeneInstruction gene,
            string key,
            string defaultValue)
        {
            if (!TryGetParameterValue(gene, key, out var value))
                return defaultValue;

            var text = value as string;
            if (string.IsNullOrWhiteSpace(text))
                return defaultValue;

            return text;
        }

        /// <summary>
        /// Tries int, then a rounded double or float, then an integer string, then Convert.ToInt32.
        /// A present null becomes 0 through Convert, while "2.5" fails both parses and returns the
        /// default.
        /// </summary>
        private static int GetIntParameter(
            AgentGeneInstruction gene,
            string key,
            int defaultValue)
        {
            if (!TryGetParameterValue(gene, key, out var value))
                return defaultValue;

            if (value is int i)
                return i;

            if (value is double d)
                return (int)Math.Round(d);

            if (value is float f)
                return (int)Math.Round(f);

            if (value is string s && int.TryParse(s, out var parsed))
                return parsed;

            try
            {
                return Convert.ToInt32(value);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// A typed Transform sequence is copied whole; other collections keep only their Transform
        /// elements; a lone Transform becomes a one-item list. Strings are excluded because they
        /// enumerate as characters.
        /// </summary>
        private static List<Transform> GetTransformListParameter(
            AgentGeneInstruction gene,
            string key)
        {
            var result = new List<Transform>();

            if (!TryGetParameterValue(gene, key, out var value))
                return result;

            if (value is IEnumerable<Transform> enumerable)
            {
                result.AddRange(enumerable);
                return result;
            }

            if (value is IEnumerable collection && !(value is string))
            {
                foreach (var item in collection)
                {
                    if (TryConvertToTransform(item, out var transform))
                        result.Add(transform);
                }

                return result;
            }

            if (TryConvertToTransform(value, out var single))
                result.Add(single);

            return result;
        }

        /// <summary>
        /// Accepts only boxed Transform values; nothing else is converted.
        /// </summary>
        private static bool TryConvertToTransform(
            object value,
            out Transform transform)
        {
            transform = Transform.Identity;

            if (value == null)
                return false;

            if (value is Transform t)
            {
                transform = t;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries the dictionary's own lookup first, then a case-insensitive scan where the first
        /// match in enumeration order wins. A key stored with a null value still counts as found.
        /// </summary>
        private static bool TryGetParameterValue(
            AgentGeneInstruction gene,
            string key,
            out object value)
        {
            value = null;

            if (gene == null || string.IsNullOrWhiteSpace(key) || gene.Parameters == null)
                return false;

            IDictionary<string, object> dictionary = gene.Parameters;

            if (dictionary.TryGetValue(key, out value))
                return true;

            foreach (var pair in dictionary)
            {
                if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    value = pair.Value;
                    return true;
                }
            }

            return false;
        }
    }
}
