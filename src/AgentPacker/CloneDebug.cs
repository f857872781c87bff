/*
 * Builds small agent objects, copies each one through Clone or Duplicate, changes the copy, and
 * writes original and copy values side by side into a string log. Comparing the two shows whether
 * a copy is independent of its source. RunAll runs four checks in a fixed order into one shared
 * list. DebugGHC is a hidden Grasshopper component with no inputs that outputs that list.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace AgentPacker
{
    public static class CloneDebug
    {
        /// <summary>
        /// Each check appends a header line followed by indented lines. The log order is
        /// definition, geometry item, geometry content, then instance.
        /// </summary>
        public static List<string> RunAll()
        {
            List<string> log = new List<string>();

            CheckAgentDefinitionClone(log);
            CheckAgentGeoItemClone(log);
            CheckAgentGeoContentClone(log);
            CheckAgentInstanceClone(log);

            return log;
        }

        public static void CheckAgentDefinitionClone(List<string> log)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The gene is built from fixed strings and an empty parameter dictionary, just so the
            // definition has one gene to carry through Clone.
            AgentGeneInstruction gene = new AgentGeneInstruction(
                "Transform",
                "ReadKey",
                "WriteKey",
                "SourceTag",
                "TargetTag",
                parameters
            );

            AgentDefinition original = new AgentDefinition("Original");
            original.AddGene(gene);

            AgentDefinition clone = original.Clone();
            // The clone is renamed after copying, so the original's name in the log shows whether
            // the name is shared.
            clone.AgentName = "Clone";

            Add(log, "AgentDefinition");
            Add(log, "  Original Name: " + original.AgentName);
            Add(log, "  Clone Name: " + clone.AgentName);
            Add(log, "  Same Reference: " + ReferenceEquals(original, clone));
        }

        public static void CheckAgentGeoItemClone(List<string> log)
        {
            LineCurve curve = new LineCurve(new Point3d(1, 2, 3), new Point3d(4, 5, 6));
            AgentGeoItem original = new AgentGeoItem("tagA", curve);

            // If Duplicate does not return an AgentGeoItem, the cast yields null and the log
            // prints "null" instead of a tag.
            AgentGeoItem clone = original.Duplicate() as AgentGeoItem;
            if (clone != null)
                clone.Tag = "tagB";

            Add(log, "AgentGeoItem");
            Add(log, "  Original Tag: " + original.Tag);
            Add(log, "  Clone Tag: " + (clone != null ? clone.Tag : "null"));
            Add(log, "  Same Reference: " + ReferenceEquals(original, clone));
        }

        public static void CheckAgentGeoContentClone(List<string> log)
        {
            AgentGeoItem item1 = new AgentGeoItem("tag1", new Point(new Point3d(0, 0, 0)));
            AgentGeoItem item2 = new AgentGeoItem("tag2", new Point(new Point3d(1, 1, 1)));

            AgentGeoContent original = new AgentGeoContent(new List<AgentGeoItem> { item1, item2 });
            AgentGeoContent clone = original.Duplicate() as AgentGeoContent;

            // The guard avoids an exception when the copy is null or has no items.
            if (clone != null && clone.Items != null && clone.Items.Count > 0)
                clone.Items[0].Tag = "changed";

            Add(log, "AgentGeoContent");
            Add(log, "  Original Count: " + (original.Items != null ? original.Items.Count.ToString() : "null"));
            Add(log, "  Clone Count: " + (clone != null && clone.Items != null ? clone.Items.Count.ToString() : "null"));
            Add(log, "  Same Reference: " + ReferenceEquals(original, clone));
        }

        public static void CheckAgentInstanceClone(List<string> log)
        {
            AgentDefinition definition = new AgentDefinition("AgentA");
            AgentGeoItem geoItem = new AgentGeoItem("geo", new Point(new Point3d(5, 5, 5)));
            AgentGeoContent geo = new AgentGeoContent(new List<AgentGeoItem> { geoItem });

            AgentInstance original = new AgentInstance(definition, Plane.WorldXY, geo);
            AgentInstance clone = original.Duplicate();
            // Only the clone is changed here. The lines that follow compare IsActive and
            // Blackboard counts, then report whether Definition and LocalGeoContent are the same
            // object in both; True means the two share it.
            clone.IsActive = false;
            clone.Blackboard["key"] = "value";

            Add(log, "AgentInstance");
            Add(log, "  Original Active: " + original.IsActive);
            Add(log, "  Clone Active: " + clone.IsActive);
            Add(log, "  Original Blackboard Count: " + original.Blackboard.Count);
            Add(log, "  Clone Blackboard Count: " + clone.Blackboard.Count);
            Add(log, "  Same Definition Reference: " + ReferenceEquals(original.Definition, clone.Definition));
            Add(log, "  Same GeoContent Reference: " + ReferenceEquals(original.LocalGeoContent, clone.LocalGeoContent));
        }

        /// <summary>
        /// A null log makes every check run without recording anything.
        /// </summary>
        private static void Add(List<string> log, string text)
        {
            if (log != null)
                log.Add(text);
        }
    }

    public class DebugGHC : GH_Component
    {
        public DebugGHC()
            : base(
                "Clone Debug",
                "CloneDebug",
                "Runs clone validation checks.",
                "Agent Packer",
                "Temp Debug")
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("9B3C6D0A-2F63-4B6F-8F7A-1D4A0A9E5B31"); }
        }

        /// <summary>
        /// With no inputs the component produces the same log on every solution.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Log", "L", "Clone debug output.", GH_ParamAccess.list);
        }

        public override GH_Exposure Exposure
        {
            // Hidden exposure keeps the component off the toolbar panels.
            get { return GH_Exposure.hidden; }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<string> log = CloneDebug.RunAll();

            if (log != null)
                DA.SetDataList(0, log);
        }
    }
}
