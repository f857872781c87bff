/*
 * Grasshopper components that carry the agent workflow from recipe text to a solved population.
 * AgentDefinitionComponent wraps a recipe and its display settings in an AgentDefinitionGoo.
 * CreateAgentsComponent turns DirectionalVolume planes and those definitions into a flat list of
 * AgentInstance objects. ApplyTransformComponent and IterateComponent take one agent and build
 * PlaneGoal lists from the StayBetween and ScalePlanes banks. ApplyTransform resolves that agent's
 * content once, while Iterate steps an AgentSolver through several generations and stops early
 * when the goal transform reaches a ratio of 1. Both keep the agent and the goals in the `_agent`
 * and `goals` fields for the length of a solve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace AgentPacker.UI
{
    /// <summary>
    /// Turns one recipe text and its debug settings into a single AgentDefinitionGoo, which
    /// CreateAgents later reads from its "AgentDefinition" input.
    /// </summary>
    public sealed class AgentDefinitionComponent : GH_Component
    {
        #region Constructor & Properties

        /// <summary>
        /// The base constructor takes name, nickname, description, category and subcategory in that
        /// order, so this component appears under AgentPacker &gt; Setup with the long recipe guide
        /// as its description.
        /// </summary>
        public AgentDefinitionComponent()
            : base(
                "AgentDefinitionRecipe",
                "AgentDNARecipe",
                ComponentMessages.AgentDefinition,
                "AgentPacker",
                "Setup")
        {
        }

        public override Guid ComponentGuid
        {
            get { return ComponentGuids.AgentDefinitionComponent; }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        #endregion

        #region GH_Component implementation

        /// <summary>
        /// The inputs are registered in the order 0 Recipe, 1 AgentName, 2 DebugColour, 3
        /// DebugWeight, 4 IsPlayable, and SolveInstance reads them by these indices. Reordering the
        /// registrations without changing the indices would feed the wrong values. Recipe is the
        /// only input without a default.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            p.AddTextParameter("Recipe", "Code", "One recipe instruction per line.", GH_ParamAccess.item);
            p.AddTextParameter("AgentName", "Name", "Registry name for this DNA.", GH_ParamAccess.item, "Agent");
            p.AddColourParameter("DebugColour", "Col", "Optional debug colour.", GH_ParamAccess.item, System.Drawing.Color.White);
            p.AddNumberParameter("DebugWeight", "Weight", "Optional debug weight.", GH_ParamAccess.item, 30.0);
            p.AddBooleanParameter("IsPlayable", "IsPlayable", "True uses the lime icon, false uses the yellow icon.", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddGenericParameter("AgentDefinition", "Def", "One AgentDefinition registry item.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            string recipe = "";
            string agentName = "Agent";
            System.Drawing.Color debugColour = System.Drawing.Color.White;
            double debugWeight = 30.0;
            bool isPlayable = false;

            // With no recipe, the method returns before output 0 is set, so the component produces
            // nothing. The other four inputs have defaults, so their read results are ignored, and
            // the locals above start with those same defaults.
            if (!da.GetData(0, ref recipe)) return;
            da.GetData(1, ref agentName);
            da.GetData(2, ref debugColour);
            da.GetData(3, ref debugWeight);
            da.GetData(4, ref isPlayable);

            // Any exception thrown while building the definition or its goo is shown as an Error
            // runtime message and does not propagate. In that case output 0 stays unset for this
            // solve.
            try
            {
                da.SetData(0, new AgentDefinitionGoo(new AgentDefinition(recipe, agentName, debugColour, debugWeight, isPlayable)));
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.AgentDefinitionParam_24x24; }
        }

        #endregion
    }

    public sealed partial class CreateAgentsComponent : GH_Component
    {
        #region Constructor & Properties

        /// <summary>
        /// Placed under AgentPacker &gt; Base. The "Base" category is shared by all three
        /// components below.
        /// </summary>
        public CreateAgentsComponent()
            : base(
                "CreateAgents",
                "CreateAgents",
                ComponentMessages.CreateAgents,
                "AgentPacker",
                "Base")
        {
        }

        public override Guid ComponentGuid
        {
            get { return ComponentGuids.CreateAgentsComponent; }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        #endregion

        #region GH_Component implementation

        /// <summary>
        /// Inputs are 0 DirectionalVolume (list), 1 AgentDefinition (list), 2 Stacking (list,
        /// default {1}) and 3 Active (list, default {true}). SolveInstance reads the first three by
        /// index.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(
                new DirectionalVolumeParameter(),
                "DirectionalVolume",
                "DirectionalVolume",
                "Directional geometry volumes used to create initialized agents.",
                GH_ParamAccess.list);

            pManager.AddGenericParameter(
                "AgentDefinition",
                "Def",
                "One or more reusable AgentDefinitionGoo instances from AgentDefinition.",
                GH_ParamAccess.list);

            pManager.AddIntegerParameter(
                "Stacking",
                "Stacking",
                "Number of agents to create in each input list.",
                GH_ParamAccess.list,
                new List<int> { 1 });

            pManager.AddBooleanParameter(
                "Active",
                "Active",
                "Optional Boolean list where true starts the agent active and false starts it dormant. The first value is tiled across all volumes.",
                GH_ParamAccess.list,
                new List<bool> { true });
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(
                new AgentInstanceParameter(),
                "Agents",
                "Agents",
                "Generated list of AgentInstance objects whose CurrentPlane equals the matching input plane and whose BufferBox is empty.",
                GH_ParamAccess.list);
        }

        /// <summary>
        /// For each volume, the method picks a definition by cycling through the definitions, then
        /// creates Stacking[i] agents at that volume's plane. Each agent gets its own copy of the
        /// definition's GeoContent.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess da)
        {
            bool[] activeFlags = ReadActiveFlags(da);

            List<DirectionalVolume> volumes = new List<DirectionalVolume>();
            List<AgentDefinitionGoo> definitionGoos = new List<AgentDefinitionGoo>();
            List<int> stackingValues = new List<int>();

            // A list input with no data makes GetDataList return false, and the method then exits
            // silently. The explicit checks below only report lists that were read but turned out
            // empty.
            if (!da.GetDataList(0, volumes)) return;
            if (!da.GetDataList(1, definitionGoos)) return;
            if (!da.GetDataList(2, stackingValues)) return;

            if (volumes == null || volumes.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input 'DirectionalVolume' must contain at least one volume.");
                return;
            }

            if (definitionGoos == null || definitionGoos.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input 'AgentDefinition' must contain at least one AgentDefinitionGoo.");
                return;
            }

            if (stackingValues == null || stackingValues.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input 'Stacking' must contain at least one integer.");
                return;
            }

            // The loop below indexes both volumes[i] and stackingValues[i] directly, so the count
            // returned here has to lie within both lists. A zero or negative result ends the solve
            // with no output.
            int stackingCount = CountMatchedInputs(volumes.Count, stackingValues.Count, "DirectionalVolume", "Stacking");

            if (stackingCount <= 0)
            {
                return;
            }

            List<AgentInstance> agents = new List<AgentInstance>();

            for (int i = 0; i < stackingCount; i++)
            {
                DirectionalVolume volume = volumes[i];
                // Definitions repeat by modulo when there are fewer of them than volumes. With 3
                // volumes and 2 definitions, volumes 0, 1 and 2 use definitions 0, 1 and 0.
                AgentDefinitionGoo definitionGoo = definitionGoos[i % definitionGoos.Count];
                AgentDefinition sourceDefinition = definitionGoo.Value;
                // The definition is cloned once per volume. The AgentInstance constructor clones
                // it again, so each agent ends up with its own definition object.
                AgentDefinition definition = sourceDefinition.Clone();
                int count = stackingValues[i];
                // The flag for volume i comes from the Active pattern. True is used when no value
                // applies.
                bool isActive = GetValueByPatternOrDefault(activeFlags, i, true);

                // A negative Stacking value gives a Warning naming its index and creates no agents
                // for that volume. For example, Stacking[1] = -2 produces zero agents at volume 1,
                // and the other volumes are unaffected.
                if (count < 0)
                {
                    AddRuntimeMessage(
                        GH_RuntimeMessageLevel.Warning,
                        "Stacking[" + i + "] is negative. Clamped to zero.");
                    count = 0;
                }

                for (int n = 0; n < count; n++)
                {
                    // Content is taken from the uncloned source definition and cloned for each
                    // agent, so stacked agents never share geometry items. A definition without
                    // GeoContent gives the agent an empty content instead of null.
                    AgentGeoContent localContent = sourceDefinition.GeoContent == null
                        ? new AgentGeoContent()
                        : sourceDefinition.GeoContent.Clone();

                    // All agents from one volume start on the same CurrentPlane and differ only in
                    // their new Guid Id. For example, Stacking 3 gives three coincident agents.
                    AgentInstance agent = new AgentInstance(
                        definition,
                        volume.CurrentPlane,
                        localContent);
                    // Set after construction because the AgentInstance constructor always starts
                    // an agent as active.
                    agent.IsActive = isActive;

                    agents.Add(agent);
                }
            }

            // The output is one flat list in volume order, then stacking order. It has no
            // per-volume branches.
            da.SetDataList(0, agents);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.CreateAgentGeoStackComponent_24x24; }
        }

        #endregion
    }

    public sealed partial class ApplyTransformComponent : GH_Component
    {
        #region Constructor & Properties

        /// <summary>
        /// Placed under AgentPacker &gt; Base next to CreateAgents and Iterate.
        /// </summary>
        public ApplyTransformComponent()
            : base(
                "ApplyTransform",
                "ApplyTransform",
                ComponentMessages.ApplyTransform,
                "AgentPacker",
                "Base")
        {
        }

        public override Guid ComponentGuid
        {
            get { return ComponentGuids.ApplyTransformComponent; }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        #endregion

        #region GH_Component implementation

        /// <summary>
        /// SolveInstance reads the agent at index 0, StayBetween at 1, ScalePlanes at 2,
        /// EnableSegScale at 3, EnableScalePlane at 4 and CompressLimit at 5.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            RegisterAgentInput(pManager);

            RegisterPlaneInput(pManager, "StayBetween", "StayBetween", "Planes used to define the allowed transform region.");
            RegisterPlaneInput(pManager, "ScalePlanes", "ScalePlanes", "Planes used to separate each transform segment.");
            pManager.AddBooleanParameter("EnableSegmentScale", "EnableSegScale", "Whether to enable segmented scale-then-translate.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("EnableScalePlane", "EnableScalePlane", "Whether to include scale planes.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("CompressLimit", "CompressLimit", "Limit to how much to compress.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            RegisterAgentOutput(pManager);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            // The agent is read into the `_agent` field. The same object has its LocalGeoContent
            // replaced below and is then sent to output 0.
            if(!da.GetData(0, ref this._agent)) return;

            List<Plane> bankPlanesAList = new List<Plane>();
            List<Plane> bankPlanesBList = new List<Plane>();
            bool enableSegScale = false;
            bool enableScalePlane = false;
            int compressLimit = 1;
            da.GetDataList(1, bankPlanesAList);
            da.GetDataList(2, bankPlanesBList);
            da.GetData(3, ref enableSegScale);
            da.GetData(4, ref enableScalePlane);
            da.GetData(5, ref compressLimit);

            // Only the first plane of each bank is used, and an empty bank falls back to
            // Plane.WorldXY. The goal starts from the agent's CurrentPlane, takes enableScalePlane
            // as its flag, and begins with an empty AgentGeoItem list.
            this.goals = new List<PlaneGoal>() { 
                new PlaneGoal(this._agent.CurrentPlane, 
                              bankPlanesAList.Count <= 0 ? Plane.WorldXY : bankPlanesAList[0], 
                              bankPlanesBList.Count <= 0 ? Plane.WorldXY : bankPlanesBList[0],
                              enableScalePlane,
                              new List<AgentGeoItem>())};

            // These calls run in a fixed order on the same `goals` list: first
            // PlaneGoal.Transform, then the content ratio, then content resolution. Each later
            // call sees the goals as the earlier call left them.
            double ratio = PlaneGoal.Transform(this.goals, compressLimit);
            double volumeContentRatio = PlaneGoal.ComputeContentRatio(_agent, ratio, this.goals);

            AgentGeoContent updatedContent = this._agent.ResolveContentForDeployment(this.goals, enableSegScale);

            // A null result keeps the agent's existing content rather than clearing it.
            if (updatedContent != null)
                this._agent.LocalGeoContent = updatedContent;

            da.SetData(0, this._agent);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.AgentKillComponent_24x24; }
        }

        #endregion
    }

    public sealed partial class IterateComponent : GH_Component
    {
        #region Constructor & Properties

        /// <summary>
        /// Placed under AgentPacker &gt; Base and shares the agent input and output helpers with
        /// ApplyTransform.
        /// </summary>
        public IterateComponent()
            : base(
                "Iterate",
                "Iterate",
                ComponentMessages.Iterate,
                "AgentPacker",
                "Base")
        {
        }

        public override Guid ComponentGuid
        {
            get { return ComponentGuids.IterateComponent; }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        #endregion

        #region GH_Component implementation

        /// <summary>
        /// The input indices are 0 DirectionalVolume, 1 agent, 2 IterationCount (default 30), 3
        /// SubIterationCount (default 1), 4 StayBetween, 5 ScalePlanes, 6 EnableSegScale, 7
        /// EnableScalePlane and 8 CompressLimit (default 100). SolveInstance reads them by these
        /// numbers.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(
                new DirectionalVolumeParameter(),
                "DirectionalVolume",
                "DirectionalVolume",
                "DirectionalVolume DNA containers used to create initialized iteration agents.",
                GH_ParamAccess.list);

            RegisterAgentInput(pManager);

            pManager.AddIntegerParameter(
                "IterationCount",
                "IterationCount",
                "Fixed number of iterations used to solve the next generation.",
                GH_ParamAccess.item,
                30);

            pManager.AddIntegerParameter(
                "SubIterationCount",
                "SubIterationCount",
                "Number of local rule sub-iterations.",
                GH_ParamAccess.item,
                1);

            pManager.AddPlaneParameter(
                "StayBetween",
                "StayBetween",
                "Planes used to define the allowed transform region.",
                GH_ParamAccess.list);

            pManager.AddPlaneParameter(
                "ScalePlanes",
                "ScalePlanes",
                "Planes used to separate each transform segment.",
                GH_ParamAccess.list);

            pManager.AddBooleanParameter(
                "EnableSegmentScale",
                "EnableSegScale",
                "Whether to enable segmented scale-then-translate.",
                GH_ParamAccess.item,
                false);

            pManager.AddBooleanParameter(
                "EnableScalePlane",
                "EnableScalePlane",
                "Whether to include scale planes.",
                GH_ParamAccess.item,
                false);

            pManager.AddIntegerParameter(
                "CompressLimit",
                "CompressLimit",
                "Limit to how much to compress in percentage value.",
                GH_ParamAccess.item,
                100);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            RegisterAgentOutput(pManager);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            // The agent at index 1 is read first. Without it the component exits before checking
            // any other input.
            if (!da.GetData(1, ref this._agent)) return;

            bool[] activeFlags = ReadActiveFlags(da);

            List<DirectionalVolume> volumes = new List<DirectionalVolume>();
            if (!da.GetDataList(0, volumes)) return;

            if (volumes == null || volumes.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input 'DirectionalVolume' must contain at least one volume.");
                return;
            }

            List<Plane> bankPlanesAList = new List<Plane>();
            List<Plane> bankPlanesBList = new List<Plane>();

            bool enableSegScale = false;
            bool enableScalePlane = false;
            int compressLimit = 100;

            da.GetDataList(4, bankPlanesAList);
            da.GetDataList(5, bankPlanesBList);
            da.GetData(6, ref enableSegScale);
            da.GetData(7, ref enableScalePlane);
            da.GetData(8, ref compressLimit);

            this.goals = new List<PlaneGoal>();

            // One goal is built per volume, and the plane banks cycle by modulo. With 3 volumes
            // and 2 StayBetween planes, goals 0, 1 and 2 use planes 0, 1 and 0. An empty bank uses
            // WorldXY. Scale planes take part only when both boolean inputs are true.
            for (int i = 0; i < volumes.Count; i++)
            {
                DirectionalVolume volume = volumes[i];

                Plane startPlane = bankPlanesAList.Count > 0
                    ? bankPlanesAList[i % bankPlanesAList.Count]
                    : Plane.WorldXY;

                Plane endPlane = bankPlanesBList.Count > 0
                    ? bankPlanesBList[i % bankPlanesBList.Count]
                    : Plane.WorldXY;

                this.goals.Add(new PlaneGoal(
                    volume.CurrentPlane,
                    startPlane,
                    endPlane,
                    enableSegScale && enableScalePlane));
            }

            // The loop above adds exactly one goal per volume, so both counts passed here are
            // equal.
            int goalCount = CountMatchedInputs(volumes.Count, this.goals.Count, "DirectionalVolume", "PlaneBank");

            // With no usable goal, the component shows a Warning and outputs the population stored
            // by the last successful run. If there is none, it outputs the input agent alone.
            if (goalCount <= 0)
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Warning,
                    "Did not generate, since the goal is non-existent.");

                List<AgentInstance> previous = this.ReadPreviousPopulation();

                if (previous != null && previous.Count > 0)
                    da.SetDataList(0, previous);
                else
                    da.SetDataList(0, new List<AgentInstance>{ _agent });

                return;
            }

            AgentSolver solver = new AgentSolver();
            // The population starts with only the input agent. The volumes feed only the goals,
            // not the agent list.
            List<AgentPacker.AgentInstance> population = new List<AgentInstance>() { this._agent };

            // Both counts are clamped to the range 1 to 1000. For example, an IterationCount of
            // 5000 runs 1000 generations, and a value of 0 runs 1.
            int totalIterCount = Rhino.RhinoMath.Clamp(this.GetPositiveIntInput(2), 1, 1000);
            int subIterCount = Rhino.RhinoMath.Clamp(this.GetPositiveIntInput(3), 1, 1000);

            // Generations count from 1, and Tick is gen - 1, so recipe trigger conditions see
            // ticks 0, 1, 2 and so on. Each Step works on duplicates and returns a new list, so
            // reassigning `population` is what carries the state forward.
            for (int gen = 1; gen <= totalIterCount; gen++)
            {
                population = solver.Step(population, new AgentSolverSettings()
                {
                    Tick = gen - 1,
                    SubIterations = subIterCount
                });

                // The goal transform is reapplied after every generation. When its ratio reaches
                // 1.0 or more, the loop ends right away, and content resolution is skipped for
                // that final generation.
                if (PlaneGoal.Transform(this.goals, compressLimit) >= 1.0d)
                {
                    totalIterCount = gen;
                    break;
                }

                foreach (var agent in population)
                {
                    // The content is replaced only when the agent returns a different, non-null
                    // object. A null result or the same reference leaves the agent untouched.
                    AgentGeoContent updatedContent = agent.ResolveContentForDeployment(this.goals, enableSegScale);

                    if (updatedContent != null && !ReferenceEquals(updatedContent, agent.LocalGeoContent))
                        agent.LocalGeoContent = updatedContent;                
                }
            }

            // Removes agents whose blackboard holds kill_status = true. The null-conditional check
            // treats an agent with no blackboard as alive.
            population = population.Where(p => !(p.Blackboard?.ContainsKey("kill_status") == true && (bool)p.Blackboard["kill_status"])).ToList();

            // The surviving population is saved first so a later run with no goals can fall back
            // to it. Then the goal planes and the agents are written to the outputs.
            this.WritePreviousPopulation(population);
            this.PresentValidatedPlaneOutput(da, this.goals);
            da.SetDataList(0, population);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.CreateAgentGeoStackComponent_24x24; }
        }
        #endregion
    }
}
