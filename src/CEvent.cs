/*
 * Builds event spellings on top of the label's own: a name written as "Prefix(Inner)" is split so
 * that the prefix becomes this label's name and the inner text becomes a second label. Each
 * spelling property then adds an event prefix or suffix, first removing one that is already there
 * so it is not doubled.
 */
using System;
using System.Text.RegularExpressions;

namespace StateEngineCrank
{
    internal class CEvent : CLabel
    {
        /// <summary>
        /// Set only when the name had a parenthesised part; null marks an ordinary event, and
        /// IsExternal reports exactly this.
        /// </summary>
        private CLabel mExternal;

        public CEvent(string name = "")
            : base(name)
        {
            // Group 1 takes everything before the first "(" and must not be empty, so "(x)" does
            // not match. The greedy group 2 runs to the last ")", so "Tick(A(b))" gives "Tick" and
            // "A(b)", and any text after that ")" is dropped.
            var Matcher = Regex.Match(name, @"^([^\(]+)\((.*)\)");
            if (Matcher.Success)
            {
                // The base constructor received the full text, and mName is then reset to the
                // prefix alone.
                mName = Matcher.Groups[1].Value;
                mExternal = new CLabel(Matcher.Groups[2].Value);
            }
            else
            {
                mExternal = null;
            }
        }

        public CLabel External
        {
            get { return mExternal; }
        }

        public bool IsExternal
        {
            get { return (mExternal != null); }
        }

        public override string TextComment
        {
            get
            {
                string Text = base.TextComment;
                // Only one prefix is removed, and the test is case-sensitive, so a base comment of
                // "Ev Timeout" becomes "Timeout Event".
                if (Text.StartsWith("Event "))
                {
                    Text = Text.Substring(6);
                }
                else if (Text.StartsWith("Ev "))
                {
                    Text = Text.Substring(3);
                }
                return Text + " Event";
            }
        }

        public override string TextConstant
        {
            get
            {
                string Text;
                // With an external part the two constants are joined, so constants TIMER and
                // EXPIRED give "TIMER_EXPIRED" and finally "EVENT_TIMER_EXPIRED".
                if (mExternal != null)
                {
                    Text = base.TextConstant + "_" + mExternal.TextConstant;
                }
                else
                {
                    Text = base.TextConstant;
                }
                // One existing EVENT_ or EV_ is stripped, so "EV_TIMEOUT" ends as "EVENT_TIMEOUT"
                // rather than "EVENT_EV_TIMEOUT".
                if (Text.StartsWith("EVENT_"))
                {
                    Text = Text.Substring(6);
                }
                else if (Text.StartsWith("EV_"))
                {
                    Text = Text.Substring(3);
                }
                return "EVENT_" + Text;
            }
        }

        public override string TextFunction
        {
            get
            {
                string Text;

                if (mExternal == null)
                {
                    Text = base.TextFunction;
                    if (!Text.Contains("__"))
                    { // No double underscores (__)
                        // Case-insensitive, so "evTimeout" and "EventTimeout" both become
                        // "EventTimeout"; the prefix counts only where a capital starts the next
                        // word, and a name without it just gets "Event" in front ("Evaluate" gives
                        // "EventEvaluate").
                        Text = Regex.Replace(Text, @"^(ev(ent)?(?=(?-i:[A-Z])))?(.*)", "Event$3", RegexOptions.IgnoreCase);
                    }
                }
                else
                {
                    // Only the part before the parentheses feeds this name; the external label
                    // shows up in TextConstant but not here.
                    Text = "ExternalEvent" + base.TextFunction;
                }
                return Text;
            }
        }
    }
}
