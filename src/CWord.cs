/*
 * Holds one word and breaks identifiers into words. SetWordFromString takes the next word off the
 * front of a string passed by ref and leaves the rest there, so it can be called repeatedly until
 * it returns false. The case properties then render the stored word.
 */
using System.Text.RegularExpressions;

namespace StateEngineCrank
{
    class CWord
    {
        private string mName;

        public CWord()
        {
            mName = "";
        }

        public string LowerCase
        {
            get
            {
                return mName.ToLower();
            }
        }

        public string Name
        {
            get
            {
                return mName;
            }
        }

        public string TitleCase
        {
            get
            {
                // All-capital words such as "HTTP2" keep their case, while others are capitalised,
                // e.g. "fOO" becomes "Foo". The name must be non-empty for Substring(0, 1).
                if (IsAcronym())
                {
                    return mName;
                }
                return mName.Substring(0, 1).ToUpper() + mName.Substring(1).ToLower();
            }
        }

        public string UpperCase
        {
            get
            {
                return mName.ToUpper();
            }
        }

        public bool IsAcronym()
        {
            Match m = Regex.Match(mName, "^[A-Z0-9]+$");
            return m.Success;
        }

        public bool IsDigits()
        {
            Match m = Regex.Match(mName, "^\\d+$");
            return m.Success;
        }

        public bool IsDoubleUnderscore()
        {
            return mName == "__";
        }

        public bool SetWordFromString(ref string s)
        {
            Match m = Regex.Match(s, "^([^A-Za-z0-9]*)([A-Za-z0-9]+)(.*)$");
            if (m.Success)
            {
                string non_word = m.Groups[1].Value;
                string first_string = m.Groups[2].Value;
                string remainder = m.Groups[3].Value;
                // A double underscore in the leading separators becomes the word "__", and the
                // separators are dropped.
                if (non_word.Contains("__"))
                {
                    mName = "__";
                    s = first_string + remainder;
                    return true;
                }
                else
                {
                    m = Regex.Match(first_string, @"^([A-Z][A-Z0-9]*)$");
                    // A single all-capital token at the very end is taken whole.
                    if (m.Success && remainder.Length == 0)
                    {
                        mName = first_string;
                        s = "";
                        return true;
                    }
                    else
                    {
                        // The split patterns are tried in order: "HTMLParser" gives "HTML",
                        // "getValue" gives "get", "ValueOf" gives "Value", and "2ndItem" gives
                        // "2".
                        m = Regex.Match(first_string, @"^([A-Z][A-Z0-9]*)([A-Z][a-z0-9].*)$");
                        if (!m.Success)
                        {
                            m = Regex.Match(first_string, @"^([a-z][a-z0-9]*)([A-Z].*)$");
                        }
                        if (!m.Success)
                        {
                            m = Regex.Match(first_string, @"^([A-Z][0-9]*[a-z][a-z0-9]*)([A-Z].*)$");
                        }
                        if (!m.Success)
                        {
                            m = Regex.Match(first_string, @"^(\d+)(.*?)$");
                        }
                        if (m.Success)
                        {
                            mName = m.Groups[1].Value;
                            s = m.Groups[2].Value + remainder;
                            return true;
                        }
                        else
                        {
                            mName = first_string;
                            s = remainder;
                            return true;
                        }
                    }
                }
            }
            // When no letter or digit is left, s is emptied and false ends the scan.
            s = "";
            return false;
        }

        public void ToLower()
        {
            mName = mName.ToLower();
        }
    }
}
