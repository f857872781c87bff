/*
 * Holds the state of one agent: a Guid identity, its own copy of the definition, its plane, active
 * and killed flags, carried geo content and a string-keyed blackboard. Every constructor that
 * takes a definition or content stores copies rather than the caller's objects. The copy
 * constructor used by Duplicate keeps the Id, which is how AgentSolver can duplicate a population
 * each step while agents keep their identity.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace AgentPacker
{
    /// <summary>
    /// One running agent: its definition, current plane, carried content and blackboard values.
    /// </summary>
    public class AgentInstance
    {
        #region Constructors

        /// <summary>
        /// Sets up an agent with no definition, no content, the WorldXY plane, the active state and
        /// an empty blackboard.
        /// </summary>
        public AgentInstance()
        {
            this.Id = Guid.NewGuid();
            this.Definition = null;
            this.CurrentPlane = Plane.WorldXY;
            this.IsActive = true;
            this.LocalGeoContent = null;
            this.Blackboard = new Dictionary<string, object>();
            this.IsKilled = false;
        }

        /// <summary>
        /// Creates a new Guid and stores clones of the definition and content, so agents built from
        /// the same inputs never share those objects.
        /// </summary>
        public AgentInstance(AgentDefinition definition, Plane currentPlane, AgentGeoContent localGeoContent)
        {
            this.Id = Guid.NewGuid();
            this.Definition = definition != null ? definition.Clone() : null;
            this.CurrentPlane = currentPlane;
            this.IsActive = true;
            this.LocalGeoContent = DuplicateGeoContent(localGeoContent);
            this.Blackboard = new Dictionary<string, object>();
            this.IsKilled = false;
        }

        public AgentInstance(AgentDefinition definition, AgentGeoContent localGeoContent)
            : this(definition, Plane.WorldXY, localGeoContent)
        {
        }

        /// <summary>
        /// Keeps the supplied Id instead of creating a new one. The blackboard still starts empty.
        /// </summary>
        public AgentInstance(Guid id, AgentDefinition definition, Plane currentPlane, bool isActive, AgentGeoContent localGeoContent)
        {
            this.Id = id;
            this.Definition = definition != null ? definition.Clone() : null;
            this.CurrentPlane = currentPlane;
            this.IsActive = isActive;
            this.LocalGeoContent = DuplicateGeoContent(localGeoContent);
            this.Blackboard = new Dictionary<string, object>();
            this.IsKilled = false;
        }

        /// <summary>
        /// The blackboard is copied into a new dictionary, so adding or removing keys on the copy
        /// does not affect the source. The values themselves are the same object references.
        /// </summary>
        public AgentInstance(AgentInstance source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            this.Id = source.Id;
            this.Definition = source.Definition != null ? source.Definition.Clone() : null;
            this.CurrentPlane = source.CurrentPlane;
            this.IsActive = source.IsActive;
            this.LocalGeoContent = DuplicateGeoContent(source.LocalGeoContent);
            this.Blackboard = new Dictionary<string, object>(source.Blackboard);
            this.IsKilled = source.IsKilled;
        }

        #endregion

        #region Properties and state

        public Guid Id { get; set; }

        public AgentDefinition Definition { get; set; }

        public Plane CurrentPlane { get; set; }

        public bool IsActive { get; set; }

        public AgentGeoContent LocalGeoContent { get; set; }

        /// <summary>
        /// Get-only, so the dictionary reference never changes. Only its contents are edited, for
        /// example by ClearBlackboard.
        /// </summary>
        public Dictionary<string, object> Blackboard { get; }

        public bool IsKilled { get; set; }

        #endregion

        #region Public methods

        public AgentInstance Duplicate()
        {
            return new AgentInstance(this);
        }

        public void ClearBlackboard()
        {
            this.Blackboard.Clear();
        }

        public override string ToString()
        {
            string name = this.Definition != null ? this.Definition.AgentName : "No Definition";
            return "AgentInstance: " + name + " | " + this.Id.ToString() + " | Active: " + this.IsActive.ToString();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns null when there is no content, and otherwise the content's Duplicate cast to
        /// AgentGeoContent.
        /// </summary>
        private static AgentGeoContent DuplicateGeoContent(AgentGeoContent source)
        {
            if (source == null)
            {
                return null;
            }

            return (AgentGeoContent)source.Duplicate();
        }

        #endregion
    }
}
