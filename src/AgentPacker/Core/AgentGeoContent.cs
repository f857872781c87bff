using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace AgentPacker
{
    /// <summary>
    /// A Grasshopper-compatible list of tagged geometry items.
    /// This is intentionally not derived from GH_Structure<T>, so it can be passed as a plain Goo container.
    /// </summary>
    public class AgentGeoContent : GH_Goo<List<AgentGeoItem>>
    {
        #region Constructors

        public AgentGeoContent()
            : base(new List<AgentGeoItem>())
        {
        }

        public AgentGeoContent(IEnumerable<AgentGeoItem> items)
            : base(CloneItems(items))
        {
        }

        public AgentGeoContent(AgentGeoContent other)
            : base(other == null ? new List<AgentGeoItem>() : CloneItems(other.Items))
        {
        }

        #endregion

        #region Properties and state

        public List<AgentGeoItem> Items
        {
            get { return this.Value ?? new List<AgentGeoItem>(); }
        }

        public int Count
        {
            get { return this.Items.Count; }
        }

        public override bool IsValid
        {
            get { return this.Value != null; }
        }

        public override string TypeName
        {
            get { return "Agent Geo Content"; }
        }

        public override string TypeDescription
        {
            get { return "A list of topologically organized, tagged geometry items with local packing extents."; }
        }

        #endregion

        #region GH_Goo overrides

        public override IGH_Goo Duplicate()
        {
            return new AgentGeoContent(this);
        }

        public override string ToString()
        {
            return this.TypeName + ": " + this.Items.Count.ToString() + " item(s)";
        }

        public override object ScriptVariable()
        {
            return this.Items;
        }

        public virtual bool CastTo<Q>(ref Q target)
        {
            var q = typeof(Q);
            var self = typeof(AgentGeoContent);
            if (q.IsAssignableFrom(self))
            {
                object boxedSelf = this;
                target = (Q)boxedSelf;
                return true;
            }

            if (q.IsAssignableFrom(typeof(List<AgentGeoItem>)))
            {
                object boxedItems = this.Items;
                target = (Q)boxedItems;
                return true;
            }

            return false;
        }

        #endregion

        #region Useful helpers

        public bool Contains(string tag)
        {
            if (string.IsNullOrWhiteSpace(tag))
            {
                return false;
            }

            return this.Items.Any(x => x != null && x.Tag == tag);
        }

        public IEnumerable<AgentGeoItem> GetByTag(string tag)
        {
            if (string.IsNullOrWhiteSpace(tag))
            {
                return Enumerable.Empty<AgentGeoItem>();
            }

            return this.Items.Where(x => x != null && x.Tag == tag);
        }

        public AgentGeoContent Clone()
        {
            return new AgentGeoContent(this);
        }

        #endregion

        #region Private methods

        private static List<AgentGeoItem> CloneItems(IEnumerable<AgentGeoItem> items)
        {
            if (items == null)
            {
                return new List<AgentGeoItem>();
            }

            return items.Where(x => x != null)
                        .Select(x => x.Clone())
                        .ToList();
        }

        #endregion
    }
}
