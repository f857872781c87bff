/*
 * Detects contact between an agent's own geometry items and items held in the solver context, and
 * reports it on the agent's blackboard. Execute reads its tag, key, clearance and mode values from
 * the gene, looks up the context content by key and filters both item lists by tag. It then tests
 * every target–context pair, and each hit becomes an escape candidate. The candidates are averaged
 * into a single escape vector and collision point and written to agent.Blackboard, which is the
 * only state touched. The helpers below extract points and curves, find closest points for each
 * geometry type and read loosely typed gene parameters with fallbacks to defaults.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;

namespace AgentPacker
{
    /// <summary>
    /// Context collision detector.
    ///
    /// Provides two collision strategies:
    ///
    /// - CollisionMode 0 / proxy point:
    ///   Measures the closest distance between the agent's tagged items and the tagged
    ///   context items and produces an escape vector when it falls within the clearance.
    ///
    /// - CollisionMode 1 / solid contains point:
    ///   If a context item is a closed solid Brep or closed Mesh that contains the
    ///   agent item's point, produces an escape vector towards the nearest boundary.
    ///   Falls back to the proxy point test otherwise.
    ///
    /// The collision state is cleared at the start of every Execute() call and written
    /// to agent.Blackboard when at least one collision is found.
    /// </summary>
    public static class RuleDetectionContextCollisionProxy
    {
        /// <summary>
        /// Blackboard key for the full per-pair candidate list. It is stored next to the averaged
        /// vector and removed on every clear.
        /// </summary>
        private const string BlackboardEscapeCandidates = "CollisionEscapeCandidates";
        /// <summary>
        /// Sets how finely a curve is sampled against a surface, Brep or mesh context: up to 25
        /// sample parameters on an open curve.
        /// </summary>
        private const int CurveSampleSegmentCount = 24;
        /// <summary>
        /// Any CollisionMode value other than 1 behaves like 0, since Execute only checks for
        /// equality with the solid mode.
        /// </summary>
        private const int CollisionModeProxyPoint = 0;
        private const int CollisionModeSolidBrep = 1;
        /// <summary>
        /// Distances and vector lengths at or below this count as zero. It widens the clearance
        /// test slightly and rejects degenerate directions.
        /// </summary>
        private const double ZeroTolerance = RhinoMath.ZeroTolerance;
        /// <summary>
        /// Floor for escape lengths, so a contact exactly at the clearance or on a solid's boundary
        /// still yields a nonzero push.
        /// </summary>
        private const double MinimumComputedClearance = RhinoMath.SqrtEpsilon;
        /// <summary>
        /// Tolerance handed to IsPointInside. With strictlyIn false, a point within this distance
        /// of the solid's surface counts as inside.
        /// </summary>
        private const double PointInsideTolerance = RhinoMath.SqrtEpsilon;

        /// <summary>
        /// Runs one detection pass for one agent and gene; results appear only on agent.Blackboard
        /// and nothing is returned.
        /// </summary>
        public static void Execute(AgentInstance agent, AgentGeneInstruction gene, AgentSolverContext context)
        {
            if (agent == null || gene == null || context == null)
                return;

            // An inactive agent, or one without a blackboard, returns before the clear, so
            // whatever an earlier call wrote stays in place.
            if (!agent.IsActive || agent.Blackboard == null)
                return;

            // Clearing comes before every later early return. A missing context, an empty tag
            // match or zero hits therefore all end with collision_status false and no leftover
            // escape data.
            ClearCollisionState(agent, gene);

            if (agent.LocalGeoContent == null || agent.LocalGeoContent.Items == null)
                return;

            // A blank TargetTag parameter falls back to the gene's own TargetTag. A blank tag for
            // either list selects every item in it.
            string targetTag = GetStringParameter(gene, "TargetTag", gene.TargetTag);
            string contextKey = GetStringParameter(gene, "ContextKey", string.Empty);
            string contextTag = GetStringParameter(gene, "ContextTag", string.Empty);
            // Negative clearances clamp to 0. Then only pairs touching within ZeroTolerance are
            // reported in proxy mode.
            double clearance = Math.Max(0.0, GetDoubleParameter(gene, "Clearance", 0.0));
            int collisionMode = GetIntParameter(gene, "CollisionMode", CollisionModeProxyPoint);

            // Without context content under this key, the pass ends with the state just cleared.
            if (!context.TryGetContextGeoContent(contextKey, out AgentGeoContent contextContent))
                return;

            List<AgentGeoItem> targetItems = GetItemsByTag(agent.LocalGeoContent, targetTag);
            List<AgentGeoItem> contextItems = GetItemsByTag(contextContent, contextTag);

            if (targetItems.Count == 0 || contextItems.Count == 0)
                return;

            List<AgentCollisionEscapeCandidate> candidates =
                new List<AgentCollisionEscapeCandidate>();

            // Every target item is tested against every context item, so the work grows with their
            // product and one target can yield several candidates.
            for (int targetIndex = 0; targetIndex < targetItems.Count; targetIndex++)
            {
                AgentGeoItem targetItem = targetItems[targetIndex];
                if (targetItem == null)
                    continue;

                for (int contextIndex = 0; contextIndex < contextItems.Count; contextIndex++)
                {
                    AgentGeoItem contextItem = contextItems[contextIndex];
                    if (contextItem == null)
                        continue;

                    // In mode 1 a solid hit replaces the proxy test for this pair. When the target
                    // has no point, or the context is not a solid containing it, the pair drops
                    // through to the proxy path.
                    if (collisionMode == CollisionModeSolidBrep &&
                        TryCreateSolidInsideCandidate(
                            targetItem,
                            contextItem,
                            clearance,
                            out AgentCollisionEscapeCandidate solidCandidate))
                    {
                        candidates.Add(solidCandidate);
                        continue;
                    }

                    // Cheap box rejection before the closest-point search.
                    if (!BoundingBoxesMayCollide(targetItem, contextItem, clearance))
                        continue;

                    // Pairs whose geometry combination has no closest-point routine, such as a
                    // surface or mesh target, are skipped here.
                    if (!TryGetClosestProxyPoints(
                            targetItem,
                            contextItem,
                            out Point3d targetPoint,
                            out Point3d contextPoint,
                            out double distance))
                    {
                        continue;
                    }

                    // Example: with clearance 2, distance 1.5 passes and distance 2.3 is dropped.
                    if (distance > clearance + ZeroTolerance)
                        continue;

                    Vector3d escapeVector = ComputeEscapeVector(
                        targetItem,
                        contextItem,
                        targetPoint,
                        contextPoint,
                        distance,
                        clearance);

                    if (!escapeVector.IsValid || escapeVector.Length <= ZeroTolerance)
                        continue;

                    // Proxy candidates record both closest points and the target item's tag. The
                    // neighbour id is Guid.Empty for every context candidate.
                    candidates.Add(new AgentCollisionEscapeCandidate
                    {
                        Vector = escapeVector,
                        Distance = Math.Max(distance, 0.0),
                        TargetPoint = targetPoint,
                        NeighborPoint = contextPoint,
                        TargetTag = targetItem.Tag ?? string.Empty,
                        NeighborAgentId = Guid.Empty
                    });
                }
            }

            // With no candidates, the cleared state stands.
            if (candidates.Count == 0)
                return;

            WriteCollisionState(agent, gene, candidates);
        }

        // ------------------------------------------------------------------ //
        // State management
        // ------------------------------------------------------------------ //

        private static void ClearCollisionState(AgentInstance agent, AgentGeneInstruction gene)
        {
            // Status is set to false rather than removed, and the rule group is written even when
            // nothing collides. The remaining collision keys and the candidate list are removed.
            agent.Blackboard[AgentRuleConstants.Blackboard.CollisionStatus] = false;
            agent.Blackboard[AgentRuleConstants.Blackboard.CollisionRuleGroup] = gene.GetRuleGroup();
            agent.Blackboard.Remove(AgentRuleConstants.Blackboard.EscapeVector);
            agent.Blackboard.Remove(AgentRuleConstants.Blackboard.CollidingContentKey);
            agent.Blackboard.Remove(AgentRuleConstants.Blackboard.CollidingAgentId);
            agent.Blackboard.Remove(AgentRuleConstants.Blackboard.CollisionPoint);
            agent.Blackboard.Remove(AgentRuleConstants.Blackboard.CollisionDistance);
            agent.Blackboard.Remove(BlackboardEscapeCandidates);
        }

        /// <summary>
        /// Collapses all candidates into one set of blackboard entries: the unweighted mean vector,
        /// the mean contact midpoint, and the first candidate's tag as the colliding content key.
        /// </summary>
        private static void WriteCollisionState(
            AgentInstance agent,
            AgentGeneInstruction gene,
            List<AgentCollisionEscapeCandidate> candidates)
        {
            // Each candidate counts equally, whatever its length. Two opposite pushes of length 1
            // average to the zero vector, which is still written with status true.
            Vector3d escapeVector = ComputeUnweightedAverageVector(candidates);
            Point3d collisionPoint = ComputeAverageCollisionPoint(candidates);

            AgentCollisionEscapeCandidate representative = candidates[0];

            agent.Blackboard[AgentRuleConstants.Blackboard.CollisionStatus] = true;
            agent.Blackboard[AgentRuleConstants.Blackboard.EscapeVector] = escapeVector;
            agent.Blackboard[AgentRuleConstants.Blackboard.CollidingContentKey] =
                representative != null ? representative.TargetTag : string.Empty;
            agent.Blackboard[AgentRuleConstants.Blackboard.CollidingAgentId] = Guid.Empty;
            agent.Blackboard[AgentRuleConstants.Blackboard.CollisionPoint] = collisionPoint;
            // collision_distance holds the length of the averaged push, not a measured gap. Pushes
            // (1,0,0) and (0,1,0) give (0.5,0.5,0) and a distance of about 0.707.
            agent.Blackboard[AgentRuleConstants.Blackboard.CollisionDistance] = escapeVector.Length;
            agent.Blackboard[AgentRuleConstants.Blackboard.CollisionRuleGroup] = gene.GetRuleGroup();
            agent.Blackboard[BlackboardEscapeCandidates] = candidates;
        }

        // ================================================================== //
        // SolidBrep mode
        // ================================================================== //

        private static bool TryCreateSolidInsideCandidate(
            AgentGeoItem targetItem,
            AgentGeoItem contextItem,
            double clearance,
            out AgentCollisionEscapeCandidate candidate)
        {
            // Works only for point-like targets. The push runs from the target point to the
            // nearest boundary point and then on past it by the clearance.
            candidate = null;

            if (!TryGetPoint(targetItem, out Point3d targetPoint))
                return false;

            if (!TryGetSolidBoundaryPointIfInside(
                    targetPoint,
                    contextItem,
                    out Point3d boundaryPoint,
                    out double boundaryDistance))
            {
                return false;
            }

            // Points outward, because the target lies inside the solid and boundaryPoint sits on
            // its surface.
            Vector3d outwardVector = boundaryPoint - targetPoint;

            // A target lying on the boundary gives a zero vector. The direction then falls back to
            // the line from the context box centre to the boundary point, and failing that to the
            // X axis.
            if (!outwardVector.IsValid || outwardVector.Length <= ZeroTolerance)
            {
                if (TryGetCollisionBoundingBox(targetItem, out BoundingBox targetBox) &&
                    TryGetCollisionBoundingBox(contextItem, out BoundingBox contextBox))
                {
                    outwardVector = boundaryPoint - contextBox.Center;
                }
            }

            if (!outwardVector.IsValid || outwardVector.Length <= ZeroTolerance)
                outwardVector = Vector3d.XAxis;

            outwardVector.Unitize();

            // Example: a point 3 units inside with clearance 0.5 gets a push of length 3.5. A
            // point on the surface with clearance 0 gets the minimum length.
            double escapeLength = Math.Max(boundaryDistance + clearance, MinimumComputedClearance);
            Vector3d escapeVector = outwardVector * escapeLength;

            candidate = new AgentCollisionEscapeCandidate
            {
                Vector = escapeVector,
                Distance = Math.Max(boundaryDistance, MinimumComputedClearance),
                TargetPoint = targetPoint,
                NeighborPoint = boundaryPoint,
                TargetTag = targetItem.Tag ?? string.Empty,
                NeighborAgentId = Guid.Empty
            };

            return true;
        }

        private static bool TryGetSolidBoundaryPointIfInside(
            Point3d point,
            AgentGeoItem contextItem,
            out Point3d boundaryPoint,
            out double boundaryDistance)
        {
            // Unset and MaxValue remain the outputs on every false return, including geometry that
            // is neither a solid Brep nor a closed mesh.
            boundaryPoint = Point3d.Unset;
            boundaryDistance = double.MaxValue;

            if (contextItem == null || contextItem.Value == null)
                return false;

            // Only a Brep whose IsSolid holds is tested. An open Brep context returns false here,
            // and Execute then handles the pair on the proxy path.
            if (contextItem.Value is Brep brep && brep.IsSolid)
            {
                bool inside = brep.IsPointInside(point, PointInsideTolerance, false);

                if (!inside)
                    return false;

                if (!TryGetClosestPointOnBrep(point, brep, out boundaryPoint))
                    return false;

                // Distance from the inside point to its nearest surface point, which is the
                // penetration depth that sets the push length.
                boundaryDistance = point.DistanceTo(boundaryPoint);
                return boundaryPoint.IsValid;
            }

            // Closed meshes go through the same inside test and nearest-boundary steps as solid
            // Breps.
            if (contextItem.Value is Mesh mesh && mesh.IsClosed)
            {
                bool inside = mesh.IsPointInside(point, PointInsideTolerance, false);

                if (!inside)
                    return false;

                if (!TryGetClosestPointOnMesh(point, mesh, out boundaryPoint))
                    return false;

                boundaryDistance = point.DistanceTo(boundaryPoint);
                return boundaryPoint.IsValid;
            }

            return false;
        }

        // ================================================================== //
        // Proxy-point mode helpers
        // ================================================================== //

        private static bool TryGetClosestProxyPoints(
            AgentGeoItem targetItem,
            AgentGeoItem contextItem,
            out Point3d targetPoint,
            out Point3d contextPoint,
            out double distance)
        {
            // Dispatches on the target type. A point-like target queries the context directly, and
            // a curve target uses exact routines against a point or curve context and sampling
            // otherwise. Any other target returns false.
            targetPoint = Point3d.Unset;
            contextPoint = Point3d.Unset;
            distance = double.MaxValue;

            // TryGetPoint is checked first, so an item with a valid plane counts as its plane
            // origin even if its geometry is a curve.
            if (TryGetPoint(targetItem, out Point3d sourcePoint))
            {
                if (!TryGetClosestPointOnContext(sourcePoint, contextItem, out contextPoint))
                    return false;

                targetPoint = sourcePoint;
                distance = targetPoint.DistanceTo(contextPoint);
                return true;
            }

            if (TryGetCurve(targetItem, out Curve sourceCurve))
            {
                if (TryGetPoint(contextItem, out Point3d contextTargetPoint))
                {
                    // Projects the context point onto the curve. The context point itself is the
                    // partner, so the distance is exact for this pair.
                    if (!sourceCurve.ClosestPoint(contextTargetPoint, out double curveParameter))
                        return false;

                    targetPoint = sourceCurve.PointAt(curveParameter);
                    contextPoint = contextTargetPoint;
                    distance = targetPoint.DistanceTo(contextPoint);
                    return true;
                }

                if (TryGetCurve(contextItem, out Curve contextCurve))
                {
                    // Curve-to-curve closest points come from Rhino's ClosestPoints, which fills
                    // both outputs at once.
                    if (!sourceCurve.ClosestPoints(contextCurve, out targetPoint, out contextPoint))
                        return false;

                    distance = targetPoint.DistanceTo(contextPoint);
                    return true;
                }

                // Surface, Brep and mesh contexts have no exact curve routine here, so the curve
                // is sampled instead.
                return TryGetClosestCurveToContextBySampling(
                    sourceCurve,
                    contextItem,
                    out targetPoint,
                    out contextPoint,
                    out distance);
            }

            return false;
        }

        private static bool TryGetClosestCurveToContextBySampling(
            Curve curve,
            AgentGeoItem contextItem,
            out Point3d targetPoint,
            out Point3d contextPoint,
            out double distance)
        {
            // Keeps the sample with the smallest gap. The result is approximate, since the true
            // closest point may lie between samples, and on equal gaps the earlier sample wins.
            targetPoint = Point3d.Unset;
            contextPoint = Point3d.Unset;
            distance = double.MaxValue;

            if (curve == null || !curve.IsValid)
                return false;

            List<double> sampleParameters = GetCurveSampleParameters(curve);

            for (int i = 0; i < sampleParameters.Count; i++)
            {
                Point3d samplePoint = curve.PointAt(sampleParameters[i]);

                if (!samplePoint.IsValid)
                    continue;

                if (!TryGetClosestPointOnContext(samplePoint, contextItem, out Point3d candidateContextPoint))
                    continue;

                double candidateDistance = samplePoint.DistanceTo(candidateContextPoint);

                if (candidateDistance >= distance)
                    continue;

                distance = candidateDistance;
                targetPoint = samplePoint;
                contextPoint = candidateContextPoint;
            }

            // False when no sample produced a context point, which leaves the outputs at Unset and
            // MaxValue.
            return targetPoint.IsValid && contextPoint.IsValid && distance < double.MaxValue;
        }

        private static List<double> GetCurveSampleParameters(Curve curve)
        {
            List<double> parameters = new List<double>();

            if (curve == null || !curve.IsValid)
                return parameters;

            // With includeEnds true, an open curve gives 25 parameters running from its start to
            // its end.
            double[] divided = curve.DivideByCount(CurveSampleSegmentCount, true);
            if (divided != null && divided.Length > 0)
            {
                parameters.AddRange(divided);
                return parameters;
            }

            // When division fails, 25 parameters are spaced evenly through the domain. For a
            // domain of [0,12] these are 0, 0.5, 1 and so on up to 12.
            Interval domain = curve.Domain;
            for (int i = 0; i <= CurveSampleSegmentCount; i++)
            {
                double t = i / (double)CurveSampleSegmentCount;
                double parameter = domain.ParameterAt(t);
                parameters.Add(parameter);
            }

            return parameters;
        }

        private static bool TryGetClosestPointOnContext(
            Point3d point,
            AgentGeoItem contextItem,
            out Point3d contextPoint)
        {
            // Tries context types in a fixed order: point-like, curve, surface, Brep, mesh. The
            // first match decides, and an unmatched type returns false.
            contextPoint = Point3d.Unset;

            // A point-like context is its own closest point, whatever the query point.
            if (TryGetPoint(contextItem, out Point3d contextSourcePoint))
            {
                contextPoint = contextSourcePoint;
                return contextPoint.IsValid;
            }

            if (TryGetCurve(contextItem, out Curve curve))
            {
                if (!curve.ClosestPoint(point, out double curveParameter))
                    return false;

                contextPoint = curve.PointAt(curveParameter);
                return contextPoint.IsValid;
            }

            if (TryGetSurface(contextItem, out Surface surface))
                return TryGetClosestPointOnSurface(point, surface, out contextPoint);

            if (TryGetBrep(contextItem, out Brep brep))
                return TryGetClosestPointOnBrep(point, brep, out contextPoint);

            if (TryGetMesh(contextItem, out Mesh mesh))
                return TryGetClosestPointOnMesh(point, mesh, out contextPoint);

            return false;
        }

        private static bool TryGetClosestPointOnSurface(
            Point3d point,
            Surface surface,
            out Point3d closestPoint)
        {
            closestPoint = Point3d.Unset;

            if (surface == null || !surface.IsValid)
                return false;

            if (!surface.ClosestPoint(point, out double u, out double v))
                return false;

            closestPoint = surface.PointAt(u, v);
            return closestPoint.IsValid;
        }

        private static bool TryGetClosestPointOnBrep(
            Point3d point,
            Brep brep,
            out Point3d closestPoint)
        {
            closestPoint = Point3d.Unset;

            if (brep == null || !brep.IsValid)
                return false;

            // maximumDistance of double.MaxValue puts no limit on the search. The component index,
            // face parameters and normal outputs are discarded.
            return brep.ClosestPoint(
                       point,
                       out closestPoint,
                       out _,
                       out _,
                       out _,
                       double.MaxValue,
                       out _) &&
                   closestPoint.IsValid;
        }

        private static bool TryGetClosestPointOnMesh(
            Point3d point,
            Mesh mesh,
            out Point3d closestPoint)
        {
            closestPoint = Point3d.Unset;

            if (mesh == null || !mesh.IsValid)
                return false;

            // The validity check turns a failed search into a false return.
            closestPoint = mesh.ClosestPoint(point);
            return closestPoint.IsValid;
        }

        private static Vector3d ComputeEscapeVector(
            AgentGeoItem targetItem,
            AgentGeoItem contextItem,
            Point3d targetPoint,
            Point3d contextPoint,
            double distance,
            double clearance)
        {
            // The direction runs from the context point towards the target point, so the push
            // moves the target away from the context.
            Vector3d outward = targetPoint - contextPoint;

            // When the closest points coincide, the box centres give the direction, and failing
            // that the X axis.
            if (!outward.IsValid || outward.Length <= ZeroTolerance)
            {
                if (TryGetCollisionBoundingBox(targetItem, out BoundingBox targetBox) &&
                    TryGetCollisionBoundingBox(contextItem, out BoundingBox contextBox))
                {
                    outward = targetBox.Center - contextBox.Center;
                }
            }

            if (!outward.IsValid || outward.Length <= ZeroTolerance)
                outward = Vector3d.XAxis;

            outward.Unitize();

            // Example: clearance 2 at distance 0.5 gives a push of 1.5. At a distance equal to the
            // clearance the shortfall is zero and the minimum length is used instead.
            double missingDistance = clearance - distance;

            if (missingDistance <= ZeroTolerance)
                missingDistance = MinimumComputedClearance;

            return outward * missingDistance;
        }

        private static Vector3d ComputeUnweightedAverageVector(List<AgentCollisionEscapeCandidate> candidates)
        {
            // Null and invalid vectors are skipped and left out of the count. With none left, the
            // zero vector is returned.
            Vector3d result = Vector3d.Zero;
            int count = 0;

            for (int i = 0; i < candidates.Count; i++)
            {
                AgentCollisionEscapeCandidate candidate = candidates[i];
                if (candidate == null)
                    continue;

                if (!candidate.Vector.IsValid)
                    continue;

                result += candidate.Vector;
                count++;
            }

            if (count > 0)
                result /= count;

            return result;
        }

        private static Point3d ComputeAverageCollisionPoint(List<AgentCollisionEscapeCandidate> candidates)
        {
            // Averages each candidate's midpoint between its target and neighbour points; target
            // (0,0,0) and neighbour (2,0,0) give (1,0,0). Returns Unset when no midpoint is valid.
            double sumX = 0.0;
            double sumY = 0.0;
            double sumZ = 0.0;
            int count = 0;

            for (int i = 0; i < candidates.Count; i++)
            {
                AgentCollisionEscapeCandidate candidate = candidates[i];
                if (candidate == null)
                    continue;

                Point3d averagePoint = new Point3d(
                    0.5 * (candidate.TargetPoint.X + candidate.NeighborPoint.X),
                    0.5 * (candidate.TargetPoint.Y + candidate.NeighborPoint.Y),
                    0.5 * (candidate.TargetPoint.Z + candidate.NeighborPoint.Z));

                if (!averagePoint.IsValid)
                    continue;

                sumX += averagePoint.X;
                sumY += averagePoint.Y;
                sumZ += averagePoint.Z;
                count++;
            }

            if (count == 0)
                return Point3d.Unset;

            return new Point3d(sumX / count, sumY / count, sumZ / count);
        }

        // ================================================================== //
        // Item / geometry helpers
        // ================================================================== //

        private static List<AgentGeoItem> GetItemsByTag(AgentGeoContent content, string tag)
        {
            List<AgentGeoItem> results = new List<AgentGeoItem>();

            if (content == null || content.Items == null)
                return results;

            // A null, empty or whitespace tag selects all non-null items. Otherwise tags compare
            // ordinally and ignoring case, so "Wall" matches "wall".
            bool noTagFilter = string.IsNullOrWhiteSpace(tag);

            for (int i = 0; i < content.Items.Count; i++)
            {
                AgentGeoItem item = content.Items[i];

                if (item == null)
                    continue;

                if (noTagFilter ||
                    string.Equals(item.Tag, tag, StringComparison.OrdinalIgnoreCase))
                {
                    results.Add(item);
                }
            }

            return results;
        }

        private static bool BoundingBoxesMayCollide(
            AgentGeoItem targetItem,
            AgentGeoItem contextItem,
            double clearance)
        {
            // Returning true when a box is missing keeps the pair for the exact test instead of
            // dropping it.
            if (!TryGetCollisionBoundingBox(targetItem, out BoundingBox targetBox))
                return true;

            if (!TryGetCollisionBoundingBox(contextItem, out BoundingBox contextBox))
                return true;

            // Only the context box grows, by the clearance on every side. Target x in [0,1] and
            // context x in [1.5,3] with clearance 0.6 become [0.9,3.6] and overlap.
            if (clearance > 0.0)
                contextBox.Inflate(clearance);

            return BoundingBoxesIntersect(targetBox, contextBox);
        }

        private static bool TryGetCollisionBoundingBox(AgentGeoItem item, out BoundingBox box)
        {
            box = BoundingBox.Unset;

            if (item == null || item.Value == null)
                return false;

            GeometryBase geometry = item.Value;
            if (geometry != null)
            {
                // Passing true requests a tight box around the geometry.
                box = geometry.GetBoundingBox(true);
                return box.IsValid;
            }

            if (item.HasPlane && item.PlaneValue.IsValid)
            {
                Point3d p = item.PlaneValue.Origin;
                box = new BoundingBox(p, p);
                return box.IsValid;
            }

            return false;
        }

        private static bool BoundingBoxesIntersect(BoundingBox a, BoundingBox b)
        {
            if (!a.IsValid || !b.IsValid)
                return false;

            // Comparisons are strict, so boxes that only touch count as intersecting: a.Max.X of 1
            // and b.Min.X of 1 pass.
            if (a.Max.X < b.Min.X || a.Min.X > b.Max.X)
                return false;

            if (a.Max.Y < b.Min.Y || a.Min.Y > b.Max.Y)
                return false;

            if (a.Max.Z < b.Min.Z || a.Min.Z > b.Max.Z)
                return false;

            return true;
        }

        private static bool TryGetPoint(AgentGeoItem item, out Point3d point)
        {
            point = Point3d.Unset;

            if (item == null || item.Value == null)
                return false;

            // A Point geometry gives its location. Otherwise a valid plane gives its origin, and
            // any other item is not point-like.
            if (item.Value is Point rhinoPoint)
            {
                point = rhinoPoint.Location;
                return point.IsValid;
            }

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

            // Invalid curves are rejected, so an invalid curve target yields no proxy points at
            // all.
            curve = item.Value as Curve;
            return curve != null && curve.IsValid;
        }

        private static bool TryGetSurface(AgentGeoItem item, out Surface surface)
        {
            surface = null;

            if (item == null || item.Value == null)
                return false;

            surface = item.Value as Surface;
            return surface != null && surface.IsValid;
        }

        private static bool TryGetBrep(AgentGeoItem item, out Brep brep)
        {
            brep = null;

            if (item == null || item.Value == null)
                return false;

            brep = item.Value as Brep;
            return brep != null && brep.IsValid;
        }

        private static bool TryGetMesh(AgentGeoItem item, out Mesh mesh)
        {
            mesh = null;

            if (item == null || item.Value == null)
                return false;

            mesh = item.Value as Mesh;
            return mesh != null && mesh.IsValid;
        }

        // ================================================================== //
        // Parameter reading
        // ================================================================== //

        private static string GetStringParameter(
            AgentGeneInstruction gene,
            string key,
            string defaultValue)
        {
            if (gene == null || !gene.TryGetParameterValue(key, out object value))
                return defaultValue ?? string.Empty;

            // Non-string values and blank strings both fall back to the default, and a null
            // default becomes the empty string.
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

            if (value is double) return (double)value;
            if (value is float)  return (float)value;
            if (value is int)    return (int)value;

            string text = value as string;
            if (!string.IsNullOrWhiteSpace(text))
            {
                if (AgentRecipeParser.TryParseNumber(text, out double parsed))
                    return parsed;
            }

            try { return Convert.ToDouble(value); }
            catch { return defaultValue; }
        }

        private static int GetIntParameter(
            AgentGeneInstruction gene,
            string key,
            int defaultValue)
        {
            if (gene == null || !gene.TryGetParameterValue(key, out object value))
                return defaultValue;

            if (value is int) return (int)value;
            // Doubles and floats round with Math.Round's default round-to-even rule: 0.6 gives 1,
            // 0.5 gives 0 and 1.5 gives 2.
            if (value is double) return (int)Math.Round((double)value);
            if (value is float)  return (int)Math.Round((float)value);

            string text = value as string;
            if (!string.IsNullOrWhiteSpace(text))
            {
                // int.TryParse rejects "1.0". Convert.ToInt32 then throws on the same text, and
                // the default is returned.
                if (int.TryParse(text, out int parsed))
                    return parsed;
            }

            try { return Convert.ToInt32(value); }
            catch { return defaultValue; }
        }
    }
}
