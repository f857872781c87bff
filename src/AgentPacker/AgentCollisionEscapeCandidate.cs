/*
 * Plain data holder with settable properties that pair a vector and a distance with two points, a
 * tag and a neighbor agent id.
 */
using System;
using Rhino.Geometry;

namespace AgentPacker
{
    public class AgentCollisionEscapeCandidate
    {
        public Vector3d Vector { get; set; }

        public double Distance { get; set; }

        public Point3d TargetPoint { get; set; }

        public Point3d NeighborPoint { get; set; }

        public string TargetTag { get; set; }

        public Guid NeighborAgentId { get; set; }
    }
}
