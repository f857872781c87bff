/*
 * Wraps component inputs and outputs so that three agent components can share one set of static
 * helpers in AgentComponentInputs. Those helpers register the agent parameter, read the optional
 * "Active" boolean list by its name, and reduce two input counts to the number of pairs that can
 * be matched. IterateComponent keeps its own copy of the previous population between solutions. It
 * also reads a positive integer straight from an input's data and reports, as a remark, how many
 * goal planes lie inside their region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace AgentPacker.UI
{
    public sealed partial class CreateAgentsComponent
    {
        #region Input helpers

        private bool[] ReadActiveFlags(IGH_DataAccess da)
        {
            return AgentComponentInputs.ReadActiveFlags(this, da);
        }

        private int CountMatchedInputs(int countA, int countB, string nameA, string nameB)
        {
            return AgentComponentInputs.CountMatchedInputs(this, countA, countB, nameA, nameB);
        }

        /// <summary>
        /// Cycles through the flags by index modulo their length, so a short list repeats as a
        /// pattern. For example, with flags {true, false}, index 3 gives 3 % 2 = 1, which is false.
        /// A null or empty array gives the fallback for every index.
        /// </summary>
        private static bool GetValueByPatternOrDefault(bool[] flags, int index, bool fallback)
        {
            return flags == null || flags.Length == 0 ? fallback : flags[index % flags.Length];
        }

        #endregion
    }

    public sealed partial class ApplyTransformComponent
    {
        #region Fields

        private AgentInstance _agent;
        private List<PlaneGoal> goals;

        #endregion

        #region Input helpers

        private static void RegisterAgentInput(GH_InputParamManager pManager)
        {
            AgentComponentInputs.RegisterAgentInput(pManager);
        }

        private static void RegisterAgentOutput(GH_OutputParamManager pManager)
        {
            AgentComponentInputs.RegisterAgentOutput(pManager);
        }

        private static void RegisterPlaneInput(GH_InputParamManager pManager, string name, string nickname, string description)
        {
            // Optional, so the component still solves when nothing is wired to this plane list.
            pManager[pManager.AddPlaneParameter(name, nickname, description, GH_ParamAccess.list)].Optional = true;
        }

        #endregion
    }

    public sealed partial class IterateComponent
    {
        #region Fields

        private AgentInstance _agent;
        private List<PlaneGoal> goals;
        private List<AgentInstance> _previousPopulation;

        #endregion

        #region Input helpers

        private static void RegisterAgentInput(GH_InputParamManager pManager)
        {
            AgentComponentInputs.RegisterAgentInput(pManager);
        }

        private static void RegisterAgentOutput(GH_OutputParamManager pManager)
        {
            AgentComponentInputs.RegisterAgentOutput(pManager);
        }

        private bool[] ReadActiveFlags(IGH_DataAccess da)
        {
            return AgentComponentInputs.ReadActiveFlags(this, da);
        }

        private int CountMatchedInputs(int countA, int countB, string nameA, string nameB)
        {
            return AgentComponentInputs.CountMatchedInputs(this, countA, countB, nameA, nameB);
        }

        /// <summary>
        /// The first integer in the input's data, at least 1.
        /// </summary>
        private int GetPositiveIntInput(int index)
        {
            // AllData(true) flattens every branch and skips nulls, and only GH_Integer goo counts.
            // Reading VolatileData directly sees the whole input tree, not just the current
            // iteration's item. Empty input gives 1, and zero or negative values are raised to 1,
            // so -3 becomes 1.
            GH_Integer first = this.Params.Input[index].VolatileData.AllData(true).OfType<GH_Integer>().FirstOrDefault();
            return first == null ? 1 : Math.Max(1, first.Value);
        }

        #endregion

        #region Output helpers

        private List<AgentInstance> ReadPreviousPopulation()
        {
            // This is the stored list itself, and it is null until WritePreviousPopulation has run
            // once.
            return this._previousPopulation;
        }

        private void WritePreviousPopulation(List<AgentInstance> population)
        {
            // A new list, so later adds or removes on the caller's list leave the stored
            // population unchanged; the AgentInstance objects themselves are shared, not copied.
            this._previousPopulation = new List<AgentInstance>(population);
        }

        private void PresentValidatedPlaneOutput(IGH_DataAccess da, List<PlaneGoal> goals)
        {
            // For example, with three goals of which two report IsInside, the remark reads "2 of 3
            // goal plane(s) lie inside their region."
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Remark,
                goals.Count(g => g.IsInside) + " of " + goals.Count + " goal plane(s) lie inside their region.");
        }

        #endregion
    }

    /// <summary>
    /// Input and output bodies that the agent components share.
    /// </summary>
    internal static class AgentComponentInputs
    {
        public static void RegisterAgentInput(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new AgentInstanceParameter(), "Agent", "Agent", "AgentInstance to work on.", GH_ParamAccess.item);
        }

        public static void RegisterAgentOutput(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new AgentInstanceParameter(), "Agents", "Agents", "Resulting AgentInstance objects.", GH_ParamAccess.list);
        }

        /// <summary>
        /// The booleans of the input named "Active"; none when the component has no such input.
        /// </summary>
        public static bool[] ReadActiveFlags(GH_Component component, IGH_DataAccess da)
        {
            List<bool> flags = new List<bool>();
            // Matched by name regardless of case. A component without such an input gets -1 here
            // and so returns an empty array.
            int index = component.Params.Input.FindIndex(p => string.Equals(p.Name, "Active", StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
                da.GetDataList(index, flags);

            return flags.ToArray();
        }

        /// <summary>
        /// The shorter of two input counts, with a warning naming both inputs when they differ.
        /// </summary>
        public static int CountMatchedInputs(GH_Component component, int countA, int countB, string nameA, string nameB)
        {
            // Equal counts pass silently. With counts 5 and 3, the warning says only the first 3
            // are matched and 3 is returned; a count of 0 on either side yields 0.
            if (countA != countB)
            {
                component.AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Warning,
                    "Inputs '" + nameA + "' (" + countA + ") and '" + nameB + "' (" + countB + ") differ in length; only the first " + Math.Min(countA, countB) + " are matched.");
            }

            return Math.Min(countA, countB);
        }
    }
}
