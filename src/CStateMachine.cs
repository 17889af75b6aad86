/**
 *  
 *  \file       CStateMachine.cs
 *  \brief      A state machine read from a PlantUML state diagram.
 *  \details    Reads one diagram at a time from the text of a C file: its title, states,
 *              transitions, entry/do/exit functions and the settings written in its comments.
 */

using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace StateEngineCrank
{
    /// <summary>
    /// One state machine, named by its diagram's title. The initial state is always States[0].
    /// </summary>
    internal class CStateMachine : CLabel
    {
        public enum SCAN_RESULT
        {
            UML_NOT_FOUND,
            UML_READ_INCOMPLETELY,
            UML_READ_COMPLETELY
        }

        // "' Name = value" in a comment line of the diagram.
        private const string RX_SETTING = @"^'\s*(\w+)\s*=\s*(.*)$";
        // "State : entry / Functions", with "do" or "exit" in place of "entry".
        private const string RX_STATE_FUNCTIONS = @"^(\w+)\s*:\s*(entry|do|exit)\s*/(.*)$";
        private const string RX_TITLE = @"^title\s+(.+)$";
        // "From --> Next : label" or "From -> Next : label", where either state may be "[*]".
        private const string RX_TRANSITION = @"^(\[\*\]|\w+)\s*--?>\s*(\[\*\]|\w+)\s*(:(.*))?$";
        // "event [guard] / actions", each part optional: group 1 the event, 3 the guard, 5 the
        // actions.
        private const string RX_TRANSITION_LABEL = @"^([^\[\]/]*?)\s*(\[([^\]]*)\])?\s*(/(.*))?$";

        private string mCounterMax;
        private string mCounterType;
        private bool mHasInitial;
        private List<string> mMessages;
        private string mStateVariable;
        private List<CState> mStates;
        private string mTimerText;
        private string mTimerType;
        private string mTraceType;

        /// <summary>
        /// Only one version of the generated code exists, so the version changes nothing.
        /// </summary>
        public CStateMachine(KidVersion.Version version)
            : base("")
        {
            mCounterMax = "";
            mCounterType = "";
            mHasInitial = false;
            mMessages = new List<string>();
            mStateVariable = "";
            mStates = new List<CState>();
            mTimerText = "";
            mTimerType = "";
            mTraceType = "";
        }

        public string CounterMax
        {
            get { return mCounterMax; }
        }

        public string CounterType
        {
            get { return mCounterType; }
        }

        public string CounterVariable
        {
            get { return TextVariable + "_Counter"; }
        }

        /// <summary>
        /// True when the diagram names a state variable that the user's code declares itself.
        /// </summary>
        public bool HasCustomizedStateVariable
        {
            get { return mStateVariable.Length > 0; }
        }

        /// <summary>
        /// True when a state has more than one entry or more than one do function, so a
        /// transition in the middle of them must be tracked.
        /// </summary>
        public bool HasTransitionVariable
        {
            get
            {
                foreach (CState state in mStates)
                {
                    if (state.Entry.Count > 1 || state.Exec.Count > 1) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Each message reads "ERROR (line N): text", N the line of the text at fault.
        /// </summary>
        public List<string> Messages
        {
            get { return mMessages; }
        }

        public int StateCount
        {
            get { return mStates.Count; }
        }

        /// <summary>
        /// The initial state first, then the others in the order they first appear.
        /// </summary>
        public List<CState> States
        {
            get { return mStates; }
        }

        public string StateVariable
        {
            get { return HasCustomizedStateVariable ? mStateVariable : TextVariable + "_State"; }
        }

        /// <summary>
        /// The C expression that reads the time, e.g. "TimerNow()".
        /// </summary>
        public string TimerText
        {
            get { return mTimerText; }
        }

        public string TimerType
        {
            get { return mTimerType; }
        }

        public string TimerVariable
        {
            get { return TextVariable + "_Timer"; }
        }

        /// <summary>
        /// Empty when the state changes are not traced.
        /// </summary>
        public string TraceType
        {
            get { return mTraceType; }
        }

        public string TransitionVariable
        {
            get { return TextVariable + "_Transitioned"; }
        }

        public bool UsesCounter
        {
            get { return mCounterType.Length > 0 && mCounterMax.Length > 0; }
        }

        public bool UsesTimer
        {
            get { return mTimerType.Length > 0 && mTimerText.Length > 0; }
        }

        /// <summary>
        /// Reads the next diagram from reader. k_line counts every line read, so over several calls
        /// on one reader it stays the line number in the whole text. Errors go to Messages and
        /// reading goes on; an empty diagram (no title and no state) is passed over.
        /// </summary>
        public SCAN_RESULT ReadPlantUml(TextReader reader, ref int k_line)
        {
            int k_start = 0;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                k_line++;
                line = line.Trim();
                if (k_start == 0)
                {
                    // Lines before the diagram are the rest of the C file.
                    if (line.StartsWith("@startuml")) k_start = k_line;
                }
                else if (line.StartsWith("@enduml"))
                {
                    if (Name.Length > 0 && mStates.Count > 0) return SCAN_RESULT.UML_READ_COMPLETELY;
                    if (Name.Length > 0 || mStates.Count > 0)
                    {
                        AddError(k_start, "The diagram needs a title and at least one state.");
                        return SCAN_RESULT.UML_READ_INCOMPLETELY;
                    }
                    k_start = 0;
                }
                else
                {
                    ReadStatement(line, k_line);
                }
            }

            if (k_start > 0)
            {
                AddError(k_start, "The diagram has no @enduml.");
                return SCAN_RESULT.UML_READ_INCOMPLETELY;
            }
            return SCAN_RESULT.UML_NOT_FOUND;
        }

        private void AddError(int k_line, string text)
        {
            mMessages.Add(string.Format("ERROR (line {0}): {1}", k_line, text));
        }

        /// <summary>
        /// Finds the state by its name, or adds a new one at the end of States.
        /// </summary>
        private CState GetState(string name)
        {
            CState state = mStates.Find(s => s.Name == name);
            if (state == null)
            {
                state = new CState(name, this);
                mStates.Add(state);
            }
            return state;
        }

        private void ReadSetting(string name, string value)
        {
            switch (name)
            {
                case "StateVariable": mStateVariable = value; break;
                case "TraceType": mTraceType = value; break;
                case "CounterType": mCounterType = value; break;
                case "CounterMax": mCounterMax = value; break;
                case "TimerType": mTimerType = value; break;
                case "TimerText": mTimerText = value; break;
            }
        }

        /// <summary>
        /// Reads one trimmed line of the diagram.
        /// </summary>
        private void ReadStatement(string line, int k_line)
        {
            Match m;
            if (line.Length == 0 || line.StartsWith("'"))
            {
                m = Regex.Match(line, RX_SETTING);
                if (m.Success) ReadSetting(m.Groups[1].Value, m.Groups[2].Value.Trim());
                return;
            }

            m = Regex.Match(line, RX_TRANSITION);
            if (m.Success)
            {
                ReadTransition(m.Groups[1].Value, m.Groups[2].Value, m.Groups[4].Value.Trim(), k_line);
                return;
            }

            m = Regex.Match(line, RX_STATE_FUNCTIONS);
            if (m.Success)
            {
                CState state = GetState(m.Groups[1].Value);
                // A transition splits the list as it splits its own actions.
                CTransition functions = new CTransition(null, null);
                functions.AddActions(m.Groups[3].Value);
                if (m.Groups[2].Value == "entry") state.Entry.AddRange(functions.Action);
                else if (m.Groups[2].Value == "do") state.Exec.AddRange(functions.Action);
                else state.Exit.AddRange(functions.Action);
                return;
            }

            m = Regex.Match(line, RX_TITLE);
            if (m.Success)
            {
                Name = m.Groups[1].Value.Trim();
                return;
            }

            AddError(k_line, "Not a statement of a state diagram: " + line);
        }

        private void ReadTransition(string from, string next, string label, int k_line)
        {
            if (from == "[*]")
            {
                if (next == "[*]")
                {
                    AddError(k_line, "[*] --> [*] is not an initial transition.");
                }
                else if (mHasInitial)
                {
                    AddError(k_line, "The diagram has a second initial transition.");
                }
                else
                {
                    CState initial = GetState(next);
                    mStates.Remove(initial);
                    mStates.Insert(0, initial);
                    mHasInitial = true;
                    if (label.Length > 0) AddError(k_line, "The initial transition takes no event, guard or actions.");
                }
                return;
            }

            CState state = GetState(from);
            Match m = Regex.Match(label, RX_TRANSITION_LABEL);
            if (!m.Success)
            {
                AddError(k_line, "The transition's label is not \"event [guard] / actions\".");
                return;
            }

            string event_text = m.Groups[1].Value;
            CTransition t = new CTransition(state, next == "[*]" ? null : GetState(next), event_text.Length > 0 ? new CEvent(event_text) : null, m.Groups[3].Value);
            t.AddActions(m.Groups[5].Value);
            state.Transitions.Add(t);

            if (t.Event == null) AddError(k_line, "The transition has no event.");
            if (t.HasGuard && !t.Guard.IsValid) AddError(k_line, "The guard is not valid: " + m.Groups[3].Value);
            if (!mHasInitial) AddError(k_line, "The transition comes before the initial transition.");
        }
    }
}
