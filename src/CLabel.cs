/**
 *  
 *  \file       CLabel.cs
 *  \brief      A text label with diverse case functions (TitleCase, etc.)
 *  \details    Label that can assume styles: "Title case", "lower_case",
 *              or "Function()".  Labels can be constructed from a string
 *              that contains some combination of words and acronyms naming
 *              a function, variable, constant, or an English phrase.  It
 *              was designed for source code that uses C#, C/C++ style naming
 *              conventions, which can be converted to the other styles.
 */

using System;
using System.Collections.Generic;
using System.Linq;

namespace StateEngineCrank
{
     /// <summary>
     /// Label that keeps one raw name and renders it in several naming styles. Every style
     /// re-splits the name on each call, so a changed Name is reflected in the next result.
     /// </summary>
     internal class CLabel
    {
        protected string mName;

        public CLabel(string name = "")      // = "" for C++11 compatibility
        {
            Name = name;
        }

        /// <summary>
        /// The original name of the label that is replicated in the text output.
        /// </summary>
        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        /// <summary>
        /// TitleCase() with:  whitespaces, don't allow double-underscore, allow leading digits.
        /// Example: foo_bar becomes "Foo Bar"
        /// </summary>
        public virtual string TextComment
        {
            get { return TitleCase(" ", false, true); }
        }


        /// <summary>
        /// UpperCase() with: "_", don't allow double-underscore, don't allow leading digits.
        /// Example: "foo bar" becomes "FOO_BAR"
        /// </summary>
        public virtual string TextConstant
        {
            get { return UpperCase("_", false, false); }
        }


        /// <summary>
        /// TitleCase() with: no spaces, allow double-underscore, don't allow leading digits.
        /// Example: "foo bar" becomes "FooBar"
        /// </summary>
        public virtual string TextFunction
        {
            get { return TitleCase ("", true, false); }
        }


        /// <summary>
        /// TitleCase() with:  whitespaces, don't allow double-underscore, allow leading digits.
        /// Example: "foo_bar" becomes "Foo Bar"
        /// </summary>
        public virtual string TextTitle
        {
            get { return TitleCase(" ", false, true); }
        }


        /// <summary>
        /// TitleCase() with:  "_", don't allow double-underscore, don't allow leading digits.
        /// </summary>
        public virtual string TextVariable
        {
            get { return TitleCase("_", false, false); }
        }

        /// <summary>
        /// Adds one trimmed label for each entry that has non-whitespace text. Blank entries are
        /// skipped, so the list can grow by fewer than labels.Length.
        /// </summary>
        public static void BuildList(List<CLabel> list, string[] labels)
        {
            foreach (string label in labels)
            {
                if (label.Trim().Length > 0)
                {
                    list.Add(new CLabel(label.Trim()));
                }
            }
        }

        /// <summary>
        /// Builds a camelCase string.
        /// </summary>
        private string CamelCase(string separator, bool use_double_underscore = false, bool use_leading_digits = false)
        {
            // The first kept word is lowercased and later words are title-cased, e.g. "foo bar"
            // with an empty separator gives "fooBar".
            List<CWord> wordlist = SplitIntoWords(mName, use_double_underscore, use_leading_digits);
            string text = "";

            foreach (CWord word in wordlist)
            {
                if (use_double_underscore || !word.IsDoubleUnderscore())
                {
                    if (text.Length > 0)
                    {
                        text += separator;
                        text += word.TitleCase;
                    }
                    else
                    {
                        // Only the first word that is kept takes this branch, because text is
                        // empty only until then.
                        text = word.LowerCase;
                    }
                }
            }
            return text;
        }


        /// <summary>
        /// Builds a lower_case_with_underscores string.
        /// </summary>
        private string LowerCase(string separator, bool use_double_underscore = false, bool use_leading_digits = false)
        {
            List<CWord> wordlist = SplitIntoWords(mName, use_double_underscore, use_leading_digits);
            string text = "";

            foreach (CWord word in wordlist)
            {
                if (use_double_underscore || !word.IsDoubleUnderscore())
                {
                    if (text.Length > 0)
                    {
                        text += separator;
                    }
                    text += word.LowerCase;
                }
            }
            return text;
        }


        /// <summary>
        /// Builds a list from a string objects based on the transition from upper to lower case letters.
        /// Enforcing a lowercase conversion of acronyms (lots of all uppercase characters, or CFE enums)
        /// Modifies: s (removes words from s, and eventually empties s).
        /// Originals: http://stackoverflow.com/questions/5796383/how-to-split-camel-case-string-into-words-regex
        /// </summary>
        private List<CWord> SplitIntoWords(string s, bool use_double_underscore = false, bool use_leading_digits = false)
        {
            // The caller's string is passed by value, so consuming s here never changes mName. The
            // loop relies on SetWordFromString shortening s on each call.
            int count_acron = 0;
            List<CWord> wordlist = new List<CWord>();

            while (s.Length > 0)
            {
                CWord word = new CWord();
                if (word.SetWordFromString(ref s))
                {
                    // Double-underscore words are dropped here unless allowed, so they are not
                    // counted toward the acronym test below.
                    if (use_double_underscore || !word.IsDoubleUnderscore())
                    {
                        if (word.IsAcronym() || word.IsDoubleUnderscore())
                        {
                            count_acron++;
                        }
                        wordlist.Add(word);
                    }
                }
            }

            // When every kept word is an acronym or double underscore, all of them are lowered so
            // an all-capital name is rendered like ordinary words. An empty list also passes (0 ==
            // 0) and loops over nothing.
            if (wordlist.Count == count_acron)
            {
                foreach (CWord word in wordlist)
                {
                    word.ToLower();
                }
            }

            // Leading digit-only words are removed so the result can serve as an identifier. A
            // name made only of digit words yields an empty list and an empty string.
            if (use_leading_digits == false)
            {
                while (wordlist.Count > 0 && wordlist[0].IsDigits())
                {
                    wordlist.RemoveAt(0);
                }
            }
            return wordlist;
        }


        /// <summary>
        /// Builds a TitleCase string.
        /// </summary>
        private string TitleCase(string separator, bool use_double_underscore = false, bool use_leading_digits = false)
        {
            // Words are title-cased and joined with separator, e.g. "foo_bar" with " " gives "Foo
            // Bar".
            List<CWord> wordlist = SplitIntoWords(mName, use_double_underscore, use_leading_digits);
            string text = "";

            foreach (CWord word in wordlist)
            {
                if (use_double_underscore || !word.IsDoubleUnderscore())
                {
                    if (text.Length > 0)
                    {
                        text += separator;
                    }
                    text += word.TitleCase;
                }
            }
            return text;
        }


        /// <summary>
        /// Builds a CONST_CASE_WITH_UNDERSCORES string.
        /// </summary>
        private string UpperCase(string separator, bool use_double_underscore = false, bool use_leading_digits = false)
        {
            // Words are uppercased and joined with separator, e.g. "foo bar" with "_" gives
            // "FOO_BAR".
            List<CWord> wordlist = SplitIntoWords(mName, use_double_underscore, use_leading_digits);
            string text = "";

            foreach (CWord word in wordlist)
            {
                if (use_double_underscore || !word.IsDoubleUnderscore())
                {
                    if (text.Length > 0)
                    {
                        text += separator;
                    }
                    text += word.UpperCase;
                }
            }
            return text;
        }
    }
}
