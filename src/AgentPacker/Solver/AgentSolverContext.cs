/*
 * Carries the shared state of one solver sub-iteration: the live population list, the tick and
 * sub-iteration numbers, the Random instance, a collection list for spawned agents, and named
 * context geometry that queries read. AgentSolver creates one context per sub-iteration, merges
 * the configured context sets into it, and collects the spawned agents once every agent has run.
 * Context keys are compared without regard to case, and content with the same key is merged by
 * appending duplicated items.
 */
using System;
using System.Collections.Generic;

namespace AgentPacker
{
    /// <summary>
    /// Per sub-iteration solver state: population, tick, random source, spawned agents and shared context content.
    /// </summary>
    public class AgentSolverContext
    {
        #region Fields

        private readonly List<AgentInstance> _population;
        private readonly List<AgentInstance> _spawnedAgents;
        /// <summary>
        /// The comparer ignores case, so "World" and "world" name the same context set.
        /// </summary>
        private readonly Dictionary<string, AgentGeoContent> _contextGeoContentSets =
            new Dictionary<string, AgentGeoContent>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Constructor

        public AgentSolverContext(List<AgentInstance> population, int tick, int subIteration, Random random)
        {
            // The context stores the solver's own list rather than a copy, so removals made by the
            // solver show up through Population.
            this._population = population ?? new List<AgentInstance>();
            this._spawnedAgents = new List<AgentInstance>();
            this.Tick = tick;
            this.SubIteration = subIteration;
            this.Random = random ?? new Random();
        }

        #endregion

        #region Properties and state

        public IReadOnlyList<AgentInstance> Population
        {
            get { return this._population; }
        }

        public int Tick { get; private set; }

        public int SubIteration { get; private set; }

        public Random Random { get; private set; }

        public IReadOnlyDictionary<string, AgentGeoContent> ContextGeoContentSets
        {
            get { return this._contextGeoContentSets; }
        }

        #endregion

        #region Public methods

        public void AddSpawnedAgent(AgentInstance agent)
        {
            if (agent == null)
            {
                return;
            }

            this._spawnedAgents.Add(agent);
        }

        /// <summary>
        /// Returns the internal list itself, so callers that change it change the context's record
        /// of spawned agents.
        /// </summary>
        public List<AgentInstance> GetSpawnedAgents()
        {
            return this._spawnedAgents;
        }

        public bool TryGetContextGeoContent(string key, out AgentGeoContent content)
        {
            content = null;
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            // Returns true only when the key exists and holds non-null content.
            return this._contextGeoContentSets.TryGetValue(key, out content) && content != null;
        }

        public void AddOrMergeContextGeoSet(AgentContextGeoSet contextSet)
        {
            if (contextSet == null || !contextSet.IsValid)
            {
                return;
            }

            this.AddOrMergeContextGeoContent(contextSet.Key, contextSet.Content);
        }

        /// <summary>
        /// The first content stored under a key is kept as a duplicate. Later content with the same
        /// key has its duplicated items appended. For example, two sets named "ctx" with 2 and 3
        /// items give one entry holding 5 items.
        /// </summary>
        public void AddOrMergeContextGeoContent(string key, AgentGeoContent content)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }

            if (content == null || content.Items == null)
            {
                return;
            }

            AgentGeoContent duplicate = DuplicateContent(content);
            if (duplicate == null || duplicate.Items == null)
            {
                return;
            }

            AgentGeoContent existing;
            if (!this._contextGeoContentSets.TryGetValue(key, out existing) || existing == null || existing.Items == null)
            {
                this._contextGeoContentSets[key] = duplicate;
                return;
            }

            foreach (AgentGeoItem item in duplicate.Items)
            {
                if (item != null)
                {
                    existing.Items.Add(item);
                }
            }
        }

        public void AddOrMergeContextGeoSets(IEnumerable<AgentContextGeoSet> contextSets)
        {
            if (contextSets == null)
            {
                return;
            }

            foreach (AgentContextGeoSet contextSet in contextSets)
            {
                this.AddOrMergeContextGeoSet(contextSet);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// If Duplicate does not return an AgentGeoContent, the original object is returned instead
        /// of null.
        /// </summary>
        private static AgentGeoContent DuplicateContent(AgentGeoContent content)
        {
            if (content == null)
            {
                return null;
            }

            AgentGeoContent duplicate = content.Duplicate() as AgentGeoContent;
            return duplicate ?? content;
        }

        #endregion
    }
}
