/*
 * Pairs a key with its own copy of an AgentGeoContent, copying on construction and again on
 * Duplicate. IsValid requires a non-blank key and content with a non-null item list.
 */
namespace AgentPacker
{
    public class AgentContextGeoSet
    {
        public string Key { get; private set; }
        public AgentGeoContent Content { get; private set; }

        public bool IsValid
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Key) &&
                       Content != null &&
                       Content.Items != null;
            }
        }

        public AgentContextGeoSet(string key, AgentGeoContent content)
        {
            Key = key ?? string.Empty;
            Content = DuplicateContent(content);
        }

        /// <summary>
        /// Lets Duplicate hand over content it has already copied, so the same geometry is not
        /// copied twice.
        /// </summary>
        private AgentContextGeoSet(string key, AgentGeoContent content, bool alreadyDuplicated)
        {
            Key = key ?? string.Empty;
            Content = alreadyDuplicated ? content : DuplicateContent(content);
        }

        public AgentContextGeoSet Duplicate()
        {
            return new AgentContextGeoSet(Key, DuplicateContent(Content), true);
        }

        public override string ToString()
        {
            int count = 0;

            if (Content != null && Content.Items != null)
                count = Content.Items.Count;

            if (string.IsNullOrWhiteSpace(Key))
                return "ContextGeoSet <empty key> (" + count.ToString() + " items)";

            return "ContextGeoSet '" + Key + "' (" + count.ToString() + " items)";
        }

        private static AgentGeoContent DuplicateContent(AgentGeoContent content)
        {
            if (content == null)
                return null;

            AgentGeoContent duplicated = content.Duplicate() as AgentGeoContent;
            if (duplicated != null)
                return duplicated;

            // When Duplicate does not yield an AgentGeoContent, the original reference is kept and
            // shared rather than dropping the content.
            return content;
        }
    }
}
