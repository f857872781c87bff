using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace AgentPacker
{
    /// <summary>
    /// Applies an escape transformation using the current collision evaluation result.
    /// </summary>
    public static class RuleActionEscape
    {
        private const string BlackboardEscapeCandidates = "CollisionEscapeCandidates";
        private const string ParameterFreeX = "FreeX";
        private const string ParameterFreeY = "FreeY";
        private const string ParameterFreeZ = "FreeZ";
        private const string ParameterMultiplier = "Multiplier";
        private const string ParameterDistancePower = "DistancePower";

        /// <summary>
        /// Executes an escape action gene during AgentSolver solve.
        /// </summary>
        /// <param name="agent">The agent instance receiving the escape transformation.</param>
        /// <param name="gene">The gene instruction containing escape parameters.</param>
        /// <param name="context">The current solver context.</param>
        public static void Execute(AgentInstance agent, AgentGeneInstruction gene, AgentSolverContext context)
        {
            if (!(agent != null && gene != null) || context == null) return;
            if (!agent.IsActive || agent.Blackboard == null) return;

            // Escape runs only when the blackboard holds a bool true under "collision_status".
            if (!HasCollision(agent, gene)) return;

            if (!TryGetEscapeVector(agent, gene, out Vector3d escapeVector)) return;
            if (!escapeVector.IsValid || escapeVector.Length <= RhinoMath.ZeroTolerance) return;

            bool freeX = GetBoolParameter(gene, ParameterFreeX, true);
            bool freeY = GetBoolParameter(gene, ParameterFreeY, true);
            bool freeZ = GetBoolParameter(gene, ParameterFreeZ, true);

            // Locked axes are zeroed. For example, (3,4,5) with FreeZ false becomes (3,4,0), while
            // (0,0,2) becomes zero and is rejected by the next check.
            escapeVector = new Vector3d(
                freeX ? escapeVector.X : 0.0,
                freeY ? escapeVector.Y : 0.0,
                freeZ ? escapeVector.Z : 0.0);

            if (!escapeVector.IsValid || escapeVector.Length <= RhinoMath.ZeroTolerance) return;

            double multiplier = GetDoubleParameter(gene, ParameterMultiplier, 1.0);
            // A multiplier of zero yields a zero vector that the next check rejects; a negative
            // multiplier reverses the escape direction.
            escapeVector *= multiplier;

            if (!escapeVector.IsValid || escapeVector.Length <= RhinoMath.ZeroTolerance) return;

            string affectedTag = GetAffectedTag(gene);

            // Escape is a pure translation, so orientation is left unchanged.
            Transform transform = Transform.Translation(escapeVector);
            ApplyEscapeTransform(agent, affectedTag, transform);
        }

        /// <summary>
        /// Determines whether the current agent has a collision matching this action's rule group.
        /// </summary>
        /// <param name="agent">The agent instance.</param>
        /// <param name="gene">The gene instruction.</param>
        /// <returns><see langword="true"/> if escape should run; otherwise, <see langword="false"/>.</returns>
        private static bool HasCollision(AgentInstance agent, AgentGeneInstruction gene)
        {
            if (!agent.Blackboard.TryGetValue("collision_status", out object statusObj))
                return false;

            if (!(statusObj is bool hasCollision) || !hasCollision)
                return false;

            // An empty requested group matches any collision, and so does a missing or blank
            // recorded group. Otherwise groups must match ignoring case.
            string requestedRuleGroup = gene.GetRuleGroup();
            if (string.IsNullOrWhiteSpace(requestedRuleGroup))
                return true;

            if (!agent.Blackboard.TryGetValue("collision_rule_group", out object ruleGroupObj))
                return true;

            if (!(ruleGroupObj is string collisionRuleGroup) || string.IsNullOrWhiteSpace(collisionRuleGroup))
                return true;

            return string.Equals(requestedRuleGroup, collisionRuleGroup, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Tries to retrieve the computed escape vector from the agent blackboard.
        /// </summary>
        /// <param name="agent">The agent instance.</param>
        /// <param name="gene">The gene instruction.</param>
        /// <param name="escapeVector">The resulting escape vector if found.</param>
        /// <returns><see langword="true"/> if an usable escape vector was found; otherwise, <see langword="false"/>.</returns>
        private static bool TryGetEscapeVector(AgentInstance agent, AgentGeneInstruction gene, out Vector3d escapeVector)
        {
            escapeVector = Vector3d.Zero;

            // Weighted candidates take precedence over "escape_vector". If the candidate list is
            // non-empty but averages to near zero, this returns false and the plain vector is not
            // tried.
            if (agent.Blackboard.TryGetValue(BlackboardEscapeCandidates, out object candidatesObj))
            {
                if (candidatesObj is List<AgentCollisionEscapeCandidate> candidates && candidates.Count > 0)
                {
                    escapeVector = ComputeWeightedEscapeVector(candidates, gene);
                    return escapeVector.IsValid && escapeVector.Length > RhinoMath.ZeroTolerance;
                }
            }

            if (!agent.Blackboard.TryGetValue("escape_vector", out object escapeObj))
                return false;

            // The stored value must be a Vector3d. Its validity and length are checked by Execute,
            // not here.
            if (!(escapeObj is Vector3d value))
                return false;

            escapeVector = value;
            return true;
        }

        /// <summary>
        /// Computes the average multi-dimensional escape vector from collision candidates.
        /// Each candidate vector is weighted by its inverse distance raised to the distance power.
        /// </summary>
        /// <param name="candidates">Collision escape candidates.</param>
        /// <param name="gene">The escape gene instruction.</param>
        /// <returns>The computed real escape vector.</returns>
        private static Vector3d ComputeWeightedEscapeVector(List<AgentCollisionEscapeCandidate> candidates, AgentGeneInstruction gene)
        {
            // A negative power is clamped to 0, which gives every candidate weight 1 and a plain
            // average.
            double distancePower = Math.Max(0.0, GetDoubleParameter(gene, ParameterDistancePower, 1.0));

            Vector3d sum = Vector3d.Zero;
            double totalWeight = 0.0;

            for (int i = 0; i < candidates.Count; i++)
            {
                AgentCollisionEscapeCandidate candidate = candidates[i];
                if (candidate == null) continue;

                Vector3d vector = candidate.Vector;
                if (!vector.IsValid || vector.Length <= RhinoMath.ZeroTolerance) continue;

                // Distance is floored at SqrtEpsilon, so zero or negative distances don't divide
                // by zero. For example, with power 1, (2,0,0) at distance 1 and (0,4,0) at
                // distance 2 get weights 1 and 0.5. The sum is (2,2,0), the total weight 1.5,
                // giving (1.33,1.33,0).
                double distance = Math.Max(candidate.Distance, RhinoMath.SqrtEpsilon);
                double weight = 1.0;

                if (distancePower > 0.0)
                    weight = 1.0 / Math.Pow(distance, distancePower);

                sum += vector * weight;
                totalWeight += weight;
            }

            if (totalWeight <= RhinoMath.ZeroTolerance)
                return Vector3d.Zero;

            // This is a weighted mean, not a sum, so adding more candidates does not lengthen the
            // result.
            return sum / totalWeight;
        }

        /// <summary>
        /// Applies an escape transformation to the entire agent geometry or a specific content item.
        /// </summary>
        /// <param name="agent">The agent instance.</param>
        /// <param name="affectedTag">The target tag to move. If empty, the whole agent is moved.</param>
        /// <param name="transform">The transformation to apply.</param>
        private static void ApplyEscapeTransform(AgentInstance agent, string affectedTag, Transform transform)
        {
            if (agent.LocalGeoContent == null)
                return;

            // A whole-agent move also moves CurrentPlane, while a tagged move leaves the plane
            // where it was.
            bool moveWholeAgent = string.IsNullOrWhiteSpace(affectedTag);

            if (moveWholeAgent)
            {
                // The content is replaced only when the transform returns an AgentGeoContent, but
                // the plane is still moved either way.
                AgentGeoContent transformedContent = agent.LocalGeoContent.Transform(transform) as AgentGeoContent;

                if (transformedContent != null)
                    agent.LocalGeoContent = transformedContent;

                Plane plane = agent.CurrentPlane;
                if (plane.IsValid && plane.Transform(transform))
                    agent.CurrentPlane = plane;

                return;
            }

            if (agent.LocalGeoContent.Items == null)
                return;

            for (int i = 0; i < agent.LocalGeoContent.Items.Count; i++)
            {
                AgentGeoItem item = agent.LocalGeoContent.Items[i];

                if (item == null)
                    continue;

                // Every item whose tag matches, ignoring case, is moved. If none match, nothing
                // moves.
                if (!string.Equals(item.Tag, affectedTag, StringComparison.OrdinalIgnoreCase))
                    continue;

                AgentGeoItem transformedItem = item.Transform(transform) as AgentGeoItem;

                if (transformedItem != null)
                    agent.LocalGeoContent.Items[i] = transformedItem;
            }
        }

        /// <summary>
        /// Gets the affected content selector.
        /// </summary>
        /// <param name="gene">The gene instruction.</param>
        /// <returns>
        /// The target tag for partial movement. Returns an empty string when the whole agent should be moved.
        /// </returns>
        private static string GetAffectedTag(AgentGeneInstruction gene)
        {
            // An AffectedTag parameter overrides gene.TargetTag. If both are blank, the whole
            // agent moves.
            string explicitTag = GetStringParameter(gene, "AffectedTag", string.Empty);
            if (!string.IsNullOrWhiteSpace(explicitTag))
                return explicitTag;

            return gene.TargetTag ?? string.Empty;
        }

        /// <summary>
        /// Gets a string parameter.
        /// </summary>
        /// <param name="gene">The gene instruction.</param>
        /// <param name="key">The parameter key.</param>
        /// <param name="defaultValue">Fallback value.</param>
        /// <returns>The string parameter or the fallback value.</returns>
        private static string GetStringParameter(AgentGeneInstruction gene, string key, string defaultValue)
        {
            if (gene == null || !gene.TryGetParameterValue(key, out object value))
                return defaultValue ?? string.Empty;

            string text = value as string;
            if (string.IsNullOrWhiteSpace(text))
                return defaultValue ?? string.Empty;

            return text;
        }

        /// <summary>
        /// Gets a boolean parameter.
        /// </summary>
        /// <param name="gene">The gene instruction.</param>
        /// <param name="key">The parameter key.</param>
        /// <param name="defaultValue">Fallback value.</param>
        /// <returns>The boolean parameter or the fallback value.</returns>
        private static bool GetBoolParameter(AgentGeneInstruction gene, string key, bool defaultValue)
        {
            if (gene == null || !gene.TryGetParameterValue(key, out object value))
                return defaultValue;

            if (value is bool boolValue) return boolValue;
            if (value is int intValue) return intValue != 0;
            if (value is double doubleValue) return Math.Abs(doubleValue) > double.Epsilon;

            string text = value as string;
            if (!string.IsNullOrWhiteSpace(text))
            {
                // Text is read as "true"/"false" or as an integer; any other text falls back to
                // the default.
                if (bool.TryParse(text, out bool parsedBool))
                    return parsedBool;

                if (int.TryParse(text, out int parsedInt))
                    return parsedInt != 0;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets a numeric double parameter.
        /// </summary>
        /// <param name="gene">The gene instruction.</param>
        /// <param name="key">The parameter key.</param>
        /// <param name="defaultValue">Fallback value.</param>
        /// <returns>The double parameter or the fallback value.</returns>
        private static double GetDoubleParameter(AgentGeneInstruction gene, string key, double defaultValue)
        {
            if (gene == null || !gene.TryGetParameterValue(key, out object value))
                return defaultValue;

            if (value is double doubleValue) return doubleValue;
            if (value is float floatValue) return floatValue;
            if (value is int intValue) return intValue;

            string text = value as string;
            if (!string.IsNullOrWhiteSpace(text))
            {
                if (AgentRecipeParser.TryParseNumber(text, out double parsed))
                    return parsed;
            }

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
