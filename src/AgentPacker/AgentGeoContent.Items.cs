using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace AgentPacker
{
    /// <summary>
    /// A Grasshopper-compatible list of tagged geometry items.
    /// This is intentionally not derived from GH_Structure<T>, so it can be passed as a plain Goo container.
    /// </summary>
    public partial class AgentGeoContent
    {
        #region Constructors

        /// <summary>
        /// Items are copied with Clone, not DuplicateGeometry as elsewhere. Nulls are dropped, and
        /// a null source gives empty content.
        /// </summary>
        public AgentGeoContent(AgentGeoContent other)
            : base(other == null ? new List<AgentGeoItem>() : CloneItems(other.Items))
        {
        }

        #endregion

        #region Properties and state

        public int Count
        {
            get { return this.Items.Count; }
        }

        #endregion

        #region Useful helpers

        public bool Contains(string tag)
        {
            // A blank tag matches nothing. The match is exact and case-sensitive, unlike
            // RemoveByTag.
            if (string.IsNullOrWhiteSpace(tag))
            {
                return false;
            }

            return this.Items.Any(x => x != null && x.Tag == tag);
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
