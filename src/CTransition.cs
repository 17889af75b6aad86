/*
 * Represents one transition between two CState objects, with an optional CEvent, an optional guard
 * and a list of action labels. A guard is built only from a non-empty expression. AddActions fills
 * the action list from text only while the list is still empty.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace StateEngineCrank
{
    class CTransition
    {
        private List<CLabel> mAction;
        private CEvent mEvent;
        private CState mFrom;
        private CGuard mGuard;
        private CState mNext;

        /// <summary>
        /// guard_expr must not be null, since its Length is read. An empty string leaves Guard
        /// null, so HasGuard is false.
        /// </summary>
        public CTransition(CState from, CState next, CEvent event_label = null, string guard_expr = "", CLabel action_label = null)
        {
            mAction = new List<CLabel>();
            From = from;
            Next = next;
            Event = event_label;
            if (action_label != null) mAction.Add(action_label);
            if (guard_expr.Length > 0)
            {
                Guard = new CGuard(guard_expr);
            }
            else
            {
                Guard = null;
            }
        }

        public List<CLabel> Action
        {
            get
            {
                return mAction;
            }
        }

        public CEvent Event
        {
            get
            {
                return mEvent;
            }
            set
            {
                mEvent = value;
            }
        }

        public CState From
        {
            get
            {
                return mFrom;
            }
            set
            {
                mFrom = value;
            }
        }

        public CGuard Guard
        {
            get
            {
                return mGuard;
            }
            set
            {
                mGuard = value;
            }
        }

        public bool HasGuard
        {
            get
            {
                if (mGuard != null) return true;
                return false;
            }
        }

        public CState Next
        {
            get
            {
                return mNext;
            }
            set
            {
                mNext = value;
            }
        }

        public void AddActions(string actions)
        {
            // Literal backslash-n and backslash-t sequences become real newlines and tabs, so the
            // split treats them as separators.
            actions = actions.Replace(@"\n", "\n").Replace(@"\t", "\t");
            // Empty parentheses, semicolons, commas, newlines and tabs separate names, and any run
            // of them counts as one. For example, "Open(); Close()" gives "Open", " Close" and an
            // empty trailing entry.
            string[] action_names = Regex.Split(actions, @"(?:\(\s*\)|;|,|\n|\t)+");
            // Actions already present, from the constructor or an earlier call, win, and the new
            // text is ignored.
            if (mAction.Count > 0) return;
            CLabel.BuildList(mAction, action_names);
        }
    }
}
