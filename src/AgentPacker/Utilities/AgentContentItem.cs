/*
 * Carries one key of an AgentContent dictionary together with its value list and a classification.
 * The IsGeometry and IsNumeric flags are read straight from ContentKind.
 */
using System.Collections.Generic;
using Grasshopper.Kernel.Types;

namespace AgentPacker
{
    /// <summary>
    /// One tag entry of an AgentContent dictionary together with its classified kind.
    /// </summary>
    public class AgentContentItem
    {
        public string Key { get; set; }
        public List<IGH_Goo> Values { get; set; }
        public AgentContentKind ContentKind { get; set; }

        public bool IsGeometry
        {
            get { return ContentKind == AgentContentKind.Geometry; }
        }

        public bool IsNumeric
        {
            get { return ContentKind == AgentContentKind.Numeric; }
        }

        public AgentContentItem()
        {
            Key = string.Empty;
            Values = new List<IGH_Goo>();
            // New items start as Unknown until a kind is assigned.
            ContentKind = AgentContentKind.Unknown;
        }

        public AgentContentItem(
            string key,
            List<IGH_Goo> values,
            AgentContentKind contentKind)
        {
            Key = key ?? string.Empty;
            // ToString reads Values.Count, so a null list is replaced with an empty one here.
            Values = values ?? new List<IGH_Goo>();
            ContentKind = contentKind;
        }

        public override string ToString()
        {
            return "AgentContentItem: "
                + Key
                + " ("
                + Values.Count.ToString()
                + " values, "
                + ContentKind.ToString()
                + ")";
        }
    }
}
