/*
 * Moves, rotates or scales an agent's geometry items in the frame of a rule plane. Execute
 * resolves that plane from the item tagged with the gene's center key, then the agent's current
 * plane, then world XY. A Transform parameter, when present, is re-expressed in that frame.
 * Otherwise a transform is built from the translation (or move), rotation and scale parameters.
 * The result is applied to every item whose tag matches the gene's target tag, or to all items
 * when it is blank, replacing each item in place in content.Items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace AgentPacker
{
    public static class RuleActionTransformation
    {
        /// <summary>
        /// Parameter keys; lookup falls back to a case-insensitive match.
        /// </summary>
        private const string ParameterTransform = "Transform";
        private const string ParameterTranslation = "Translation";
        private const string ParameterMove = "Move";
        private const string ParameterRotation = "Rotation";
        private const string ParameterRotationRadians = "RotationRadians";
        private const string ParameterRotationDegrees = "RotationDegrees";
        private const string ParameterScale = "Scale";

        public static void Execute(
            AgentInstance agent,
            AgentGeneInstruction gene,
            AgentSolverContext context)
        {
            if (agent == null || gene == null)
                return;

            var content = agent.LocalGeoContent;
            if (content == null || content.Items == null)
                return;

            var basePlane = ResolveRulePlane(agent, gene);

            Transform transform;
            // A Transform parameter takes precedence, and the component parameters below are then
            // ignored.
            if (TryGetTransformParameter(gene, ParameterTransform, out transform))
            {
                transform = BuildLocalTransformFromPlane(basePlane, transform);
            }
            else
            {
                // These parameters are interpreted as local transform data.
                var localTranslation =
                    GetVectorParameter(gene, ParameterTranslation, Vector3d.Zero);

                // Move is read only when Translation is absent or exactly zero: Translation
                // (0,0,0) with Move (1,2,3) gives (1,2,3).
                if (localTranslation == Vector3d.Zero)
                {
                    localTranslation =
                        GetVectorParameter(gene, ParameterMove, Vector3d.Zero);
                }

                var localRotationRadians = GetRotationRadians(gene);
                // Defaults to 1, which produces no scaling.
                var localScale = GetDoubleParameter(gene, ParameterScale, 1.0);

                transform = BuildTransformFromPlane(
                    basePlane,
                    localTranslation,
                    localRotationRadians,
                    localScale);
            }

            ApplyTransform(content, gene.TargetTag, transform);
        }

        /// <summary>
        /// Order of preference: the first valid plane tagged with CenterKey, then a valid
        /// CurrentPlane, then world XY.
        /// </summary>
        private static Plane ResolveRulePlane(
            AgentInstance agent,
            AgentGeneInstruction gene)
        {
            if (agent != null &&
                agent.LocalGeoContent != null &&
                !string.IsNullOrWhiteSpace(gene.CenterKey))
            {
                if (TryResolvePlaneByKey(agent.LocalGeoContent, gene.CenterKey, out var namedPlane))
                    return namedPlane;
            }

            if (agent != null && agent.CurrentPlane.IsValid)
                return agent.CurrentPlane;

            return Plane.WorldXY;
        }

        private static bool TryResolvePlaneByKey(
            AgentGeoContent content,
            string key,
            out Plane plane)
        {
            plane = Plane.Unset;

            if (content == null || content.Items == null || string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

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
        /// Rightmost factor applies first: geometry is taken into world XY coordinates,
        /// transformed, then returned. A rotation about world Z through the origin thus becomes a
        /// rotation about the plane's normal through its origin.
        /// </summary>
        private static Transform BuildLocalTransformFromPlane(
            Plane basePlane,
            Transform localTransform)
        {
            if (!basePlane.IsValid)
                basePlane = Plane.WorldXY;

            var planeToLocal = Transform.PlaneToPlane(basePlane, Plane.WorldXY);
            var localToPlane = Transform.PlaneToPlane(Plane.WorldXY, basePlane);

            return localToPlane * localTransform * planeToLocal;
        }

        /// <summary>
        /// Translation components are mapped onto the plane's axes, while scale and rotation pivot
        /// on the plane origin. The product applies scale first, then rotation, then translation.
        /// With origin (10,0,0) and X axis along world Y, a local translation (2,0,0) becomes world
        /// (0,2,0), and scaling by 2 keeps (10,0,0) fixed.
        /// </summary>
        private static Transform BuildTransformFromPlane(
            Plane basePlane,
            Vector3d localTranslation,
            double rotationRadians,
            double scale)
        {
            if (!basePlane.IsValid)
                basePlane = Plane.WorldXY;

            var anchor = basePlane.Origin;

            // Local vector must follow plane axes.
            var worldTranslation =
                basePlane.XAxis * localTranslation.X +
                basePlane.YAxis * localTranslation.Y +
                basePlane.ZAxis * localTranslation.Z;

            Transform scaleXform = Transform.Identity;
            // Scales within RhinoMath.ZeroTolerance of 1 are treated as identity.
            if (Math.Abs(scale - 1.0) > RhinoMath.ZeroTolerance)
            {
                // Keep scale centered on the associated plane.
                scaleXform = Transform.Scale(anchor, scale);
            }

            Transform rotationXform = Transform.Identity;
            if (Math.Abs(rotationRadians) > RhinoMath.ZeroTolerance)
            {
                // Rotation axis follows the associated plane's normal.
                rotationXform = Transform.Rotation(
                    rotationRadians,
                    basePlane.ZAxis,
                    anchor);
            }

            Transform translationXform = Transform.Identity;
            // A near-zero translation is left as identity.
            if (!worldTranslation.IsTiny())
                translationXform = Transform.Translation(worldTranslation);

            return translationXform * rotationXform * scaleXform;
        }

        /// <summary>
        /// Items are replaced by index only when Transform returns an AgentGeoItem; otherwise the
        /// original item stays.
        /// </summary>
        private static void ApplyTransform(
            AgentGeoContent content,
            string targetTag,
            Transform transform)
        {
            if (content == null || content.Items == null)
                return;

            for (int i = 0; i < content.Items.Count; i++)
            {
                var item = content.Items[i];
                if (item == null)
                    continue;

                if (!ShouldTransformItem(item, targetTag))
                    continue;

                if (item.Transform(transform) is AgentGeoItem transformed)
                    content.Items[i] = transformed;
            }
        }

        /// <summary>
        /// A blank target tag selects every item; otherwise tags are compared ignoring case.
        /// </summary>
        private static bool ShouldTransformItem(
            AgentGeoItem item,
            string targetTag)
        {
            if (item == null)
                return false;

            if (string.IsNullOrWhiteSpace(targetTag))
                return true;

            return string.Equals(item.Tag, targetTag, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// RotationRadians takes priority, then RotationDegrees (90 becomes about 1.5708), then
        /// Rotation read as radians. A key that is present but cannot be converted yields 0 rather
        /// than falling through.
        /// </summary>
        private static double GetRotationRadians(
            AgentGeneInstruction gene)
        {
            if (TryGetParameterValue(gene, ParameterRotationRadians, out var radiansValue))
                return ConvertToDouble(radiansValue, 0.0);

            if (TryGetParameterValue(gene, ParameterRotationDegrees, out var degreesValue))
                return RhinoMath.ToRadians(ConvertToDouble(degreesValue, 0.0));

            return GetDoubleParameter(gene, ParameterRotation, 0.0);
        }

        /// <summary>
        /// Only a boxed Transform counts; any other value makes Execute build from the component
        /// parameters.
        /// </summary>
        private static bool TryGetTransformParameter(
            AgentGeneInstruction gene,
            string key,
            out Transform transform)
        {
            transform = Transform.Identity;

            if (!TryGetParameterValue(gene, key, out var value))
                return false;

            if (value is Transform t)
            {
                transform = t;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A Point3d is read as a vector from the origin. Arrays and lists need at least three
        /// entries, and extra entries are ignored. List elements are converted one by one, with 0
        /// for any that fail. Anything shorter or of another type returns the default.
        /// </summary>
        private static Vector3d GetVectorParameter(
            AgentGeneInstruction gene,
            string key,
            Vector3d defaultValue)
        {
            if (!TryGetParameterValue(gene, key, out var value))
                return defaultValue;

            if (value is Vector3d v)
                return v;

            if (value is Point3d p)
                return new Vector3d(p.X, p.Y, p.Z);

            if (value is double[] doublePair && doublePair.Length >= 3)
                return new Vector3d(doublePair[0], doublePair[1], doublePair[2]);

            if (value is float[] floatPair && floatPair.Length >= 3)
                return new Vector3d(floatPair[0], floatPair[1], floatPair[2]);

            if (value is int[] intPair && intPair.Length >= 3)
                return new Vector3d(intPair[0], intPair[1], intPair[2]);

            var list = value as IList;
            if (list != null && list.Count >= 3)
            {
                return new Vector3d(
                    ConvertToDouble(list[0], 0.0),
                    ConvertToDouble(list[1], 0.0),
                    ConvertToDouble(list[2], 0.0));
            }

            return defaultValue;
        }

        private static double GetDoubleParameter(
            AgentGeneInstruction gene,
            string key,
            double defaultValue)
        {
            if (!TryGetParameterValue(gene, key, out var value))
                return defaultValue;

            return ConvertToDouble(value, defaultValue);
        }

        /// <summary>
        /// Parameters may be a string-keyed dictionary (exact key, then a case-insensitive scan) or
        /// any key-value sequence (case-insensitive scan only). In both cases the first match wins.
        /// </summary>
        private static bool TryGetParameterValue(
            AgentGeneInstruction gene,
            string key,
            out object value)
        {
            value = null;

            if (gene == null || string.IsNullOrWhiteSpace(key))
                return false;

            object parameters = gene.Parameters;
            if (parameters == null)
                return false;

            if (parameters is IDictionary<string, object> dictionary)
            {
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

            if (parameters is IEnumerable<KeyValuePair<string, object>> enumerable)
            {
                foreach (var pair in enumerable)
                {
                    if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase))
                    {
                        value = pair.Value;
                        return true;
                    }
                }
            }

            return false;
        }

        private static double ConvertToDouble(
            object value,
            double defaultValue)
        {
            if (value == null)
                return defaultValue;

            if (value is double d)
                return d;

            if (value is float f)
                return f;

            if (value is int i)
                return i;

            if (value is decimal m)
                return (double)m;

            if (value is string s && AgentRecipeParser.TryParseNumber(s, out var parsed))
                return parsed;

            try
            {
                return Convert.ToDouble(value);
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
