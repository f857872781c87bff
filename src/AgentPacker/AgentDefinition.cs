using System;
using System.Collections.Generic;
using System.Drawing;

namespace AgentPacker
{
    /// <summary>
    /// Immutable agent template.
    ///
    /// Holds:
    /// - template geometry copied into each AgentInstance at SetUp
    /// - DNA consisting of generic gene instructions
    ///
    /// This class is a DATA CONTAINER, not a behavioral prototype.
    /// It must NOT contain:
    /// - Catch / Pick / Eject behavior
    /// - Own lifespan
    /// - Own identity
    /// - Force / mass / velocity incoming-payload semantics
    /// </summary>
    public class AgentDefinition
    {
        private readonly List<AgentGeneInstruction> _dna;

        public string AgentName { get; set; }

        /// <summary>
        /// Agent-level embedded geometry content.
        /// The actual dodecahedron/sphere/etc template is stored here
        /// and copied into each AgentInstance.LocalGeoContent at SetUp.
        /// </summary>
        public AgentGeoContent GeoContent { get; private set; }

        /// <summary>
        /// Generic gene instruction DNA.
        /// The AgentDefinition stores one-time rule instructions.
        /// Ordering is preserved as provided.
        /// </summary>
        public IReadOnlyList<AgentGeneInstruction> DNA
        {
            // This is the live list, not a copy, so genes added later show through it; GetGenes
            // returns a snapshot.
            get { return _dna; }
        }

        /// <summary>
        /// Debug display settings of a recipe definition.
        /// </summary>
        public Color DebugColour { get; private set; }

        public double DebugWeight { get; private set; }

        public bool IsPlayable { get; private set; }

        public AgentDefinition()
        {
            AgentName = string.Empty;
            GeoContent = null;

            _dna = new List<AgentGeneInstruction>();
        }

        public AgentDefinition(string agentName)
        {
            // The name is stored as given, null included; ToString treats null and blank alike.
            AgentName = agentName;
            GeoContent = null;

            _dna = new List<AgentGeneInstruction>();
        }

        public AgentDefinition(
            string agentName,
            IEnumerable<AgentGeneInstruction> dna)
        {
            AgentName = agentName;
            GeoContent = null;

            // Copied so later changes to the caller's sequence do not reach the DNA. Null entries
            // are kept here, unlike in AddGenes.
            _dna = dna != null
                ? new List<AgentGeneInstruction>(dna)
                : new List<AgentGeneInstruction>();
        }

        public AgentDefinition(
            string agentName,
            AgentGeoContent geoContent,
            IEnumerable<AgentGeneInstruction> dna)
        {
            AgentName = agentName ?? string.Empty;
            // Duplicated so the definition never shares items with the caller's content; null
            // stays null.
            GeoContent = DuplicateGeoContent(geoContent);

            _dna = dna != null
                ? new List<AgentGeneInstruction>(dna)
                : new List<AgentGeneInstruction>();
        }

        /// <summary>
        /// Builds the DNA from an Agent DNA recipe, one instruction per line.
        /// </summary>
        public AgentDefinition(
            string recipe,
            string agentName,
            Color debugColour,
            double debugWeight,
            bool isPlayable)
        {
            AgentName = agentName ?? string.Empty;
            GeoContent = null;
            DebugColour = debugColour;
            DebugWeight = debugWeight;
            IsPlayable = isPlayable;

            // Parse throws ArgumentException for a blank recipe, a malformed line or a missing
            // [Start], so construction fails with it.
            _dna = AgentRecipeParser.Parse(recipe);
        }

        public void SetGeoContent(AgentGeoContent geoContent)
        {
            GeoContent = DuplicateGeoContent(geoContent);
        }

        public void AddGene(AgentGeneInstruction gene)
        {
            // A null gene throws here, while AddGenes skips nulls and treats a null sequence as
            // nothing to add.
            if (gene == null)
                throw new ArgumentNullException(nameof(gene));

            _dna.Add(gene);
        }

        public void AddGenes(IEnumerable<AgentGeneInstruction> genes)
        {
            if (genes == null)
                return;

            foreach (AgentGeneInstruction gene in genes)
            {
                if (gene != null)
                    _dna.Add(gene);
            }
        }

        public void ClearGenes()
        {
            _dna.Clear();
        }

        public List<AgentGeneInstruction> GetGenes()
        {
            return new List<AgentGeneInstruction>(_dna);
        }

        public AgentDefinition Clone()
        {
            // The constructor duplicates GeoContent again and copies the DNA list, but the gene
            // objects are shared. The debug settings are not constructor arguments, so the
            // initializer copies them.
            return new AgentDefinition(
                AgentName,
                GeoContent,
                _dna)
            {
                DebugColour = DebugColour,
                DebugWeight = DebugWeight,
                IsPlayable = IsPlayable
            };
        }

        private static AgentGeoContent DuplicateGeoContent(AgentGeoContent source)
        {
            if (source == null)
                return null;

            return source.Duplicate() as AgentGeoContent;
        }

        public override string ToString()
        {
            string name = string.IsNullOrWhiteSpace(AgentName)
                ? "AgentDefinition"
                : "AgentDefinition: " + AgentName;

            int geoCount = (GeoContent != null && GeoContent.Items != null)
                ? GeoContent.Items.Count
                : 0;

            return name
                + " | DNA: "
                + _dna.Count.ToString()
                + " gene(s) | Geo: "
                + geoCount.ToString()
                + " item(s)";
        }
    }
}
