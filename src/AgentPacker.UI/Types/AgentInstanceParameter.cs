using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace AgentPacker.UI
{
    /// <summary>
    /// Carries AgentInstance data in GH_ObjectWrapper, as the core Iteration Solver puts it out,
    /// so that either plug-in's agents can be wired in.
    /// </summary>
    public class AgentInstanceParameter : GH_Param<GH_ObjectWrapper>
    {
        public AgentInstanceParameter()
            : base("Agent", "Agent", "AgentInstance objects.", "AgentPacker", "Params", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid
        {
            // Grasshopper finds saved parameters by this GUID, so it must stay the same once
            // documents hold it.
            get { return ComponentGuids.AgentInstanceParameter; }
        }
    }
}
