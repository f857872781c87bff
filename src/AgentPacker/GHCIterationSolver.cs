/*
 * Runs the agent solver for a fixed number of ticks as a Grasshopper component. SolveInstance
 * reads the definition tree and the numeric limits. It turns every AgentDefinition found anywhere
 * in the tree into one AgentInstance in a single shared list, and puts any optional context
 * geometry sets into the solver settings. It then calls AgentSolver.Solve once per tick, passing
 * each result's population into the next call. The same solver and settings objects are reused
 * across ticks, with only the tick number changing, and the final population is written to one
 * branch of wrapped instances.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace AgentPacker
{
    public class GHCIterationSolver : GH_Component
    {
        public GHCIterationSolver()
        : base("Iteration Solver",
               "IterSolver",
               "Runs the agent solver for a user-defined number of iterations and outputs resulting AgentInstances.",
               "Agent Packer",
               "Solver")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Tree access lets definitions arrive in any branch layout; BuildInitialPopulation
            // ignores the paths and merges every branch into one population.
            pManager.AddGenericParameter(
                "Agent Definitions",
                "A",
                "Input AgentDefinition tree/list. All definitions are solved together as one shared population.",
                GH_ParamAccess.tree
            );

            pManager.AddIntegerParameter(
                "Iterations",
                "I",
                "Number of solver iterations to run.",
                GH_ParamAccess.item,
                1
            );

            pManager.AddIntegerParameter(
                "Max Agents",
                "M",
                "Maximum allowed agents in the population.",
                GH_ParamAccess.item,
                1000
            );

            pManager.AddIntegerParameter(
                "Max Rule Sub-Iterations",
                "SI",
                "Maximum sub-iterations for grouped rule execution, such as collision detect + escape/kill.",
                GH_ParamAccess.item,
                1
            );

            // The returned index is used only to mark this input optional; SolveInstance finds the
            // input again by name through FindInputIndex.
            int contextParam = pManager.AddGenericParameter(
                "Context Geo Sets",
                "C",
                "Optional named static context geometry sets used by context collision rules.",
                GH_ParamAccess.list
            );

            pManager[contextParam].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Agent Instances",
                "A",
                "Resulting AgentInstance population.",
                GH_ParamAccess.tree
            );
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> definitionTree = null;
            int iterations = 1;
            int maxAgents = 1000;
            int maxRuleSubIterations = 1;

            // Without a definition tree there is nothing to solve, so the component returns
            // without setting any output.
            if (!DA.GetDataTree(0, out definitionTree))
                return;

            DA.GetData(1, ref iterations);
            DA.GetData(2, ref maxAgents);
            DA.GetData(3, ref maxRuleSubIterations);

            // The clamps keep at least one tick, a cap of at least one agent and at least one rule
            // sub-iteration; for example Iterations 0 still runs one tick and Max Agents -5
            // becomes 1.
            if (iterations < 1) iterations = 1;
            if (maxAgents < 1) maxAgents = 1;
            maxRuleSubIterations = Math.Max(1, maxRuleSubIterations);

            // An empty population means no input item resolved to an AgentDefinition, which is
            // reported as an error with no output.
            List<AgentInstance> population = BuildInitialPopulation(definitionTree);
            if (population.Count == 0)
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Error,
                    "Input does not contain any valid AgentDefinition objects."
                );
                return;
            }

            AgentSolver solver = new AgentSolver();
            // Tick is overwritten on each step, while SubIterations stays 1 for every Solve call.
            AgentSolverSettings settings = new AgentSolverSettings
            {
                Tick = 0,
                SubIterations = 1,
                MaxRuleSubIterations = maxRuleSubIterations
            };
            List<AgentContextGeoSet> contextSets = new List<AgentContextGeoSet>();
            // If no input carries this name, the context list stays empty and the settings still
            // get a non-null list.
            int contextParamIndex = FindInputIndex("Context Geo Sets");
            if (contextParamIndex >= 0)
            {
                List<object> rawContextItems = new List<object>();
                // A failed read, such as nothing connected, keeps the empty list in place.
                if (DA.GetDataList(contextParamIndex, rawContextItems))
                    contextSets = CollectContextGeoSets(rawContextItems);
            }

            settings.ContextGeoSets = contextSets;

            for (int step = 0; step < iterations; step++)
            {
                // Checked before solving, so an oversized population stops the loop; if the
                // initial population already exceeds the cap, no tick runs and it is output
                // untrimmed.
                if (population.Count > maxAgents)
                    break;

                settings.Tick = step;
                settings.MaxRuleSubIterations = maxRuleSubIterations;

                // Each call receives the previous result's population, so the ticks chain; with
                // Iterations 3 the solver runs at Tick 0, 1 and 2 unless the cap is crossed first.
                AgentSolverResult result = solver.Solve(population, settings);
                population = result.Population;

                // When a tick grows the population past the cap, the list is cut to its first
                // maxAgents entries and solving stops; for example a cap of 1000 with 1040 agents
                // keeps entries 0 to 999.
                if (population.Count > maxAgents)
                {
                    population = population.GetRange(0, maxAgents);
                    break;
                }
            }

            GH_Structure<GH_ObjectWrapper> outputTree = BuildAgentInstanceTree(population);
            DA.SetDataTree(0, outputTree);
        }

        /// <summary>
        /// Walks branches in path order and items in branch order, so the population follows input
        /// tree order. Each instance gets its own Clone of the definition, plus a Clone of its
        /// GeoContent or a new empty AgentGeoContent when there is none. Items that do not resolve
        /// are skipped without a message.
        /// </summary>
        private static List<AgentInstance> BuildInitialPopulation(GH_Structure<IGH_Goo> definitionTree)
        {
            List<AgentInstance> population = new List<AgentInstance>();

            if (definitionTree == null)
                return population;

            for (int i = 0; i < definitionTree.PathCount; i++)
            {
                IList<IGH_Goo> branch = definitionTree.Branches[i];
                if (branch == null)
                    continue;

                for (int j = 0; j < branch.Count; j++)
                {
                    AgentDefinition definition = ExtractAgentDefinition(branch[j]);
                    if (definition == null)
                        continue;

                    AgentDefinition defCopy = definition.Clone();
                    AgentGeoContent geoCopy = defCopy.GeoContent != null
                        ? defCopy.GeoContent.Clone()
                        : new AgentGeoContent();

                    population.Add(new AgentInstance(defCopy, geoCopy));
                }
            }

            return population;
        }

        /// <summary>
        /// Every instance goes into the single path {0}, whatever the input layout; a null
        /// population yields an empty tree.
        /// </summary>
        private static GH_Structure<GH_ObjectWrapper> BuildAgentInstanceTree(List<AgentInstance> population)
        {
            GH_Structure<GH_ObjectWrapper> tree = new GH_Structure<GH_ObjectWrapper>();
            GH_Path path = new GH_Path(0);

            if (population == null)
                return tree;

            for (int i = 0; i < population.Count; i++)
            {
                tree.Append(new GH_ObjectWrapper(population[i]), path);
            }

            return tree;
        }

        /// <summary>
        /// Tries the value as an AgentDefinition, then as a GH_ObjectWrapper holding one, then as
        /// goo whose ScriptVariable is one; null or anything else gives null.
        /// </summary>
        private static AgentDefinition ExtractAgentDefinition(object value)
        {
            if (value == null)
                return null;

            AgentDefinition direct = value as AgentDefinition;
            if (direct != null)
                return direct;

            GH_ObjectWrapper wrapper = value as GH_ObjectWrapper;
            if (wrapper != null)
                return wrapper.Value as AgentDefinition;

            IGH_Goo goo = value as IGH_Goo;
            if (goo != null)
                return goo.ScriptVariable() as AgentDefinition;

            return null;
        }

        /// <summary>
        /// Compares names ordinally and ignoring case, and returns the first matching index, or -1
        /// when none matches.
        /// </summary>
        private int FindInputIndex(string inputName)
        {
            for (int i = 0; i < Params.Input.Count; i++)
            {
                if (string.Equals(Params.Input[i].Name, inputName, StringComparison.OrdinalIgnoreCase))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Keeps items that are an AgentContextGeoSet directly or wrapped in a GH_ObjectWrapper, in
        /// input order; other items and nulls are dropped without a message.
        /// </summary>
        private static List<AgentContextGeoSet> CollectContextGeoSets(List<object> rawItems)
        {
            List<AgentContextGeoSet> sets = new List<AgentContextGeoSet>();
            if (rawItems == null)
                return sets;

            for (int i = 0; i < rawItems.Count; i++)
            {
                object item = rawItems[i];
                AgentContextGeoSet set = item as AgentContextGeoSet;
                if (set == null)
                {
                    GH_ObjectWrapper wrapper = item as GH_ObjectWrapper;
                    if (wrapper != null)
                        set = wrapper.Value as AgentContextGeoSet;
                }

                if (set == null)
                    continue;

                sets.Add(set);
            }

            return sets;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.Icon_Solver_ItrSolver; }
        }

        public override Guid ComponentGuid
        {
            get
            {
                // Grasshopper identifies the component in saved files by this value, so changing
                // it detaches existing instances.
                return new Guid("6A6B7B7D-7B9A-4D58-8E1A-6DB1F2E20C31");
            }
        }
    }
}
