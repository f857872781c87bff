using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;

namespace AgentPacker
{
    /// <summary>
    /// Custom data goo storing a custom Dictionary<string, List<IGH_Goo>>.
    /// This shields the dictionary containment directly within a Grasshopper parameter wire.
    /// </summary>
    public class AgentContent : GH_Goo<Dictionary<string, List<IGH_Goo>>>
    {
        // 1. Parameterless Constructor
        public AgentContent() : base(new Dictionary<string, List<IGH_Goo>>(StringComparer.Ordinal)) { }

        // 2. Parameter-Taking Constructor
        public AgentContent(Dictionary<string, List<IGH_Goo>> dict) : base(dict ?? new Dictionary<string, List<IGH_Goo>>(StringComparer.Ordinal)) { }

        // 3. IsValid override
        public override bool IsValid
        {
            get
            {
                return Value != null;
            }
        }

        // 4. TypeName override
        public override string TypeName
        {
            get
            {
                return "Data Dictionary";
            }
        }

        // 5. TypeDescription override
        public override string TypeDescription
        {
            get
            {
                return "A custom dictionary storing generic GH data";
            }
        }

        // 6. Duplicate override
        public override IGH_Goo Duplicate()
        {
            Dictionary<string, List<IGH_Goo>> dup = new Dictionary<string, List<IGH_Goo>>(StringComparer.Ordinal);
            if (Value != null)
            {
                foreach (KeyValuePair<string, List<IGH_Goo>> kvp in Value)
                {
                    string key = kvp.Key;
                    List<IGH_Goo> source = kvp.Value ?? new List<IGH_Goo>();
                    List<IGH_Goo> dupList = new List<IGH_Goo>(source.Count);

                    foreach (IGH_Goo item in source)
                    {
                        if (item != null)
                        {
                            IGH_Goo validItem = item;
                            try
                            {
                                IGH_Goo cloned = validItem.Duplicate();
                                dupList.Add(cloned ?? validItem);
                            }
                            catch
                            {
                                dupList.Add(validItem);
                            }
                        }
                        else
                        {
                            dupList.Add(item);
                        }
                    }
                    dup[key] = dupList;
                }
            }
            return new AgentContent(dup);
        }

        // 7. ToString override
        public override string ToString()
        {
            int count = Value != null ? Value.Count : 0;
            return string.Format("Data Dictionary ({0} keys)", count);
        }

        // 8. CastTo override
        public override bool CastTo<Q>(ref Q target)
        {
            target = default(Q);
            return false;
        }

        // 9. CastFrom override
        public override bool CastFrom(object source)
        {
            return false;
        }
    }
}
