/**
 *  
 *  \file       CGuard.cs
 *  \brief      A logical expression of true or false. 
 *  \details    A guard contains either one function pointer or a guard with an 'or' or 'and' operation, such as:
 *                  AB() || (C() && D())
 *              Not gates can exist for each component.  There can be unlimited levels of nesting structures.
 *              A guard expression can be parsed.
 */

using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace StateEngineCrank
{
    /// <summary>
    /// Guard expression tree: a single function test, or an AND/OR group of two or more sub-guards,
    /// each with an optional NOT.
    /// </summary>
    internal class CGuard
    {
        private CLabel               mGuardFunction;
        private bool                 mNot;
        private List<CGuard>         mGuards;
        private GuardType            mType;

        private enum GuardType
        {
            Invalid = 0,
            Simple,
            And,
            Or
        }


        private CGuard(GuardType type, bool not = false, CLabel function = null, List<CGuard> guards = null)
        {
            mType = type;
            mNot = not;
            mGuardFunction = function;
            mGuards = guards;
        }


        public CGuard() : this(GuardType.Invalid, false, null, null) { }


        public CGuard(CLabel guard_function, bool not_operator = false)
            : this(GuardType.Simple, not_operator, guard_function)
        {
            // A null function or one with an empty function name makes the guard invalid.
            if (mGuardFunction == null || mGuardFunction.TextFunction.Length == 0)
            {
                mGuardFunction = null;
                mType = GuardType.Invalid;
            }
        }


        /// <summary>
        /// Parses text such as "a &amp;&amp; (b || !c)". Words become lowercase keys and parsed
        /// groups become uppercase keys starting at 'A'. Innermost parentheses are reduced first,
        /// and any failure leaves the guard invalid.
        /// </summary>
        public CGuard(string expression)
        {
            // Replace subgroups with key that will be used later to translate into C# code
            Dictionary<char, CGuard> terms = CompressExpression(ref expression);

            // Remove all spaces from the expression
            expression = Regex.Replace(expression, @"\s+", "");

            // Remove empty parenthesis
            expression = expression.Replace("()", "");

            // Correct '&&' to '&' and '||' to '|' for further parsing
            expression = expression.Replace("&&", "&").Replace("||", "|");

            // Well, make the code initializations complete just in case there is an error...
            mGuards = new List<CGuard>();

            // This is the valid name of all parsed subgroups of the expression (starts with 'A')
            char next_group_key = 'A';

            Match m;
            do
            {
                // Grab every sub-group of expression and evaluate it
                m = Regex.Match(expression, @"\(([^\(\)]+)\)");
                // The regex matches only parentheses holding no other parentheses, so groups
                // reduce from the inside out.
                if (m.Success)
                {
                    string group = m.Groups[1].Value;
                    // A group that fails to reduce to one key stops parsing, and the guard is left
                    // invalid.
                    if (!EvaluateCompressedSingleGroup(ref group, terms, ref next_group_key))
                    {
                        return;
                    }

                    // Remove parenthesis of a correct group
                    expression = expression.Substring(0, m.Index) + group + expression.Substring(m.Index + m.Length);
                }
            } while (m.Success);

            // Evaluate all expression (as there is no parenthesis sections left
            if (!EvaluateCompressedSingleGroup(ref expression, terms, ref next_group_key))
            {
                return;
            }

            // Parsing succeeded only if exactly one key remains, and its guard's fields are copied
            // into this object.
            char element = expression[0];
            mGuardFunction = terms[element].mGuardFunction;
            mNot = terms[element].mNot;
            mGuards = terms[element].mGuards;
            mType = terms[element].mType;
        }

        /// <summary>
        /// Fewer than two members or an operator other than '|' or '&amp;' makes the group invalid.
        /// </summary>
        public CGuard(List<CGuard> guards, char op, bool not_operator = false)
            : this((op == '|') ? GuardType.Or : GuardType.And, not_operator, null, guards)
        {
            if (mGuards.Count < 2 || (op != '|' && op != '&'))
            {
                mType = GuardType.Invalid;
                mGuards = null;
            }
        }

        public bool IsAndGroup
        {
            get { return mType == GuardType.And; }
        }

        public bool IsOrGroup
        {
            get { return mType == GuardType.Or; }
        }

        public bool IsSimple
        {
            get { return mType == GuardType.Simple; }
        }

        public bool IsValid
        {
            get { return mType != GuardType.Invalid; }
        }

        public string SimpleGuard
        {
            get
            {
                if (mType == GuardType.Simple)
                {
                    // Compared against the C macros TRUE or FALSE, e.g. "(DoorOpen() == FALSE)"
                    // for a negated guard.
                    return string.Format("({0}() == {1})", mGuardFunction.TextFunction, mNot ? "FALSE":"TRUE");
                }
                return "";
            }
        }

        public List<CGuard> Guards
        {
            get { return mGuards; }
        }


        public List<string> GetFunctionNames()
        {
            List<string> functions = new List<string>();

            switch(mType)
            {
                case GuardType.Simple:
                    functions.Add(mGuardFunction.TextFunction);
                    break;
                case GuardType.And:
                case GuardType.Or:
                    if (mGuards != null)
                    {
                        foreach (CGuard guard in mGuards)
                        {
                            functions.AddRange(guard.GetFunctionNames());
                        }
                    }
                    break;
            }
            return functions;
        }  


        public void Invert()
        {
            mNot = !mNot;
        }


        public override string ToString()
        {
            string expr = "";

            if (mType == GuardType.And || mType == GuardType.Or)
            {
                if (mGuards.Count >= 2)
                {
                    foreach (CGuard guard in mGuards)
                    {
                        if (expr.Length > 0)
                        {
                            expr += (mType == GuardType.Or) ? " || " : " && ";
                        }

                        expr += guard.ToString();
                    }
                    expr = (mNot ? "!" : "") + "(" + expr + ")";
                }
            }
            else if (mType == GuardType.Simple && mGuardFunction != null)
            {
                expr = (mNot ? "!" : "") + mGuardFunction.TextFunction + "()";
            }

            return expr;
        }



        /// <summary>
        /// Each run such as "a&amp;b&amp;c" becomes one group under a new key. Because '&amp;' runs
        /// before '|', "a&amp;b|c" reduces to "A|c" and then to "B".
        /// </summary>
        private bool ApplyBinaryOperators(ref string expr, char op, Dictionary<char, CGuard> terms, ref char next_group_key)
        {
            Match m;
            do
            {
                // Search for word characters joined by the operator
                m = Regex.Match(expr, @"(\w(\" + op + @"\w)+)");
                if (m.Success)
                {
                    // Enumerate all terms connected by operator into a list and delete those terms
                    List<CGuard> g = new List<CGuard>();
                    foreach (string term in m.Value.Split(op))
                    {
                        // Each term is one character, because every function or group is a
                        // single-letter key by now.
                        char key = term[0];
                        // A term that starts with a digit or '_' has no key, so the guard is
                        // invalid.
                        if (!terms.ContainsKey(key)) return false;
                        g.Add(terms[key]);
                        terms.Remove(key);
                    }

                    // Create a new subgroup (with the previous one removed)
                    CGuard next_group = new CGuard(g, op);
                    expr = expr.Substring(0, m.Index) + next_group_key + expr.Substring(m.Index + m.Length);

                    // Add new guard list to terms
                    terms.Add(next_group_key++, next_group);
                }
            } while (m.Success);

            // Return false in case there are any operator left
            return !expr.Contains(op);
        }


        /// <summary>
        /// Each "!x" inverts x and drops one '!'. "!!a" matches "!a" twice, so the inversions
        /// cancel.
        /// </summary>
        private bool ApplyNotOperators(ref string expr, Dictionary<char, CGuard> terms)
        {
            Match g;
            do
            {
                // Search for any char non-space (starts with '!')
                g = Regex.Match(expr, @"!(\w)");
                if (g.Success)
                {
                    // Apply not operation to the correspondent CGuard object
                    char key = g.Groups[1].Value[0];
                    if (!terms.ContainsKey(key)) return false;
                    terms[key].Invert();

                    // Remove the NOT operator
                    expr = expr.Substring(0, g.Index) + expr.Substring(g.Index + 1);
                }
            } while (g.Success);

            // Return false in case there are any NOT operator left
            return !expr.Contains('!');
        }

        /// <summary>
        /// Replaces each word run with a lowercase key, e.g. "door open &amp;&amp; lock" becomes
        /// "a&amp;&amp;b" after spaces are removed later. Regex.Split with a capture group keeps
        /// the matched words in the result.
        /// </summary>
        private Dictionary<char, CGuard> CompressExpression(ref string expression)
        {
            Dictionary<char, CGuard> terms = new Dictionary<char, CGuard>();

            // Start with 'a', 'b', ... (reserve capital letters for parsing and making decision on groups
            char key = 'a';
            
            // Escaped "\n" and "\t" are made real so the later whitespace removal strips them.
            expression = expression.Replace("\\n", "\n").Replace("\\t", "\t");

            // Replace guards (sequence of words) by a letter that references a function in terms
            string[] subterms = Regex.Split(expression, @"([A-Za-z][\w ]*)");

            expression = "";

            // Work through subterms parsing out guard functions
            foreach (string term in subterms)
            {
                if (term.Length == 0)
                {
                    continue;
                }
                else if (char.IsLetter(term[0]))
                {
                    terms.Add(key, new CGuard(new CLabel(term)));
                    expression += (key++);
                }
                else
                {
                    expression += term;
                }

            }
            // No terms, or more than 26 terms (past 'z'), clears the expression so the single-key
            // check fails.
            if (terms.Count < 1 || 26 < terms.Count)
            {
                expression = "";
            }

            return terms;
        }


        private bool EvaluateCompressedSingleGroup(ref string expr, Dictionary<char, CGuard> terms, ref char next_group_key)
        {
            // The order NOT, then AND, then OR sets precedence. Any leftover operator or more than
            // one key means failure.
            if (ApplyNotOperators(ref expr, terms) && ApplyBinaryOperators(ref expr, '&', terms, ref next_group_key) && ApplyBinaryOperators(ref expr, '|', terms, ref next_group_key) && expr.Length == 1)
            {
                return true;
            }

            // If parse fails, set everything to null
            mGuardFunction = null;
            mNot = false;
            mGuards = null;
            mType = GuardType.Invalid;

            return false;
        }
    }
}
