using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace AgentPacker.UI
{
    /// <summary>
    /// A plane that is to lie within a region: the positive side of its StayBetween plane, along that plane's Z axis,
    /// or, with the scale plane enabled, the slab between the StayBetween plane and the scale plane.
    /// </summary>
    public class PlaneGoal
    {
        #region Constructor & Properties

        public PlaneGoal(Plane current, Plane stayBetween, Plane scalePlane, bool enableScalePlane, List<AgentGeoItem> items = null)
        {
            this.Start = current;
            this.Current = current;
            this.StayBetween = stayBetween;
            this.ScalePlane = scalePlane;
            this.EnableScalePlane = enableScalePlane;
            this.Items = items ?? new List<AgentGeoItem>();
            this.LastMove = Vector3d.Zero;
        }

        public Plane Start { get; private set; }

        public Plane Current { get; private set; }

        public Plane StayBetween { get; private set; }

        public Plane ScalePlane { get; private set; }

        public bool EnableScalePlane { get; private set; }

        public List<AgentGeoItem> Items { get; private set; }

        /// <summary>
        /// The step of the last Transform; zero when the plane already lay in its region.
        /// </summary>
        public Vector3d LastMove { get; private set; }

        public bool IsInside
        {
            get { return this.GapTo(this.Current.Origin).IsTiny(); }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the share of goals whose plane already lay in its region (all, for no goals),
        /// and moves every other goal's plane towards its region by compressLimit percent (1 to 100) of the gap.
        /// </summary>
        public static double Transform(List<PlaneGoal> goals, int compressLimit)
        {
            if (goals == null || goals.Count == 0)
                return 1.0;

            // compressLimit is clamped to 1..100, so 0 acts as 1 and 150 as 100; with 25, a gap of
            // 8 gives a step of 2.
            double share = Math.Max(1, Math.Min(100, compressLimit)) / 100.0;
            int inside = 0;

            foreach (PlaneGoal goal in goals)
            {
                Vector3d gap = goal.GapTo(goal.Current.Origin);
                // Set on every goal, zero for those already inside, so deployment never reads a
                // move left over from an earlier call.
                goal.LastMove = gap.IsTiny() ? Vector3d.Zero : gap * share;

                if (gap.IsTiny())
                {
                    inside++;
                    continue;
                }

                Plane moved = goal.Current;
                moved.Origin = moved.Origin + goal.LastMove;
                goal.Current = moved;
            }

            // Goals are counted before they move, so the result describes them as they were at the
            // start of the call.
            return inside / (double)goals.Count;
        }

        /// <summary>
        /// The ratio times the share of the agent's content items whose bounding-box centre lies in the first goal's region.
        /// </summary>
        public static double ComputeContentRatio(AgentInstance agent, double ratio, List<PlaneGoal> goals)
        {
            if (agent == null || agent.LocalGeoContent == null || agent.LocalGeoContent.Count == 0 || goals == null || goals.Count == 0)
                return 0.0;

            // Only the first goal is tested. Null items count in the divisor but never as inside.
            int inside = agent.LocalGeoContent.Items.Count(item => item != null && goals[0].GapTo(item.Boundingbox.Center).IsTiny());
            return ratio * inside / agent.LocalGeoContent.Count;
        }

        /// <summary>
        /// The move along the StayBetween plane's Z axis that brings the point into the region; zero inside it.
        /// </summary>
        public Vector3d GapTo(Point3d point)
        {
            Vector3d axis = this.StayBetween.ZAxis;
            double height = axis * (point - this.StayBetween.Origin);
            // Without the scale plane, top is MaxValue and the region is the half-space above
            // StayBetween. The scale plane may lie on either side.
            double top = this.EnableScalePlane ? axis * (this.ScalePlane.Origin - this.StayBetween.Origin) : double.MaxValue;

            // With top = 5, a height of -3 gives a gap of 3 along the axis, and a height of 7
            // gives -2.
            if (height < Math.Min(0.0, top))
                return axis * (Math.Min(0.0, top) - height);

            if (height > Math.Max(0.0, top))
                return axis * (Math.Max(0.0, top) - height);

            return Vector3d.Zero;
        }

        #endregion
    }

    public static class AgentInstanceDeployment
    {
        /// <summary>
        /// A copy of the agent's content for the goal whose starting plane lies nearest its CurrentPlane: moved whole by
        /// that goal's last move, or, with enableSegmentScale, with each plane item moved into the region on its own.
        /// Null when there are no goals or the agent carries no plane item (geometry agents are left alone).
        /// </summary>
        public static AgentGeoContent ResolveContentForDeployment(this AgentInstance agent, List<PlaneGoal> goals, bool enableSegmentScale)
        {
            AgentGeoContent content = agent.LocalGeoContent;
            if (goals == null || goals.Count == 0 || content == null || !content.Items.Any(item => item != null && item.HasPlane))
                return null;

            // Goals are matched by starting plane, not the moving one, so an agent keeps its goal
            // across iterations. Ties go to the earlier goal.
            PlaneGoal goal = goals.OrderBy(g => g.Start.Origin.DistanceTo(agent.CurrentPlane.Origin)).First();
            if (!enableSegmentScale)
                return content.Transform(Transform.Translation(goal.LastMove)) as AgentGeoContent;

            // The constructor duplicates every item, so untouched items are copies too and the
            // agent's own content is not shared.
            return new AgentGeoContent(content.Items.Where(item => item != null).Select(item => item.HasPlane
                ? (AgentGeoItem)item.Transform(Transform.Translation(goal.GapTo(item.PlaneValue.Origin)))
                : item));
        }
    }
}
