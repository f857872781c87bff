/*
 * Parse walks the recipe one line at a time, and each Core Detector line replaces the current
 * trigger condition. Every instruction line after it becomes an AgentGeneInstruction that carries
 * that trigger in its parameters. Errors are ArgumentExceptions, prefixed with the 1-based line
 * number when one line is at fault. A recipe with no [Start] anywhere is rejected only after all
 * lines have been read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace AgentPacker
{
    /// <summary>
    /// Reads an Agent DNA recipe into gene instructions.
    ///
    /// [Trigger Condition] Core Detector
    ///   Instruction Key { Required Parameter } (Optional Parameter)
    ///
    /// - blank lines and # comment lines are skipped
    /// - a Core Detector line opens a block; every instruction under it gets the block's trigger
    ///   in the solver's syntax: [each N] = n mod N == 0, [from A until B] = n >= A &amp;&amp; n &lt; B, [+ N] = n >= N
    /// - parameters are Name=value pairs separated by ';': a number becomes a double,
    ///   true/false a bool, a comma list of numbers a double[], anything else stays text
    /// </summary>
    public static class AgentRecipeParser
    {
        /// <summary>
        /// The whole trimmed line must match: an optional trigger bracket, then a detector bracket,
        /// with names compared regardless of case. For example, "[each 3] [Mutating]" matches. A
        /// trigger containing ']' cannot match.
        /// </summary>
        private static readonly Regex DetectorLine = new Regex(
            @"^(?:\[(?<trigger>[^\]]*)\]\s*)?\[(?<detector>Start|Accessing|Mutating|Spawning|Killing)\]$",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// Each trigger form accepts only unsigned integers, and the whole trigger text must match.
        /// </summary>
        private static readonly Regex EachTrigger = new Regex(@"^each\s+(\d+)$", RegexOptions.IgnoreCase);
        private static readonly Regex FromUntilTrigger = new Regex(@"^from\s+(\d+)\s+until\s+(\d+)$", RegexOptions.IgnoreCase);
        private static readonly Regex AfterTrigger = new Regex(@"^\+\s*(\d+)$");
        /// <summary>
        /// Matches the contents of a {...} or (...) block. Only one of the two groups is filled per
        /// match, which is why ParseInstruction concatenates them. Nested braces are not supported.
        /// </summary>
        private static readonly Regex ParameterBlock = new Regex(@"\{([^}]*)\}|\(([^)]*)\)");

        public static List<AgentGeneInstruction> Parse(string recipe)
        {
            if (string.IsNullOrWhiteSpace(recipe))
                throw new ArgumentException("The recipe is blank.");

            List<AgentGeneInstruction> dna = new List<AgentGeneInstruction>();
            // Splitting only on '\n' leaves a trailing '\r' on Windows line endings, which the
            // Trim below removes.
            string[] lines = recipe.Split('\n');
            // Null means no detector has been seen yet; an empty string means the current detector
            // has no condition.
            string trigger = null;
            bool hasStart = false;

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                string where = "Line " + (i + 1).ToString() + ": ";

                if (line.Length == 0 || line.StartsWith("#"))
                    continue;

                // Every line that starts with '[' must be a detector line, so an instruction
                // cannot begin with a bracket.
                if (line.StartsWith("["))
                {
                    Match detector = DetectorLine.Match(line);
                    if (!detector.Success)
                        throw new ArgumentException(where + "'" + line + "' is not a Core Detector with an optional trigger.");

                    // Replaced at each detector rather than combined, so a detector without a
                    // trigger resets the condition to empty.
                    trigger = ToTriggerCondition(detector.Groups["trigger"].Value.Trim(), where);
                    // Accumulated over all lines, so [Start] may appear anywhere, even after other
                    // blocks.
                    hasStart |= string.Equals(detector.Groups["detector"].Value, "Start", StringComparison.OrdinalIgnoreCase);
                    continue;
                }

                if (trigger == null)
                    throw new ArgumentException(where + "the instruction '" + line + "' comes before any Core Detector.");

                dna.Add(ParseInstruction(line, trigger));
            }

            if (!hasStart)
                throw new ArgumentException("The recipe has no [Start]: the whole definition does not execute unless a Core Detector exists.");

            return dna;
        }

        private static string ToTriggerCondition(string trigger, string where)
        {
            if (trigger.Length == 0)
                return string.Empty;

            Match match = EachTrigger.Match(trigger);
            if (match.Success)
                return match.Groups[1].Value == "1" ? string.Empty : "n mod " + match.Groups[1].Value + " == 0";

            match = FromUntilTrigger.Match(trigger);
            // Example: "from 2 until 5" gives "n >= 2 && n < 5", and "+ 3" below gives "n >= 3".
            if (match.Success)
                return "n >= " + match.Groups[1].Value + " && n < " + match.Groups[2].Value;

            match = AfterTrigger.Match(trigger);
            if (match.Success)
                return "n >= " + match.Groups[1].Value;

            throw new ArgumentException(where + "malformed trigger [" + trigger + "].");
        }

        private static AgentGeneInstruction ParseInstruction(string line, string trigger)
        {
            // The key is the first token before a space, tab, '{' or '('. For example,
            // "ACTION_KILL{Tag=a}" gives "ACTION_KILL". Blank lines never reach here.
            string key = line.Split(new[] { ' ', '\t', '{', '(' }, StringSplitOptions.RemoveEmptyEntries)[0];
            // Names compare without regard to case, and a repeated name keeps its last value,
            // across all blocks on the line.
            Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            foreach (Match block in ParameterBlock.Matches(line))
            {
                foreach (string pair in (block.Groups[1].Value + block.Groups[2].Value).Split(';'))
                {
                    int equals = pair.IndexOf('=');
                    // Pairs without '=' or with '=' first are skipped. For example,
                    // "Clearance=1.5; TargetTag=body" yields Clearance 1.5 and TargetTag "body".
                    if (equals > 0)
                        parameters[pair.Substring(0, equals).Trim()] = ParseValue(pair.Substring(equals + 1).Trim());
                }
            }

            // Stored only when non-empty, and it overwrites any parameter written as
            // "triggerCondition" in any letter case.
            if (trigger.Length > 0)
                parameters["triggerCondition"] = trigger;

            // TargetTag and CenterKey come out as null when absent or when their value did not
            // stay text, such as a number.
            return new AgentGeneInstruction(
                key,
                GetText(parameters, "TargetTag"),
                GetText(parameters, "CenterKey"),
                string.Empty,
                string.Empty,
                parameters);
        }

        /// <summary>
        /// The order of the checks decides the type. "5" becomes a double, "True" a bool
        /// (bool.TryParse ignores case), "1,2,3" a double[], and "1,a" stays text.
        /// </summary>
        private static object ParseValue(string text)
        {
            double number;
            if (TryParseNumber(text, out number))
                return number;

            bool flag;
            if (bool.TryParse(text, out flag))
                return flag;

            string[] items = text.Split(',');
            double[] numbers = new double[items.Length];
            // The out arguments fill the array in place. All stops at the first failure, so the
            // array is returned only when every item parsed, and at least one comma is needed.
            if (items.Length > 1 && Enumerable.Range(0, items.Length).All(i => TryParseNumber(items[i].Trim(), out numbers[i])))
                return numbers;

            return text;
        }

        internal static bool TryParseNumber(string text, out double number)
        {
            // Invariant culture makes '.' the decimal mark on every machine. Float style takes a
            // sign and an exponent but not thousands separators, so "1,5" fails here and becomes
            // the array {1, 5}.
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        private static string GetText(Dictionary<string, object> parameters, string key)
        {
            object value;
            return parameters.TryGetValue(key, out value) ? value as string : null;
        }
    }
}
