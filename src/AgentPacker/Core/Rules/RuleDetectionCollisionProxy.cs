/*
 * Finds where one agent's target-tagged geometry comes within a clearance distance of other
 * agents' neighbor-tagged geometry, and records candidate escape moves on that agent's blackboard.
 * Execute first clears the previous collision keys. It reads TargetTag, NeighborTag and Clearance
 * from the gene, then finds the closest points of each item pair through the point and curve cases
 * of TryGetClosestProxyPoints. ComputeEscapeVector turns each close pair into a push away from the
 * neighbor, sized by how far the pair is inside the clearance. Only when at least one candidate
 * exists does WriteCollisionState replace the cleared keys with summary values and the full
 * candidate list.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace AgentPacker
{
    /// <summary>
    /// 碰撞检测 proxy：Detection -> Judgment。
    ///
    /// 职责：
    /// 1. 只处理碰撞几何内容。
    /// 2. 读取当前 Agent 的 LocalGeoContent 中 TargetTag 几何，与 Population 中其他 Agent 的 NeighborTag 几何。
    /// 3. 如果发生碰撞，计算每一对碰撞点对的候选逃逸向量。
    /// 4. 把 Judgment 阶段需要的结果写入 Agent.Blackboard。
    /// 5. 只保存候选项，不决定如何逃逸；逃逸逻辑交给 Judgment-Avoid。
    ///
    /// 约定黑板字段：
    /// collision_status         : bool
    /// escape_vector            : Vector3d，默认全候选逐分量平均
    /// colliding_content_key    : string，第一个候选的目标 Tag
    /// colliding_agent_id       : Guid，第一个候选的邻体
    /// collision_point          : Point3d，各候选碰撞点对中点的平均
    /// collision_distance       : double，默认等于 escape_vector.Length
    /// collision_rule_group     : string
    /// CollisionEscapeCandidates: List<AgentCollisionEscapeCandidate>
    /// </summary>
    public static class RuleDetectionCollisionProxy
    {
        /// <summary>
        /// Blackboard key holding the complete candidate list, kept apart from the single-value
        /// summary keys.
        /// </summary>
        private const string BlackboardEscapeCandidates = "CollisionEscapeCandidates";
        /// <summary>
        /// Slack used both for the clearance comparison and for treating vectors as degenerate.
        /// </summary>
        private const double ZeroTolerance = RhinoMath.ZeroTolerance;
        /// <summary>
        /// Length given to an escape vector when a pair sits at the clearance boundary, so even a
        /// touching pair produces a nonzero push.
        /// </summary>
        private const double MinimumPenetration = RhinoMath.SqrtEpsilon;

        public static void Execute(
            AgentInstance agent,
            AgentGeneInstruction gene,
            AgentSolverContext context)
        {
            if (agent == null || gene == null || context == null)
                return;

            if (!agent.IsActive || agent.Blackboard == null)
                return;

            // Clearing happens before the geometry and population checks, so every later early
            // return leaves collision_status false and no summary keys from an earlier step.
            ClearCollisionState(agent, gene);

            if (agent.LocalGeoContent == null || agent.LocalGeoContent.Items == null)
                return;

            // An unset or blank TargetTag parameter falls back to gene.TargetTag. A blank
            // NeighborTag makes GetItemsByTag accept every item of each other agent.
            string targetTag = GetStringParameter(gene, "TargetTag", gene.TargetTag);
            string neighborTag = GetStringParameter(gene, "NeighborTag", string.Empty);
            // A negative clearance is clamped to zero. Then only pairs whose closest distance is
            // within ZeroTolerance, that is touching or overlapping, count as collisions.
            double clearance = Math.Max(
                0d,
                GetDoubleParameter(gene, "Clearance", 0d));

            List<AgentGeoItem> targetItems = GetItemsByTag(agent.LocalGeoContent, targetTag);
            if (targetItems.Count == 0)
                return;

            IReadOnlyList<AgentInstance> population = context.Population;
            if (population == null)
                return;

            List<AgentCollisionEscapeCandidate> candidates = new List<AgentCollisionEscapeCandidate>();

            for (int otherIndex = 0; otherIndex < population.Count; otherIndex++)
            {
                AgentInstance other = population[otherIndex];
                // Agents are matched by Id, so any population entry sharing this agent's Id is
                // skipped, not only the same instance.
                if (other == null || !other.IsActive || other.Id == agent.Id)
                    continue;

                if (other.LocalGeoContent == null || other.LocalGeoContent.Items == null)
                    continue;

                List<AgentGeoItem> otherItems = GetItemsByTag(other.LocalGeoContent, neighborTag);
                if (otherItems.Count == 0)
                    continue;

                // Every target item is tested against every neighbor item, so one neighbor can
                // contribute several candidates, one for each close pair.
                for (int ourIndex = 0; ourIndex < targetItems.Count; ourIndex++)
                {
                    AgentGeoItem ourItem = targetItems[ourIndex];

                    for (int otherItemIndex = 0; otherItemIndex < otherItems.Count; otherItemIndex++)
                    {
                        AgentGeoItem otherItem = otherItems[otherItemIndex];

                        Point3d targetPoint;
                        Point3d neighborPoint;
                        double distance;

                        if (!TryGetClosestProxyPoints(
                            ourItem,
                            otherItem,
                            out targetPoint,
                            out neighborPoint,
                            out distance))
                            continue;

                        // Example: with clearance 2, a distance of 1.5 is kept, while 2.1 is
                        // skipped. A distance of exactly 2 is kept because of the tolerance.
                        if (distance > clearance + ZeroTolerance)
                            continue;

                        Vector3d escapeVector = ComputeEscapeVector(
                            ourItem,
                            otherItem,
                            targetPoint,
                            neighborPoint,
                            distance,
                            clearance);

                        // Drops pairs whose push came out invalid or effectively zero.
                        if (!escapeVector.IsValid || escapeVector.Length <= ZeroTolerance)
                            continue;

                        candidates.Add(new AgentCollisionEscapeCandidate
                        {
                            Vector = escapeVector,
                            Distance = Math.Max(distance, 0d),
                            TargetPoint = targetPoint,
                            NeighborPoint = neighborPoint,
                            TargetTag = ourItem == null ? string.Empty : ourItem.Tag,
                            NeighborAgentId = other.Id
                        });
                    }
                }
            }

            // With no candidates, the blackboard keeps the cleared state written above.
            if (candidates.Count == 0)
                return;

            WriteCollisionState(agent, gene, candidates);
        }

        private static void ClearCollisionState(AgentInstance agent, AgentGeneInstruction gene)
        {
            agent.Blackboard["collision_status"] = false;
            // The rule group is written even when no collision is found, so Judgment can tell
            // which gene produced the false status.
            agent.Blackboard["collision_rule_group"] = gene.GetRuleGroup();

            agent.Blackboard.Remove("escape_vector");
            agent.Blackboard.Remove("colliding_content_key");
            agent.Blackboard.Remove("colliding_agent_id");
            agent.Blackboard.Remove("collision_point");
            agent.Blackboard.Remove("collision_distance");
            agent.Blackboard.Remove(BlackboardEscapeCandidates);
        }

        private static void WriteCollisionState(
            AgentInstance agent,
            AgentGeneInstruction gene,
            List<AgentCollisionEscapeCandidate> candidates)
        {
            // Summary values are derived from all candidates. The full list is stored as well, so
            // Judgment can make its own choice.
            Vector3d fallbackVector = ComputeUnweightedAverageVector(candidates);
            Point3d rawPoint = ComputeAverageCollisionPoint(candidates);
            // The first candidate comes from the earliest qualifying agent in population order
            // and, within it, from the earliest target item.
            AgentCollisionEscapeCandidate firstCandidate = candidates[0];

            agent.Blackboard["collision_status"] = true;
            agent.Blackboard["escape_vector"] = fallbackVector;
            agent.Blackboard["colliding_content_key"] =
                firstCandidate == null ? string.Empty : firstCandidate.TargetTag;
            agent.Blackboard["colliding_agent_id"] =
                firstCandidate == null ? Guid.Empty : firstCandidate.NeighborAgentId;
            agent.Blackboard["collision_point"] = rawPoint;
            // This is the length of the averaged vector, not a measured gap. Example: candidates
            // (1,0,0) and (-1,0,0) average to zero, so the distance is 0 while collision_status is
            // true.
            agent.Blackboard["collision_distance"] = fallbackVector.Length;
            agent.Blackboard["collision_rule_group"] = gene.GetRuleGroup();
            // The list is stored by reference, so anything that changes it later changes what the
            // blackboard holds.
            agent.Blackboard[BlackboardEscapeCandidates] = candidates;
        }

        private static Vector3d ComputeEscapeVector(
            AgentGeoItem targetItem,
            AgentGeoItem neighborItem,
            Point3d targetPoint,
            Point3d neighborPoint,
            double distance,
            double clearance)
        {
            // The direction points from the neighbor's closest point toward the target's closest
            // point, so moving along it increases the gap.
            Vector3d awayFromNeighbor = targetPoint - neighborPoint;

            // When the closest points coincide, as with crossing curves, the direction falls back
            // to the vector between the bounding-box centers.
            if ((!awayFromNeighbor.IsValid || awayFromNeighbor.Length <= ZeroTolerance)
                && TryGetCollisionBoundingBox(targetItem, out BoundingBox targetBox)
                && TryGetCollisionBoundingBox(neighborItem, out BoundingBox neighborBox))
            {
                awayFromNeighbor = targetBox.Center - neighborBox.Center;
            }

            // When the box centers also coincide or no box is available, the X axis is used so the
            // push still has a direction.
            if (!awayFromNeighbor.IsValid || awayFromNeighbor.Length <= ZeroTolerance)
                awayFromNeighbor = Vector3d.XAxis;

            awayFromNeighbor.Unitize();

            // Example: with clearance 1 and distance 0.25, the push is the unit direction times
            // 0.75. At distance 1, the minimum penetration is used instead.
            double penetration = clearance - distance;
            if (penetration <= ZeroTolerance)
                penetration = MinimumPenetration;

            return awayFromNeighbor * penetration;
        }

        private static Vector3d ComputeUnweightedAverageVector(List<AgentCollisionEscapeCandidate> candidates)
        {
            Vector3d sum = Vector3d.Zero;

            for (int i = 0; i < candidates.Count; i++)
            {
                if (candidates[i] == null)
                    continue;

                if (candidates[i].Vector.IsValid)
                    sum += candidates[i].Vector;
            }

            // 这里的平均只生成一个兼容向量。
            if (candidates.Count > 0)
                sum /= candidates.Count;

            return sum;
        }

        private static Point3d ComputeAverageCollisionPoint(List<AgentCollisionEscapeCandidate> candidates)
        {
            double x = 0d;
            double y = 0d;
            double z = 0d;
            int count = 0;

            for (int i = 0; i < candidates.Count; i++)
            {
                AgentCollisionEscapeCandidate candidate = candidates[i];
                if (candidate == null)
                    continue;

                // Each candidate is represented by the midpoint of its pair. Example: target
                // (0,0,0) and neighbor (2,0,0) give (1,0,0).
                Point3d representative = new Point3d(
                    0.5 * (candidate.TargetPoint.X + candidate.NeighborPoint.X),
                    0.5 * (candidate.TargetPoint.Y + candidate.NeighborPoint.Y),
                    0.5 * (candidate.TargetPoint.Z + candidate.NeighborPoint.Z));

                if (!representative.IsValid)
                    continue;

                x += representative.X;
                y += representative.Y;
                z += representative.Z;
                count++;
            }

            // Returns Point3d.Unset when no candidate yields a valid midpoint.
            if (count == 0)
                return Point3d.Unset;

            return new Point3d(x / count, y / count, z / count);
        }

        /// <summary>
        /// Handles only point-point, point-curve, curve-point and curve-curve pairs. Any other
        /// geometry returns false, and Execute skips the pair. The point interpretation is tried
        /// first.
        /// </summary>
        private static bool TryGetClosestProxyPoints(
            AgentGeoItem targetItem,
            AgentGeoItem neighborItem,
            out Point3d targetPoint,
            out Point3d neighborPoint,
            out double distance)
        {
            targetPoint = Point3d.Unset;
            neighborPoint = Point3d.Unset;
            distance = double.MaxValue;

            bool targetIsPoint = TryGetPoint(targetItem, out Point3d ourPoint);
            bool neighborIsPoint = TryGetPoint(neighborItem, out Point3d otherPoint);

            if (targetIsPoint && neighborIsPoint)
            {
                targetPoint = ourPoint;
                neighborPoint = otherPoint;
                distance = targetPoint.DistanceTo(neighborPoint);
                return true;
            }

            bool targetIsCurve = TryGetCurve(targetItem, out Curve ourCurve);
            bool neighborIsCurve = TryGetCurve(neighborItem, out Curve otherCurve);

            if (targetIsPoint && neighborIsCurve)
            {
                // Projects the target point onto the neighbor curve. If the projection fails, the
                // pair is rejected.
                if (!otherCurve.ClosestPoint(ourPoint, out double neighborParameter))
                    return false;

                targetPoint = ourPoint;
                neighborPoint = otherCurve.PointAt(neighborParameter);
                distance = targetPoint.DistanceTo(neighborPoint);
                return true;
            }

            if (targetIsCurve && neighborIsPoint)
            {
                if (!ourCurve.ClosestPoint(otherPoint, out double targetParameter))
                    return false;

                targetPoint = ourCurve.PointAt(targetParameter);
                neighborPoint = otherPoint;
                distance = targetPoint.DistanceTo(neighborPoint);
                return true;
            }

            if (targetIsCurve && neighborIsCurve)
            {
                // Uses the closest points between the two curves. If Rhino cannot find them, the
                // pair is rejected.
                if (!ourCurve.ClosestPoints(otherCurve, out targetPoint, out neighborPoint))
                    return false;

                distance = targetPoint.DistanceTo(neighborPoint);
                return true;
            }

            return false;
        }

        private static bool TryGetPoint(AgentGeoItem item, out Point3d point)
        {
            point = Point3d.Unset;

            if (item == null || item.Value == null)
                return false;

            Point pointGeometry = item.Value as Point;
            if (pointGeometry != null)
            {
                point = pointGeometry.Location;
                return point.IsValid;
            }

            // An item that is not a Point object but carries a valid plane is treated as the
            // plane's origin.
            if (item.HasPlane && item.PlaneValue.IsValid)
            {
                point = item.PlaneValue.Origin;
                return point.IsValid;
            }

            return false;
        }

        private static bool TryGetCurve(AgentGeoItem item, out Curve curve)
        {
            curve = null;

            if (item == null || item.Value == null)
                return false;

            // Only valid Curve instances qualify. An invalid curve makes the pair fall through to
            // false.
            curve = item.Value as Curve;
            return curve != null && curve.IsValid;
        }

        private static List<AgentGeoItem> GetItemsByTag(AgentGeoContent content, string tag)
        {
            List<AgentGeoItem> result = new List<AgentGeoItem>();

            if (content == null || content.Items == null)
                return result;

            // A null or whitespace tag accepts every non-null item. Otherwise tags are matched
            // case-insensitively.
            bool acceptAll = string.IsNullOrWhiteSpace(tag);

            for (int i = 0; i < content.Items.Count; i++)
            {
                AgentGeoItem item = content.Items[i];
                if (item == null)
                    continue;

                if (acceptAll || string.Equals(item.Tag, tag, StringComparison.OrdinalIgnoreCase))
                    result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Accepts GeometryBase, a raw Point3d giving a zero-size box, or a stored BoundingBox. Any
        /// other value gives no box.
        /// </summary>
        private static bool TryGetCollisionBoundingBox(AgentGeoItem item, out BoundingBox box)
        {
            box = BoundingBox.Unset;
            if (item == null)
                return false;

            object value = item.Value;

            GeometryBase geometry = value as GeometryBase;
            if (geometry != null)
            {
                // Passing true requests an accurate box rather than a quick estimate.
                box = geometry.GetBoundingBox(true);
                return box.IsValid;
            }

            if (value is Point3d)
            {
                Point3d point = (Point3d)value;
                box = new BoundingBox(point, point);
                return box.IsValid;
            }

            if (value is BoundingBox)
            {
                box = (BoundingBox)value;
                return box.IsValid;
            }

            return false;
        }

        private static string GetStringParameter(
            AgentGeneInstruction gene,
            string key,
            string defaultValue)
        {
            // Falls back to the default when the parameter is missing, not a string, or blank. A
            // null default becomes an empty string.
            if (gene == null || !gene.TryGetParameterValue(key, out object value))
                return defaultValue ?? string.Empty;

            string text = value as string;
            if (string.IsNullOrWhiteSpace(text))
                return defaultValue ?? string.Empty;

            return text;
        }

        private static double GetDoubleParameter(
            AgentGeneInstruction gene,
            string key,
            double defaultValue)
        {
            if (gene == null || !gene.TryGetParameterValue(key, out object value))
                return defaultValue;

            // Common numeric types are converted directly before any string parsing is tried.
            if (value is double)
                return (double)value;
            if (value is float)
                return (float)value;
            if (value is int)
                return (int)value;

            string text = value as string;
            if (!string.IsNullOrWhiteSpace(text))
            {
                double parsed;
                // Strings are parsed with the recipe parser, so numbers read from recipe text
                // follow its rules.
                if (AgentRecipeParser.TryParseNumber(text, out parsed))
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
