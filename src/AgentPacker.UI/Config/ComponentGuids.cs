/*
 * Holds the fixed Guid for each AgentPacker component and parameter, grouped by the subcategory it
 * belongs to. Grasshopper finds a component in a saved definition by its ComponentGuid, so
 * changing any value here stops existing documents from resolving that component. Each field is
 * static readonly rather than const because C# does not allow const Guid values.
 */
using System;

namespace AgentPacker.UI
{
    /// <summary>
    /// Stable GUIDs for all AgentPacker UI components.
    /// </summary>
    public static class ComponentGuids
    {
        #region Setup

        /// <summary>
        /// Returned by AgentDefinitionComponent.ComponentGuid.
        /// </summary>
        public static readonly Guid AgentDefinitionComponent =
            new Guid("AD10D001-0000-4000-8000-000000000001");

        #endregion

        #region Base

        /// <summary>
        /// Returned by CreateAgentsComponent.ComponentGuid.
        /// </summary>
        public static readonly Guid CreateAgentsComponent =
            new Guid("BA5E0001-0000-4000-8000-000000000001");

        /// <summary>
        /// Returned by ApplyTransformComponent.ComponentGuid.
        /// </summary>
        public static readonly Guid ApplyTransformComponent =
            new Guid("BA5E0002-0000-4000-8000-000000000001");

        /// <summary>
        /// Returned by IterateComponent.ComponentGuid.
        /// </summary>
        public static readonly Guid IterateComponent =
            new Guid("BA5E0003-0000-4000-8000-000000000001");

        /// <summary>
        /// Grouped under Base together with the three component Ids above. Its value has to stay
        /// distinct from every other Id in this class.
        /// </summary>
        public static readonly Guid KillAgentComponent =
            new Guid("BA5E0004-0000-4000-8000-000000000001");

        #endregion

        #region Accessors

        /// <summary>
        /// Accessor Ids share a common leading group and differ in the final digits of the first
        /// group.
        /// </summary>
        public static readonly Guid FetchTagGeoComponent =
            new Guid("C3550001-0000-4000-8000-000000000001");

        public static readonly Guid GetAgentPlaneComponent =
            new Guid("C3550002-0000-4000-8000-000000000001");

        public static readonly Guid GetBlackboardValueComponent =
            new Guid("C3550003-0000-4000-8000-000000000001");

        public static readonly Guid GetCollisionContentComponent =
            new Guid("C3550004-0000-4000-8000-000000000001");

        #endregion

        #region Mutators

        /// <summary>
        /// Mutator Ids follow the same pattern as the accessors, with their own leading group.
        /// </summary>
        public static readonly Guid SetAgentPlaneComponent =
            new Guid("D4660001-0000-4000-8000-000000000001");

        public static readonly Guid SetBlackboardValueComponent =
            new Guid("D4660002-0000-4000-8000-000000000001");

        public static readonly Guid SetContentGeometryComponent =
            new Guid("D4660003-0000-4000-8000-000000000001");

        public static readonly Guid ReplaceByTagComponent =
            new Guid("D4660004-0000-4000-8000-000000000001");

        #endregion

        #region Injectors

        /// <summary>
        /// Injector Ids. The ClearBlackboard entry sits in this region even though its name
        /// suggests removal rather than injection.
        /// </summary>
        public static readonly Guid InjectTaggedGeometryComponent =
            new Guid("E7770001-0000-4000-8000-000000000001");

        public static readonly Guid InjectContentComponent =
            new Guid("E7770002-0000-4000-8000-000000000001");

        public static readonly Guid ClearBlackboardComponent =
            new Guid("E7770003-0000-4000-8000-000000000001");

        #endregion

        #region Solver

        /// <summary>
        /// The single solver Id in its own region.
        /// </summary>
        public static readonly Guid RunSolverComponent =
            new Guid("F8880001-0000-4000-8000-000000000001");

        #endregion

        #region Utility

        /// <summary>
        /// Utility Ids are numbered within one shared series that also supplies the Visualize and
        /// World Fence entries further down, so a new Id in any of those regions has to avoid every
        /// number already used in the series.
        /// </summary>
        public static readonly Guid GeometryToAgentContentComponent =
            new Guid("AB00B001-0000-4000-8000-000000000001");

        public static readonly Guid AgentContentBakerComponent =
            new Guid("AB00B004-0000-4000-8000-000000000001");

        public static readonly Guid InjectBufferRadiusComponent =
            new Guid("AB00B005-0000-4000-8000-000000000001");

        public static readonly Guid InjectCollisionRuleGroupComponent =
            new Guid("AB00B006-0000-4000-8000-000000000001");

        public static readonly Guid FindAgentEscapeVectorComponent =
            new Guid("AB00B007-0000-4000-8000-000000000001");

        /// <summary>
        /// Listed between the entries ending 007 and 008, but its value ends in 00E. Only
        /// uniqueness matters, not the order in the source, so the ordering here has no effect.
        /// </summary>
        public static readonly Guid MoveAgentByVectorComponent =
            new Guid("AB00B00E-0000-4000-8000-000000000001");

        /// <summary>
        /// Resumes the numbering that stopped at 007, two lines above.
        /// </summary>
        public static readonly Guid InjectTriggerConditionComponent =
            new Guid("AB00B008-0000-4000-8000-000000000001");

        public static readonly Guid QueryGeoInspectionComponent =
            new Guid("AB00B009-0000-4000-8000-000000000001");

        public static readonly Guid ForEachSegmentComponent =
            new Guid("AB00B00A-0000-4000-8000-000000000001");

        public static readonly Guid ComputeScaleFactorsComponent =
            new Guid("AB00B00B-0000-4000-8000-000000000001");

        public static readonly Guid InjectBlackboardValueComponent =
            new Guid("AB00B00C-0000-4000-8000-000000000001");

        public static readonly Guid GetSubIterationInfoComponent =
            new Guid("AB00B00D-0000-4000-8000-000000000001");

        #endregion

        #region Parameters

        /// <summary>
        /// Parameter Ids use their own series, separate from the utility series above.
        /// </summary>
        public static readonly Guid DirectionalVolumeParameter =
            new Guid("AB00C001-0000-4000-8000-000000000001");

        /// <summary>
        /// The second entry in the parameter series.
        /// </summary>
        public static readonly Guid AgentInstanceParameter =
            new Guid("AB00C002-0000-4000-8000-000000000001");

        #endregion

        #region Visualize

        /// <summary>
        /// Taken from the utility series, filling the numbers 002 and 003 that the Utility region
        /// skips.
        /// </summary>
        public static readonly Guid VisualizeMeshComponent =
            new Guid("AB00B002-0000-4000-8000-000000000001");

        public static readonly Guid VisualizeWireComponent =
            new Guid("AB00B003-0000-4000-8000-000000000001");

        #endregion

        #region World Fence injectors

        /// <summary>
        /// Continues the utility series after 00E. These four Ids run from 00F to 012.
        /// </summary>
        public static readonly Guid InjectContextContentComponent =
            new Guid("AB00B00F-0000-4000-8000-000000000001");

        public static readonly Guid InjectContextSetComponent =
            new Guid("AB00B010-0000-4000-8000-000000000001");

        public static readonly Guid InjectContextSetsComponent =
            new Guid("AB00B011-0000-4000-8000-000000000001");

        public static readonly Guid InjectContextSetFromDirectoryComponent =
            new Guid("AB00B012-0000-4000-8000-000000000001");

        #endregion
    }
}
