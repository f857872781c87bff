/*
 * Decides whether something should run for an integer n by evaluating a small text expression
 * against it. Blank text, "true" and "false" are handled first. Anything else is split on "||" and
 * then on "&&", with no parentheses, so "&&" binds tighter. Each remaining term is either "x mod d
 * op y", "x % d op y" or "a op b", where the operands are integer literals or n. A term that does
 * not parse evaluates to false instead of throwing.
 */
using System;

namespace AgentPacker
{
    public static class AgentTriggerConditionEvaluator
    {
        public static bool ShouldRun(string expression, int n)
        {
            // Null, empty or whitespace-only text counts as true, so an unset condition never
            // blocks a run.
            if (string.IsNullOrWhiteSpace(expression))
                return true;

            expression = expression.Trim();

            // The keywords are matched case-insensitively, so "TRUE" and "False" also work, but
            // only when they make up the whole trimmed expression.
            if (string.Equals(expression, "true", StringComparison.OrdinalIgnoreCase))
                return true;

            if (string.Equals(expression, "false", StringComparison.OrdinalIgnoreCase))
                return false;

            return EvaluateSimpleExpression(expression, n);
        }

        private static bool EvaluateSimpleExpression(string expression, int n)
        {
            // Splitting on "||" before "&&" gives "&&" the higher precedence. For example, "n>2 &&
            // n<5 || n==0" becomes the terms "n>2 && n<5" and "n==0". RemoveEmptyEntries drops
            // empty pieces, so a bare "||" leaves no terms and the result is false.
            string[] orTerms = expression.Split(new[] { "||" }, StringSplitOptions.RemoveEmptyEntries);

            // The loop stops at the first term that is true.
            for (int i = 0; i < orTerms.Length; i++)
            {
                if (EvaluateAndExpression(orTerms[i].Trim(), n))
                    return true;
            }

            return false;
        }

        private static bool EvaluateAndExpression(string expression, int n)
        {
            // Any false factor ends the loop with false. If splitting leaves no factors, for
            // example a term that is only "&&", the loop never runs and the result is true.
            string[] andTerms = expression.Split(new[] { "&&" }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < andTerms.Length; i++)
            {
                if (!EvaluateComparison(andTerms[i].Trim(), n))
                    return false;
            }

            return true;
        }

        private static bool EvaluateComparison(string expression, int n)
        {
            if (string.IsNullOrWhiteSpace(expression))
                return false;

            // Only space characters are removed, not tabs. For example, "n mod 2 == 0" becomes
            // "nmod2==0" before it is dispatched.
            string compact = expression.Replace(" ", string.Empty);

            // "mod" is tested before "%" and matched in any case, so any term that contains those
            // letters goes to the keyword form.
            if (compact.IndexOf("mod", StringComparison.OrdinalIgnoreCase) >= 0)
                return EvaluateModuloComparison(compact, n);

            if (compact.IndexOf("%", StringComparison.OrdinalIgnoreCase) >= 0)
                return EvaluatePercentModuloComparison(compact, n);

            return EvaluateNumericComparison(compact, n);
        }

        private static bool EvaluateModuloComparison(string expression, int n)
        {
            // The first "mod" splits the term. For "nmod2==0" the left token is "n" and the
            // remainder is "2==0", which SplitComparison turns into ["2","==","0"].
            int modIndex = expression.IndexOf("mod", StringComparison.OrdinalIgnoreCase);
            if (modIndex < 0)
                return false;

            string leftToken = expression.Substring(0, modIndex);
            string remainder = expression.Substring(modIndex + 3);

            int left;
            if (!TryParseIntToken(leftToken, n, out left))
                return false;

            string[] comparison = SplitComparison(remainder);
            if (comparison == null)
                return false;

            int divisor;
            // The divisor goes through TryParseInt rather than TryParseIntToken, so it must be an
            // integer literal. Writing "n" as the divisor makes the term false.
            if (!TryParseInt(comparison[0], out divisor))
                return false;

            // A zero divisor returns false here, before the % operator could throw
            // DivideByZeroException.
            if (divisor == 0)
                return false;

            int right;
            if (!TryParseIntToken(comparison[2], n, out right))
                return false;

            bool result;
            // C# % keeps the sign of the left operand. With n = 4, 4 % 2 = 0 and "== 0" is true.
            // With n = -3, -3 % 2 = -1, so "n mod 2 == 1" is false.
            if (!TryEvaluateComparison(left % divisor, comparison[1], right, out result))
                return false;

            return result;
        }

        /// <summary>
        /// Works the same way as the keyword form, except the separator is the one-character "%",
        /// so the remainder starts one character after it.
        /// </summary>
        private static bool EvaluatePercentModuloComparison(string expression, int n)
        {
            int modIndex = expression.IndexOf("%", StringComparison.OrdinalIgnoreCase);
            if (modIndex < 0)
                return false;

            string leftToken = expression.Substring(0, modIndex);
            string remainder = expression.Substring(modIndex + 1);

            int left;
            if (!TryParseIntToken(leftToken, n, out left))
                return false;

            string[] comparison = SplitComparison(remainder);
            if (comparison == null)
                return false;

            int divisor;
            if (!TryParseInt(comparison[0], out divisor))
                return false;

            if (divisor == 0)
                return false;

            int right;
            if (!TryParseIntToken(comparison[2], n, out right))
                return false;

            bool result;
            if (!TryEvaluateComparison(left % divisor, comparison[1], right, out result))
                return false;

            return result;
        }

        private static bool EvaluateNumericComparison(string expression, int n)
        {
            // For example, "n>=3" splits into ["n", ">=", "3"]. Each side may be n or a literal,
            // so "3<n" also works.
            string[] comparison = SplitComparison(expression);
            if (comparison == null)
                return false;

            int left;
            if (!TryParseIntToken(comparison[0], n, out left))
                return false;

            int right;
            if (!TryParseIntToken(comparison[2], n, out right))
                return false;

            bool result;
            if (!TryEvaluateComparison(left, comparison[1], right, out result))
                return false;

            return result;
        }

        private static string[] SplitComparison(string expression)
        {
            // Two-character operators are tried before ">" and "<". Otherwise "n>=3" would split
            // at ">" and leave "=3" as the right operand, which fails to parse.
            string[] operators = { "==", "!=", ">=", "<=", ">", "<" };

            for (int i = 0; i < operators.Length; i++)
            {
                int index = expression.IndexOf(operators[i], StringComparison.Ordinal);
                // Requiring index > 0 skips an operator at the very start, which would leave an
                // empty left operand. A negative right side still works: "n==-1" splits at index 1
                // into "n" and "-1".
                if (index > 0)
                {
                    return new[]
                    {
                        expression.Substring(0, index),
                        operators[i],
                        expression.Substring(index + operators[i].Length)
                    };
                }
            }

            return null;
        }

        private static bool TryEvaluateComparison(int left, string op, int right, out bool result)
        {
            // The result starts as false, so an unknown operator reports failure and the caller
            // returns false.
            result = false;

            switch (op)
            {
                case "==":
                    result = left == right;
                    return true;
                case "!=":
                    result = left != right;
                    return true;
                case ">":
                    result = left > right;
                    return true;
                case ">=":
                    result = left >= right;
                    return true;
                case "<":
                    result = left < right;
                    return true;
                case "<=":
                    result = left <= right;
                    return true;
                default:
                    return false;
            }
        }

        private static bool TryParseIntToken(string token, int n, out int value)
        {
            value = 0;

            if (string.IsNullOrWhiteSpace(token))
                return false;

            token = token.Trim();

            // The variable is matched case-insensitively, so "N" is accepted as well.
            if (string.Equals(token, "n", StringComparison.OrdinalIgnoreCase))
            {
                value = n;
                return true;
            }

            return TryParseInt(token, out value);
        }

        private static bool TryParseInt(string token, out int value)
        {
            // The invariant culture plus NumberStyles.Integer accepts a leading sign and
            // surrounding whitespace. Values outside the int range fail to parse, which makes the
            // term false.
            return int.TryParse(token, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value);
        }
    }
}
