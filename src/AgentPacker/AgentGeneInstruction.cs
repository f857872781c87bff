/*
 * Holds one rule of an agent's DNA: a key naming the rule, tag and key slots for its targets, and
 * a free-form parameter map. Three protocol settings (the rule group, the sub-iteration flag and
 * the trigger condition) live both in typed properties and in the map. Each getter prefers a
 * non-blank or true property and otherwise reads the map, and each setter writes both. The full
 * constructor copies the given map and seeds the typed properties from it, while the parameterless
 * one leaves everything empty.
 */
namespace AgentPacker
{
    using System;
    using System.Collections.Generic;

    using Rhino.Geometry;

    /// <summary>
    /// Base class for all generic gene instructions.
    ///
    /// A gene instruction describes a rule that can be applied by the runtime agent.
    /// Derived classes may contain typed fields for common rule parameters,
    /// while the Parameters dictionary remains available for extensibility.
    /// </summary>
    public class AgentGeneInstruction
    {
        /// <summary>
        /// These constants hold their own names as values. The lookups below use other spellings,
        /// such as triggerCondition, which still match a key stored under this name through the
        /// case-insensitive fallback in TryGetParameterValue.
        /// </summary>
        public const string AffectedTag = "AffectedTag";
        public const string TriggerCondition = "TriggerCondition";

        public string Key { get; set; }
        public string TargetTag { get; set; }
        public string CenterKey { get; set; }
        public string InputKey { get; set; }
        public string OutputKey { get; set; }

        public string RuleGroup { get; set; }
        public bool RequiresSubIteration { get; set; }
        public string TriggerConditionExpression { get; set; }

        public Dictionary<string, object> Parameters { get; set; }

        public AgentGeneInstruction()
        {
            Key = string.Empty;
            TargetTag = string.Empty;
            CenterKey = string.Empty;
            InputKey = string.Empty;
            OutputKey = string.Empty;

            RuleGroup = string.Empty;
            RequiresSubIteration = false;
            TriggerConditionExpression = string.Empty;

            Parameters = new Dictionary<string, object>(StringComparer.Ordinal);
        }

        public AgentGeneInstruction(
            string key,
            string targetTag,
            string centerKey,
            string inputKey,
            string outputKey,
            Dictionary<string, object> parameters)
        {
            Key = key ?? string.Empty;
            TargetTag = targetTag ?? string.Empty;
            CenterKey = centerKey ?? string.Empty;
            InputKey = inputKey ?? string.Empty;
            OutputKey = outputKey ?? string.Empty;

            RuleGroup = string.Empty;
            RequiresSubIteration = false;
            TriggerConditionExpression = string.Empty;

            // The map is copied, so later changes to the caller's map do not reach this gene, and
            // the copy compares keys by exact case whatever comparer the caller used.
            Parameters = parameters != null
                ? new Dictionary<string, object>(parameters, StringComparer.Ordinal)
                : new Dictionary<string, object>(StringComparer.Ordinal);

            InitializeProtocolFieldsFromParameters();
        }

        public string GetRuleGroup()
        {
            if (!string.IsNullOrWhiteSpace(RuleGroup))
                return RuleGroup;

            // Example: with RuleGroup empty and the map holding RuleGroup = "A", the exact lookup
            // of ruleGroup misses, the case-insensitive scan finds it, and "A" is returned. A
            // non-string value such as 5 is ignored and the result is empty.
            object value;
            if (TryGetParameterValue("ruleGroup", out value))
            {
                string text = value as string;
                if (!string.IsNullOrWhiteSpace(text))
                    return text;
            }

            return string.Empty;
        }

        public bool GetRequiresSubIteration()
        {
            if (RequiresSubIteration)
                return true;

            // A false property does not settle the answer: with the property false and the map
            // holding RequiresSubIteration = "1", the result is true.
            object value;
            if (!TryGetParameterValue("RequiresSubIteration", out value))
                return false;

            bool result;
            if (TryConvertToBool(value, out result))
                return result;

            return false;
        }

        public string GetTriggerCondition()
        {
            if (!string.IsNullOrWhiteSpace(TriggerConditionExpression))
                return TriggerConditionExpression;

            object value;
            if (TryGetParameterValue("triggerCondition", out value))
            {
                string text = value as string;
                if (!string.IsNullOrWhiteSpace(text))
                    return text;
            }

            return string.Empty;
        }

        public bool HasTriggerCondition()
        {
            return !string.IsNullOrWhiteSpace(GetTriggerCondition());
        }

        public bool HasRuleGroup(string ruleGroup)
        {
            if (string.IsNullOrWhiteSpace(ruleGroup))
                return false;

            return string.Equals(GetRuleGroup(), ruleGroup, StringComparison.OrdinalIgnoreCase);
        }

        public bool HasSameRuleGroupAs(AgentGeneInstruction other)
        {
            if (other == null)
                return false;

            string thisGroup = GetRuleGroup();
            string otherGroup = other.GetRuleGroup();

            // Two genes with no group are not treated as one group, so blank groups never pair
            // genes together.
            if (string.IsNullOrWhiteSpace(thisGroup) || string.IsNullOrWhiteSpace(otherGroup))
                return false;

            return string.Equals(thisGroup, otherGroup, StringComparison.OrdinalIgnoreCase);
        }

        public bool TryGetParameterValue(string key, out object value)
        {
            value = null;

            if (string.IsNullOrWhiteSpace(key) || Parameters == null)
                return false;

            // The exact-case lookup is tried first, and the scan runs only on a miss. If several
            // keys differ only in case, the scan returns whichever comes first in the dictionary's
            // enumeration order. A key present with a null value still counts as found.
            if (Parameters.TryGetValue(key, out value))
                return true;

            foreach (KeyValuePair<string, object> kvp in Parameters)
            {
                if (string.Equals(kvp.Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    value = kvp.Value;
                    return true;
                }
            }

            return false;
        }

        public void SetParameterValue(string key, object value)
        {
            if (string.IsNullOrWhiteSpace(key))
                return;

            if (Parameters == null)
                Parameters = new Dictionary<string, object>(StringComparer.Ordinal);

            // The key is stored with its given case, so an existing entry that differs only in
            // case is not replaced. For example, a map built with RuleGroup, followed by
            // SetRuleGroup("B"), holds both RuleGroup and ruleGroup, and the exact lookup then
            // finds ruleGroup = "B".
            Parameters[key] = value;
        }

        public void SetRuleGroup(string ruleGroup)
        {
            RuleGroup = ruleGroup ?? string.Empty;
            SetParameterValue("ruleGroup", RuleGroup);
        }

        public void SetRequiresSubIteration(bool requiresSubIteration)
        {
            RequiresSubIteration = requiresSubIteration;
            SetParameterValue("RequiresSubIteration", requiresSubIteration);
        }

        public void SetTriggerCondition(string triggerCondition)
        {
            TriggerConditionExpression = triggerCondition ?? string.Empty;
            SetParameterValue("triggerCondition", TriggerConditionExpression);
        }

        private void InitializeProtocolFieldsFromParameters()
        {
            object value;

            // Blank strings, non-string group or trigger values, and values that do not convert to
            // bool leave the defaults set by the constructor untouched.
            if (TryGetParameterValue("ruleGroup", out value))
            {
                string ruleGroupText = value as string;
                if (!string.IsNullOrWhiteSpace(ruleGroupText))
                    RuleGroup = ruleGroupText;
            }

            if (TryGetParameterValue("RequiresSubIteration", out value))
            {
                bool requiresSubIteration;
                if (TryConvertToBool(value, out requiresSubIteration))
                    RequiresSubIteration = requiresSubIteration;
            }

            if (TryGetParameterValue("triggerCondition", out value))
            {
                string triggerText = value as string;
                if (!string.IsNullOrWhiteSpace(triggerText))
                    TriggerConditionExpression = triggerText;
            }
        }

        /// <summary>
        /// Accepts bool, int, double, float and strings; any other type, such as long or decimal,
        /// fails, and the caller falls back to false.
        /// </summary>
        private static bool TryConvertToBool(object value, out bool result)
        {
            result = false;

            if (value == null)
                return false;

            if (value is bool)
            {
                result = (bool)value;
                return true;
            }

            if (value is int)
            {
                result = ((int)value) != 0;
                return true;
            }

            if (value is double)
            {
                // Any nonzero value is true, since double.Epsilon is the smallest positive double;
                // NaN compares false and so gives false, as 0.0 does.
                result = Math.Abs((double)value) > double.Epsilon;
                return true;
            }

            if (value is float)
            {
                result = Math.Abs((float)value) > float.Epsilon;
                return true;
            }

            string text = value as string;
            if (!string.IsNullOrWhiteSpace(text))
            {
                bool parsedBool;
                if (bool.TryParse(text, out parsedBool))
                {
                    result = parsedBool;
                    return true;
                }

                // Example: "True" and "false" parse as bool ignoring case, "0" gives false and "7"
                // gives true, while "yes" matches neither and the method returns false.
                int parsedInt;
                if (int.TryParse(text, out parsedInt))
                {
                    result = parsedInt != 0;
                    return true;
                }
            }

            return false;
        }

        public override string ToString()
        {
            if (string.IsNullOrWhiteSpace(Key))
                return "AgentGeneInstruction";

            string group = GetRuleGroup();
            if (!string.IsNullOrWhiteSpace(group))
                return "AgentGeneInstruction: " + Key + " [" + group + "]";

            return "AgentGeneInstruction: " + Key;
        }
    }
}
