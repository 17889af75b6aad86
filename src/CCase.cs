/**
 *  
 *  \file       CCase.cs
 *  \brief      A 'case' in the 'switch' statement that contains a label and its code.
 *  \details    This inherits from CLabel because a 'case' both contains and builds it own label.
 */

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace StateEngineCrank
{
     /// <summary>
     /// CCase pairs a label taken from CLabel (its Name becomes the case label) with mCode, the
     /// generated body written under that label; each Build method fills mCode and WriteCases emits
     /// a list of cases.
     /// </summary>
     internal class CCase : CLabel
    {
        /// <summary>
        /// Holds the whole body text of this case, indentation and closing "break;" included. Each
        /// Build method replaces it, and it stays null until a Build call gets past its argument
        /// checks.
        /// </summary>
        private string mCode;
        /// <summary>
        /// Set by WriteCases when an earlier case in the same list has identical Code, so this
        /// case's label has already been written and its body must not be written again.
        /// </summary>
        private bool mDuplicate;


        public CCase(string name = "")      // = "" for C++11 compatibility
            : base(name)
        {
            mDuplicate = false;
        }


        public string Code
        {
            get { return mCode; }
            set { mCode = value; }
        }


        public bool Duplicate
        {
            get { return mDuplicate; }
            set { mDuplicate = value; }
        }


        /// <summary>
        /// Walks the list in order and writes each case that is not a duplicate. Its label comes
        /// first, then the labels of all later cases with the same Code, which are marked Duplicate
        /// so the outer loop skips them, then the shared body once. Example: cases A, B, C where A
        /// and C have equal code give "case A:", "case C:", A's code, then "case B:" and B's code.
        /// The Duplicate flags stay set on the listed objects after the call.
        /// </summary>
        public static void WriteCases(StringWriter wr, List<CCase> cases, int il)
        {
            // Only the case labels use this indent; bodies are written as stored, so their
            // indentation must already be inside Code.
            string spaces = CSrc.Indent(il);

            for (int i = 0; i < cases.Count(); ++i)
            {
                if (cases[i].Duplicate)
                {
                    continue;
                }

                wr.WriteLine("{0}case {1}:", spaces, cases[i].Name);
                // Starts after i because every earlier case has already been either written or
                // grouped.
                for (int j = i + 1; j < cases.Count(); ++j)
                {
                    // Exact string equality, so bodies that differ only in whitespace stay
                    // separate cases.
                    if (cases[i].Code == cases[j].Code)
                    {
                        cases[j].Duplicate = true;
                        wr.WriteLine("{0}case {1}:", spaces, cases[j].Name);
                    }
                }

                wr.WriteLine(cases[i].Code);
            }
        }


        /// <summary>
        /// Builds, as this case's body, a nested switch on the machine's state variable for one
        /// external event. Each state with at least one transition on an external event whose
        /// TextConstant equals event_name gets an inner case. Layout: switch braces at il, inner
        /// labels at il+1, inner bodies at il+2. It returns without touching mCode when sm is null
        /// or either name is empty.
        /// </summary>
        public void BuildExternalEvent(CStateMachine sm, string function_name, string event_name, int il)
        {
            if (sm == null || function_name == "" || event_name == "")
            {
                return;
            }

            string spaces = CSrc.Indent(il);
            StringWriter wr = new StringWriter();
            wr.WriteLine("{0}switch ({1})", spaces, sm.StateVariable);
            wr.WriteLine("{0}{{", spaces);

            List<CCase> func_cases = new List<CCase>();
            foreach (CState state in sm.States)
            {
                List<CTransition> transitions = new List<CTransition>();
                foreach (CTransition trans in state.Transitions)
                {
                    // Transitions with no event are skipped. Matching compares constant-style
                    // text, so the event_name passed in must already be in that form.
                    if (trans.Event != null && trans.Event.IsExternal && trans.Event.External.TextConstant == event_name)
                    {
                        transitions.Add(trans);
                    }
                }

                if (transitions.Count > 0)
                {
                    CCase c = new CCase(state.TextConstant);
                    // The inner case builds its own if/else chain from only the matching
                    // transitions.
                    c.BuildStateTransitions(sm, state, transitions, il + 2);
                    func_cases.Add(c);
                }
            }
            // States whose transition bodies come out identical share one body under several
            // labels.
            WriteCases(wr, func_cases, il + 1);

            // States with no transition on this event fall through to default and change nothing.
            wr.WriteLine("{0}default:", CSrc.Indent(il + 1));
            wr.WriteLine("{0}// Event is ignored for all other values of {1}.", CSrc.Indent(il + 2), sm.StateVariable);
            wr.WriteLine("{0}break;", CSrc.Indent(il + 2));

            wr.WriteLine("{0}}}", spaces);
            // This break closes the outer case that holds the nested switch.
            wr.WriteLine("{0}break;", spaces);

            mCode = wr.ToString();
        }

        /// <summary>
        /// The body calls the state's exec functions through the nested scheme of
        /// WriteExecFunctions and then breaks. It returns early on a null machine or state.
        /// </summary>
        public void BuildStateExecute(CStateMachine sm, CState state, int il)
        {
            if (sm == null || state == null)
            {
                return;
            }

            string spaces = CSrc.Indent(il);
            StringWriter wr = new StringWriter();
            WriteExecFunctions(wr, sm, state.Exec, 0, il);
            wr.WriteLine(spaces + "break;");
            mCode = wr.ToString();
        }

        /// <summary>
        /// The body calls every exit function of the state in list order and then breaks. It makes
        /// no state change.
        /// </summary>
        public void BuildStateTerminate(CStateMachine sm, CState state, int il)
        {
            if (sm == null || state == null)
            {
                return;
            }

            string spaces = CSrc.Indent(il);
            StringWriter wr = new StringWriter();
            foreach (CLabel exit in state.Exit)
            {
                // PadRight lines the trailing comment up at column CSrc.COL_COMMENT unless the call is
                // longer than that.
                wr.WriteLine(string.Format(spaces + "{0}(); ", exit.TextFunction).PadRight(CSrc.COL_COMMENT) + "// Exit function.");
            }
            wr.WriteLine(spaces + "break;");
            mCode = wr.ToString();
        }

        /// <summary>
        /// Turns the transitions of one state into an if / else if chain. Each guarded transition
        /// adds a branch. An unguarded transition after a guarded one becomes the final else, and
        /// one with no guarded transition before it is written unconditionally at il without
        /// braces. Example: [guard g1, guard g2, none] gives "if g1 {…} else if g2 {…} else {…}
        /// break;". A null or empty list leaves mCode unchanged.
        /// </summary>
        public void BuildStateTransitions(CStateMachine sm, CState state, List<CTransition> transitions, int il)
        {
            if (sm == null || state == null || transitions == null || transitions.Count == 0)
            {
                return;
            }

            string spaces = CSrc.Indent(il);
            StringWriter wr = new StringWriter();

            // Becomes true once a guarded "if" has been written, so later branches are prefixed
            // with "else".
            bool sub_if = false;
            foreach (CTransition trans in transitions)
            {
                if (trans.HasGuard)
                {
                    if (trans.Guard.IsSimple)
                    {
                        wr.WriteLine("{0}{1}if {2}", spaces, sub_if ? "else " : "", trans.Guard.SimpleGuard);
                    }
                    else
                    {
                        wr.Write("{0}{1}if ", spaces,  sub_if ? "else " : "");
                        // Continuation lines of a multi-line guard are indented one level deeper.
                        // When the line starts with "else ", five extra spaces keep them aligned
                        // under the longer prefix.
                        WriteGuardGroupIfTest(wr, trans.Guard, CSrc.Indent(il + 1) + (sub_if ? "     " : ""));
                        wr.WriteLine();
                    }
                    wr.WriteLine("{0}{{", spaces);
                    WriteStateChange(wr, sm, trans, il + 1);
                    wr.WriteLine("{0}}}", spaces);
                    sub_if = true;
                }
                else if (sub_if)
                {
                    wr.WriteLine("{0}else", spaces);
                    wr.WriteLine("{0}{{", spaces);
                    WriteStateChange(wr, sm, trans, il + 1);
                    wr.WriteLine("{0}}}", spaces);
                }
                else
                {
                    WriteStateChange(wr, sm, trans, il);
                }
            }
            wr.WriteLine("{0}break;", spaces);
            mCode = wr.ToString();
        }


        /// <summary>
        /// Recursively writes the call for entries[index]. If more entries remain and the machine
        /// has a transition variable, it wraps the rest in "if (var == FALSE) { … }" one level
        /// deeper. Example with E1, E2, E3: "E1(); if (var == FALSE) { E2(); if (var == FALSE) {
        /// E3(); } }". Without the variable all three calls sit at the same indent. Callers start
        /// with index 0, and an empty list writes nothing.
        /// </summary>
        public static void WriteEntryFunctions(StringWriter wr, CStateMachine sm, List<CLabel> entries, int index, int il)
        {
            if (entries.Count == 0)
            {
                return;
            }

            string spaces = CSrc.Indent(il);
            wr.WriteLine(string.Format(spaces + "{0}(); ", entries[index].TextFunction).PadRight(CSrc.COL_COMMENT) + "// Entry Function.");

            ++index;
            if (index < entries.Count)
            {
                if (sm.HasTransitionVariable)
                {
                    wr.WriteLine("{0}if ({1} == FALSE)", spaces, sm.TransitionVariable);
                    wr.WriteLine(spaces + "{");
                    WriteEntryFunctions(wr, sm, entries, index, il + 1);
                    wr.WriteLine(spaces + "}");
                }
                else
                {
                    WriteEntryFunctions(wr, sm, entries, index, il);
                }
            }
        }


        /// <summary>
        /// Uses the same nesting and recursion as WriteEntryFunctions, applied to a state's exec
        /// ("Do") functions.
        /// </summary>
        private void WriteExecFunctions(StringWriter wr, CStateMachine sm, List<CLabel> execs, int index, int il)
        {
            if (execs.Count == 0)
            {
                return;
            }

            string spaces = CSrc.Indent(il);
            wr.WriteLine(string.Format(spaces + "{0}(); ", execs[index].TextFunction).PadRight(CSrc.COL_COMMENT) + "// Do function.");

            ++index;
            if (index < execs.Count)
            {
                if (sm.HasTransitionVariable)
                {
                    wr.WriteLine("{0}if ({1} == FALSE)", spaces, sm.TransitionVariable);
                    wr.WriteLine(spaces + "{");
                    WriteExecFunctions(wr, sm, execs, index, il + 1);
                    wr.WriteLine(spaces + "}");
                }
                else
                {
                    WriteExecFunctions(wr, sm, execs, index, il);
                }
            }
        }

        /// <summary>
        /// Writes a guard as a parenthesized boolean test that follows the caller's "if ". A simple
        /// guard writes SimpleGuard, which brings its own parentheses. A group writes each operand
        /// on its own line ending in " &amp;&amp;" or " ||", and each nesting level adds one space
        /// to the indent. Example: A &amp;&amp; (B || C) gives "((A() == TRUE) &amp;&amp;", then
        /// indent + "((B() == TRUE) ||", then indent + " " + "(C() == TRUE)))".
        /// </summary>
        private void WriteGuardGroupIfTest(StringWriter wr, CGuard guard, string indent)
        {
            if (guard.IsSimple)
            {
                wr.Write(guard.SimpleGuard);
            }
            else
            {
                wr.Write("(");
                foreach (CGuard subguard in guard.Guards)
                {
                    // The first operand continues the current line, so only later operands get the
                    // indent prefix.
                    if (subguard != guard.Guards.First())
                    {
                        wr.Write(indent);
                    }
                    WriteGuardGroupIfTest(wr, subguard, indent + " ");
                    if (subguard != guard.Guards.Last())
                    {
                        wr.WriteLine(guard.IsOrGroup ? " ||": " &&");
                    }
                }
                wr.Write(")");
            }
        }
            

        /// <summary>
        /// Writes the code for one transition in this order: exit functions of the source state,
        /// transition actions, assignment of the next state, optional trace, counter reset, timer
        /// reload, clearing of the transition flag, entry functions of the new state. It ends by
        /// setting the flag to TRUE. A null Next produces the machine's STATE_&lt;constant&gt;_NONE
        /// value, which stops execution.
        /// </summary>
        private void WriteStateChange(StringWriter wr, CStateMachine sm, CTransition t, int il)
        {
            if (wr == null || sm == null || t == null)
            {
                return;
            }

            string spaces = CSrc.Indent(il);

            // Exits and actions are written only when the transition records a source state.
            if (t.From != null)
            {
                foreach (CLabel exit in t.From.Exit)
                {
                    wr.WriteLine(string.Format(spaces + "{0}(); ", exit.TextFunction).PadRight(CSrc.COL_COMMENT) + "// Exit function.");
                }

                foreach (CLabel action in t.Action)
                {
                    wr.WriteLine(string.Format(spaces + "{0}(); ", action.TextFunction).PadRight(CSrc.COL_COMMENT) + "// Transition action function.");
                }
            }

            if (t.Next != null)
            {
                wr.WriteLine("{0}{1} = {2};", spaces, sm.StateVariable, t.Next.TextConstant);

                if (sm.TraceType.Length > 0)
                {
                    wr.WriteLine(spaces + CSrc.STR_LOG_MESSAGE, sm.TraceType, t.Event.TextConstant, t.Next.TextConstant);
                }

                if (sm.UsesCounter)
                {
                    wr.WriteLine("{0}{1} = 0;", spaces, sm.CounterVariable);
                }

                if (sm.UsesTimer)
                {
                    wr.WriteLine("{0}{1} = {2};", spaces, sm.TimerVariable, sm.TimerText);
                }

                // The flag is cleared only when the new state has two or more entry functions,
                // because only then does WriteEntryFunctions emit checks of it.
                if (t.Next.Entry.Count > 1 && sm.HasTransitionVariable)
                {
                    wr.WriteLine("{0}{1} = FALSE;", spaces, sm.TransitionVariable);
                }

                WriteEntryFunctions(wr, sm, t.Next.Entry, 0, il);
            }
            else
            {
                wr.WriteLine(string.Format(spaces + "{0} = STATE_{1}_NONE; ", sm.StateVariable, sm.TextConstant).PadRight(CSrc.COL_COMMENT) + string.Format("// Terminate {0} execution.", sm.TextComment));
                if (sm.TraceType.Length > 0)
                {
                    wr.WriteLine(spaces + CSrc.STR_LOG_TERM, sm.TraceType, t.Event.TextConstant, sm.TextConstant);
                }
            }

            // Set last, after any entry calls, so the nested FALSE checks written for entry and
            // exec functions skip the remaining calls in generated code once a transition has run.
            if (sm.HasTransitionVariable)
            {
                wr.WriteLine("{0}{1} = TRUE;", spaces, sm.TransitionVariable);
            }
        }
    }
}
