/*
 * Wraps a string-keyed dictionary of Grasshopper goo lists as a single goo value, so the whole map
 * travels through one parameter wire. Both constructors guarantee a non-null dictionary. Duplicate
 * builds a fresh dictionary with fresh lists and clones each item where the item allows it. Casts
 * into and out of the wrapper are refused in both directions, so it only passes between parameters
 * that accept this exact type.
 */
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
        public AgentContent() : base(new Dictionary<string, List<IGH_Goo>>(StringComparer.Ordinal)) { }

        /// <summary>
        /// The given dictionary is stored as is, not copied, so later edits by the caller show
        /// through and the caller's key comparer stays in effect; only null is replaced by an empty
        /// ordinal map.
        /// </summary>
        public AgentContent(Dictionary<string, List<IGH_Goo>> dict) : base(dict ?? new Dictionary<string, List<IGH_Goo>>(StringComparer.Ordinal)) { }

        public override bool IsValid
        {
            get
            {
                return Value != null;
            }
        }

        public override string TypeName
        {
            get
            {
                return "Data Dictionary";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "A custom dictionary storing generic GH data";
            }
        }

        public override IGH_Goo Duplicate()
        {
            Dictionary<string, List<IGH_Goo>> dup = new Dictionary<string, List<IGH_Goo>>(StringComparer.Ordinal);
            if (Value != null)
            {
                foreach (KeyValuePair<string, List<IGH_Goo>> kvp in Value)
                {
                    string key = kvp.Key;
                    // A null list under a key becomes an empty list in the copy, so the duplicate
                    // holds no null lists.
                    List<IGH_Goo> source = kvp.Value ?? new List<IGH_Goo>();
                    List<IGH_Goo> dupList = new List<IGH_Goo>(source.Count);

                    foreach (IGH_Goo item in source)
                    {
                        if (item != null)
                        {
                            try
                            {
                                IGH_Goo cloned = item.Duplicate();
                                // An item whose Duplicate returns null or throws is kept by
                                // reference, so that item is shared between the original and the
                                // copy.
                                dupList.Add(cloned ?? item);
                            }
                            catch
                            {
                                dupList.Add(item);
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

        public override string ToString()
        {
            int count = Value != null ? Value.Count : 0;
            return string.Format("Data Dictionary ({0} keys)", count);
        }

        public override bool CastTo<Q>(ref Q target)
        {
            target = default(Q);
            return false;
        }

        public override bool CastFrom(object source)
        {
            return false;
        }
    }
}
