/*
 * Kinds of agent content value; Unknown is 0, so an unset field defaults to it.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace AgentPacker
{
    public enum AgentContentKind
    {
        Unknown = 0,
        Geometry = 1,
        Numeric = 2,
        Text = 3,
        Boolean = 4,
        Mixed = 5
    }
}
