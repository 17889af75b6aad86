/*
 * Turns a CStateMachine model into C source text: the state and event enums, the state-machine
 * variables, the prototypes, the generated function bodies, and empty skeletons for user functions
 * that an existing file does not yet define. Each public Build method fills a StringWriter and
 * returns its text. The writer keeps only the two pad widths as state, and BuildG1Definitions
 * measures them before it writes either enum. The switch cases inside the bodies come from CCase,
 * which is handed the machine, the state or event, and an indent level. The tests that decide
 * whether Execute, Terminate or GetTimeInState exist are repeated for prototypes, and names
 * containing "__" are left out of both prototypes and skeletons.
 */
#region ================================================================================================================
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
#endregion

namespace StateEngineCrank
{
    /// <summary>Writes all the source code for a RealTime 1 custom state machine.</summary>
    internal class CSourceWriter
    {
        #region Constants and Variables -----------------------------------------------------------

        // Format strings for function prototypes
        private const string FP_BOOL_VOID = "static BOOL_TYPE {0}(void);";
        /// <summary>
        /// External event handlers take the event code as a uint8 parameter, because one handler
        /// switches over several external event constants.
        /// </summary>
        private const string FP_VOID_UINT8 = "static void {0}(uint8 event);";
        private const string FP_VOID_VOID = "static void {0}(void);";
        /// <summary>
        /// This has two slots. WriteFunctionPrototypesG1 fills the second with a literal "{0}", so
        /// the result is itself a format string that later takes the function name.
        /// </summary>
        private const string FP_TYPE_VOID = "static {0} {1}(void);";

        // Default function names
        private const string FUNCTION_EXECUTE = "Execute";
        /// <summary>
        /// These suffixes are appended to sm.TextFunction to build the generated function names,
        /// which are also the dictionary keys. For example, TextFunction "Motor" gives
        /// "MotorInitialize".
        /// </summary>
        private const string FUNCTION_GET_STATE_TIME = "GetTimeInState";
        private const string FUNCTION_INITIALIZE = "Initialize";
        private const string FUNCTION_TERMINATE = "Terminate";

        // Format strings and comment blocks for markup and enumeration code
        private const string STR_EVENT_ENUM_BEGIN = @"
//! Unique names used to identify events used in the {0}.
//! These values are not functional. They are only used for tracing state changes.
typedef enum {1}_EVENT_ENUM
{{";
        /// <summary>
        /// Doubled braces are escapes for string.Format and come out as single C braces. The {0}
        /// slot receives sm.TextConstant, which names the typedef.
        /// </summary>
        private const string STR_EVENT_ENUM_END = @"
}} {0}_EVENT_TYPE;
";

        // Format strings for application-specific customization functions
        private const string STR_FUNCTION_APP_SPEC_BOOL = @"//---------------------------------------------------------------------------------------------------------------------
/**
 *
 * @return
 */
static BOOL_TYPE {0}(void)
{{
    return FALSE;
}}

";
        /// <summary>
        /// Skeleton bodies for user functions. The BOOL variant returns FALSE so that a new guard
        /// compiles and evaluates false until it is written.
        /// </summary>
        private const string STR_FUNCTION_APP_SPEC_VOID = @"//---------------------------------------------------------------------------------------------------------------------
/**
 *
 */
static void {0}(void)
{{
}}

";

        // Format strings for state machine functions
        private const string STR_FUNCTION_EVENT_BEGIN = @"
//---------------------------------------------------------------------------------------------------------------------
/**
 * Process the {0} for the {1}.
 *
 *              >>> DO NOT MODIFY THIS FUNCTION <<<
 *
 * This function was auto-generated and must not be edited manually.
 * Change the UML used to generate this function and regenerate the source code.
 */
static void {2}(void)
{{
    switch ({3})
    {{";
        /// <summary>
        /// Each *_END template closes the switch that the matching *_BEGIN opened. CCase.WriteCases
        /// puts the case blocks between the two.
        /// </summary>
        private const string STR_FUNCTION_EVENT_END = @"        default:
            // Event is ignored for all other values of {0}.
            break;
    }}
}}";
        private const string STR_FUNCTION_EXEC_BEGIN = @"
//---------------------------------------------------------------------------------------------------------------------
/**
 * The main execution function for the {0}.
 * This function should be called periodically while the state machine is running.
 *
 *              >>> DO NOT MODIFY THIS FUNCTION <<<
 *
 * This function was auto-generated and must not be edited manually.
 * Change the UML used to generate this function and regenerate the source code.
 */
static void {1}Execute(void)
{{";
        /// <summary>
        /// {0} is the state variable, which is quoted only in the generated default comment.
        /// </summary>
        private const string STR_FUNCTION_EXEC_END = @"        default:
            // There is nothing to do for all other values of {0}.
            break;
    }}
}}";
        private const string STR_FUNCTION_EXT_EVENT_BEGIN = @"
//---------------------------------------------------------------------------------------------------------------------
/**
 * Process an external {0} event.
 *
 *              >>> DO NOT MODIFY THIS FUNCTION <<<
 *
 * This function was auto-generated and must not be edited manually.
 * Change the UML used to generate this function and regenerate the source code.
 *
 * @param event = The external event to be processed.
 */
static void {1}(uint8 event)
{{
    switch (event)
    {{";
        private const string STR_FUNCTION_EXT_EVENT_END = @"        default:
            // All other external {0} events are ignored by the {1}.
            break;
    }}
}}";
        /// <summary>
        /// The result is TimerText minus TimerVariable. Initialize stores TimerText into the
        /// variable, so the difference is the elapsed time: a reference of 1000 and a current value
        /// of 1250 return 250.
        /// </summary>
        private const string STR_FUNCTION_GET_STATE_TIME = @"
//---------------------------------------------------------------------------------------------------------------------
/**
 * The function that gets the time spent in a state for the {0}.
 * 
 *              >>> DO NOT MODIFY THIS FUNCTION <<<
 *
 * This function was auto-generated and must not be edited manually.
 * Change the UML used to generate this function and regenerate the source code.
 */
static {1} {2}GetTimeInState(void)
{{
    return ({3} - {4});
}}";
        /// <summary>
        /// {1} receives either "." or a sentence about the entry function, depending on whether the
        /// first state has Entry labels.
        /// </summary>
        private const string STR_FUNCTION_INIT_BEGIN = @"
//---------------------------------------------------------------------------------------------------------------------
/**
 * The initialization function for the {0}.
 * This function resets the state machine to the initial state{1}
 *
 *              >>> DO NOT MODIFY THIS FUNCTION <<<
 *
 * This function was auto-generated and must not be edited manually.
 * Change the UML used to generate this function and regenerate the source code.
 */
static void {2}Initialize(void)
{{";
        private const string STR_FUNCTION_TERMINATE_BEGIN = @"
//---------------------------------------------------------------------------------------------------------------------
/**
 * The termination function for the {0}.
 * This function disables the state machine. Calls to StateMachineExecute() will have no effect.
 * The StateMachineInitialize() function must be called again to restart the state machine.
 * If the current state has an exit function, it will be called.
 *
 *              >>> DO NOT MODIFY THIS FUNCTION <<<
 *
 * This function was auto-generated and must not be edited manually.
 * Change the UML used to generate this function and regenerate the source code.
 */
static void {1}Terminate(void)
{{
    switch ({2})
    {{";
        /// <summary>
        /// Unlike the other END templates, this one and the SIMPLE form do not close the function.
        /// BuildFunctionTerminate appends the trace call, the transition flag and the final brace.
        /// {0} is used twice, once in the comment and once as the state variable set to NONE.
        /// </summary>
        private const string STR_FUNCTION_TERMINATE_END = @"        default:
            // There is nothing to do for all other values of {0}.
            break;
    }}
    {0} = STATE_{1}_NONE;";
        private const string STR_FUNCTION_TERMINATE_SIMPLE = @"
//---------------------------------------------------------------------------------------------------------------------
/**
 * The termination function for the {0}.
 * This function disables the state machine. Calls to StateMachineExecute() will have no effect.
 * The StateMachineInitialize() function must be called again to restart the state machine.
 * If the current state has an exit function, it will be called.
 *
 *              >>> DO NOT MODIFY THIS FUNCTION <<<
 *
 * This function was auto-generated and must not be edited manually.
 * Change the UML used to generate this function and regenerate the source code.
 */
static void {1}Terminate(void)
{{
    // None of the states have an Exit function.
    {2} = STATE_{3}_NONE;";

        // Format strings and comment blocks for the auto-generated functions listing
        private const string STR_FUNCTIONS_CUSTOM_BEGIN = @"
// -- Private Function Prototypes used by the state machine for customization functions --
";
        private const string STR_FUNCTIONS_STANDARD_BEGIN = @"
// -- Private Function Prototypes used by the state machine for standard state machine functions --
";
        /// <summary>
        /// WriteFunctionsAppSpecificG1 searches for this banner with a regex. The dashes and equals
        /// signs must stay compatible with that pattern, or the header will be written again on
        /// every run.
        /// </summary>
        private const string STR_HEADER_CUSTOMIZATION = @"//=====================================================================================================================
//  --- Private State Machine Customization Functions -----------------------------------------------------------------
//=====================================================================================================================

";

        // Format strings and comment blocks for markup and enumeration code
        private const string STR_STATE_ENUM_BEGIN = @"
//! Unique names used to identify states of the {0}.
typedef enum {1}_STATE_ENUM
{{";
        private const string STR_STATE_ENUM_END = @"
}} {0}_STATE_TYPE;
";

        // Format strings and comment blocks for global variables
        private const string STR_VAR_COUNTER = @"
//! The counter variable for the {0}.
//! The auto-generated code automatically sets it to zero upon changing states.
//! The auto-generated code automatically increments it while running.
static {1} {2};";
        /// <summary>
        /// {1} is sm.TextConstant, so the variable's type matches the typedef name produced by
        /// STR_STATE_ENUM_END.
        /// </summary>
        private const string STR_VAR_STATE = @"
//! The state variable for the {0}.
//! State machines with a history pseudostate may write to this variable during initialization.
//! Other state machines must only write to this variable through auto-generated functions.
static {1}_STATE_TYPE {2};";
        private const string STR_VAR_TIMER = @"
//! The timer variable for the {0}.
//! The auto-generated code automatically sets it to a reference value upon changing states.
//! Use the {1}GetTimeInState() function to determine how long a state has been active.
static {2} {3};";
        private const string STR_VAR_TRANSITIONED = @"
//! The transition variable for the {0}.
//! Flag used by the state machine to track when a transition occurs in the middle of a state's
//! Entry() or Do() action that contains more than one function.
static BOOL_TYPE {1};";

        /// <summary>
        /// Pad widths for the enum labels, so that the "= n" columns line up. Only
        /// MeasureNameWidthsG1 sets them meaningfully, so they are stale until BuildG1Definitions
        /// runs.
        /// </summary>
        int Width_Event;
        int Width_State;
        #endregion

        /// <summary>Creates an instance of the source writer.</summary>
        public CSourceWriter() : base()
        {
            // Width_Event is not set here and keeps its default of zero until it is measured.
            Width_State = 0;
        }

        #region Build Methods ---------------------------------------------------------------------
        /// <summary>Creates the skeleton code for application-specific functions.</summary>
        public string BuildG1AppSpecificFunctions(CFileAuto f, CStateMachine sm)
        {
            // The existing file f is searched so that only missing functions get skeletons. The
            // returned text may be empty.
            StringWriter wr = new StringWriter();
            WriteFunctionsAppSpecificG1(wr, f, sm);
            return wr.ToString();
        }

        /// <summary>Creates the auto-generated definitions prototypes.</summary>
        public string BuildG1Definitions(CStateMachine sm, bool terminate = true)
        {
            // Measuring must come first, because WriteStateEnumG1 and WriteEventEnumG1 pad with
            // the widths it computes.
            MeasureNameWidthsG1(sm);

            StringWriter wr = new StringWriter();
            WriteStateEnumG1(wr, sm);
            // The event enum is only needed when tracing is on, because the enum values are used
            // only in LOG_ADD calls.
            if (sm.TraceType.Length > 0) WriteEventEnumG1(wr, sm);
            // A customized state variable is declared by the user, so declaring it here as well
            // would duplicate the definition.
            if (!sm.HasCustomizedStateVariable)
                wr.WriteLine(STR_VAR_STATE, sm.TextComment, sm.TextConstant, sm.StateVariable);
            if (sm.HasTransitionVariable)
                wr.WriteLine(STR_VAR_TRANSITIONED, sm.TextComment, sm.TransitionVariable);
            if (sm.UsesCounter)
                wr.WriteLine(STR_VAR_COUNTER, sm.TextComment, sm.CounterType, sm.CounterVariable);
            if (sm.UsesTimer)
                wr.WriteLine(STR_VAR_TIMER, sm.TextComment, sm.TextFunction, sm.TimerType, sm.TimerVariable);
            // Prototypes come last, after every type and variable they might reference.
            WriteFunctionPrototypesG1(wr, sm, terminate);
            return wr.ToString();
        }

        /// <summary>Creates the auto-generated state machine functions.</summary>
        public string BuildG1Functions(CStateMachine sm, bool terminate = true)
        {
            // Dictionary to capture the auto-generated functions for each state machine.
            // The dictionary eliminates duplicate labels (functions) in states and transitions.
            SortedDictionary<string, string> functions = new SortedDictionary<string, string>();
            // Add throws on a duplicate key. These four keys differ by their suffix, and the event
            // loop below checks ContainsKey before adding.
            functions.Add(sm.TextFunction + FUNCTION_INITIALIZE, BuildFunctionInitialize(sm));
            functions.Add(sm.TextFunction + FUNCTION_EXECUTE, BuildFunctionExecute(sm));
            if (sm.UsesTimer)
                functions.Add(sm.TextFunction + FUNCTION_GET_STATE_TIME, BuildFunctionTimer(sm));
            if (terminate)
                functions.Add(sm.TextFunction + FUNCTION_TERMINATE, BuildFunctionTerminate(sm));

            foreach (CState s in sm.States)
            {
                foreach (CTransition t in s.Transitions)
                {
                    // Several transitions can share one event function. Only the first one builds
                    // the body, and that body covers every state using the event.
                    if (t.Event != null && !functions.ContainsKey(t.Event.TextFunction))
                    {
                        // External events get a handler that switches on the event parameter.
                        // Internal events get a handler that switches on the current state.
                        if (t.Event.IsExternal) functions.Add(t.Event.TextFunction, BuildFunctionExternalEvent(sm, t.Event));
                        else functions.Add(t.Event.TextFunction, BuildFunctionEvent(sm, t.Event));
                    }
                }
            }

            // Output the control events
            StringWriter wr = new StringWriter();
            // Bodies come out in the sorted order of the function-name keys, not in the order they
            // were added. Empty strings mark functions that are not needed and are skipped.
            foreach (string f in functions.Values)
                if (f.Length > 0) wr.WriteLine(f);
            return wr.ToString();
        }

        /// <summary>Creates one of the auto-generated functions used to process an event.</summary>
        private string BuildFunctionEvent(CStateMachine sm, CEvent e)
        {
            // A first pass checks that some transition uses this function name. If none does, ""
            // is returned, and BuildG1Functions drops it.
            bool found = false;
            foreach (CState s in sm.States)
            {
                foreach (CTransition t in s.Transitions)
                {
                    if (t.Event != null && t.Event.TextFunction == e.TextFunction) { found = true; break; }
                }
                if (found) break;
            }
            if (!found) return "";

            StringWriter wr = new StringWriter();
            wr.WriteLine(STR_FUNCTION_EVENT_BEGIN, e.TextComment, sm.TextComment, e.TextFunction, sm.StateVariable);
            // One CCase is built per state that has at least one internal transition on this
            // event. States without one fall through to the default.
            List<CCase> StateCases = new List<CCase>();

            foreach (CState s in sm.States)
            {
                List<CTransition> ts = new List<CTransition>();
                foreach (CTransition t in s.Transitions)
                {
                    // Internal events are matched by TextFunction, as in the outer search, so two
                    // events sharing a function but differing in constant share one body.
                    if (t.Event != null && !t.Event.IsExternal && t.Event.TextFunction == e.TextFunction)
                        ts.Add(t);
                }
                if (ts.Count > 0)
                {
                    CCase sc = new CCase(s.TextConstant);
                    // Level 3 puts the transition code one level inside a case label written at
                    // level 2, which itself sits inside the switch at level 1.
                    sc.BuildStateTransitions(sm, s, ts, 3);
                    StateCases.Add(sc);
                }
            }
            
            CCase.WriteCases(wr, StateCases, 2);
            wr.WriteLine(STR_FUNCTION_EVENT_END, sm.StateVariable);
            return wr.ToString();
        }

        /// <summary>Creates one of the auto-generated functions used to process an event.</summary>
        private string BuildFunctionExternalEvent(CStateMachine sm, CEvent ext)
        {
            // A null machine, a null event or an internal event yields "", so no handler is
            // produced.
            if (sm == null || ext == null || !ext.IsExternal) return "";

            // Get the unique external events. There may be more than one state transition
            // using each external event. There may be more than one external event using
            // each function. Keep the events unique, and let the state cases be the events.
            List<string> uniques = new List<string>();
            foreach (CState s in sm.States)
            {
                foreach (CTransition t in s.Transitions)
                {
                    if (t.Event != null && t.Event.IsExternal &&
                        t.Event.TextFunction == ext.TextFunction &&
                        !uniques.Contains(t.Event.External.TextConstant)) 
                        uniques.Add(t.Event.External.TextConstant);
                }
            }
            // No transition references this handler, so the handler is not written.
            if (uniques.Count == 0) return "";

            StringWriter wr = new StringWriter();
            wr.WriteLine(STR_FUNCTION_EXT_EVENT_BEGIN, ext.TextTitle, ext.TextFunction);
            List<CCase> EventCases = new List<CCase>();
            foreach (string name in uniques)
            {
                CCase c = new CCase(name);
                // Each case is one external event constant. CCase gathers every transition that
                // uses this function and that constant.
                c.BuildExternalEvent(sm, ext.TextFunction, name, 3);
                EventCases.Add(c);
            }
            CCase.WriteCases(wr, EventCases, 2);
            wr.WriteLine(STR_FUNCTION_EXT_EVENT_END, ext.TextTitle, sm.TextComment);

            return wr.ToString();
        }

        /// <summary>Creates one of the auto-generated functions used to execute actions for the current state.</summary>
        private string BuildFunctionExecute(CStateMachine sm)
        {
            // Do not write the function if there no Exec labels, or built-in counter
            bool FunctionIsNeeded = sm.UsesCounter;
            // Execute is needed only for the counter or when some state has Exec labels.
            // WriteFunctionPrototypesG1 repeats this test, so a prototype exists exactly when a
            // body does.
            if (!FunctionIsNeeded)
                foreach (CState s in sm.States)
                    if (s.Exec.Count > 0)
                    {
                        FunctionIsNeeded = true;
                        break;
                    }
            if (!FunctionIsNeeded) return "";

            StringWriter wr = new StringWriter();
            wr.WriteLine(STR_FUNCTION_EXEC_BEGIN, sm.TextComment, sm.TextFunction);
            if (sm.UsesCounter)
            {
                // The counter saturates: it increments only while below CounterMax. With
                // CounterMax 100, a value of 100 stays at 100 instead of wrapping.
                wr.WriteLine("    if ({0} < {1})", sm.CounterVariable, sm.CounterMax);
                wr.WriteLine("    {");
                wr.WriteLine("        {0}++;", sm.CounterVariable);
                wr.WriteLine("    }");
            }
            string indent = CSrc.Indent(1);
            // Clearing the flag at the start of each pass lets a transition raised during the pass
            // be detected by the generated case code.
            if (sm.HasTransitionVariable) wr.WriteLine("{0}{1} = FALSE;", indent, sm.TransitionVariable);
            wr.WriteLine("{0}switch({1})", indent, sm.StateVariable);
            wr.WriteLine("{0}{{", indent);

            List<CCase> StateCases = new List<CCase>();
            foreach (CState s in sm.States)
            {
                if (s.Exec.Count > 0) {
                    CCase c = new CCase(s.TextConstant);
                    c.BuildStateExecute(sm, s, 3);
                    StateCases.Add(c);
                }
            }
            CCase.WriteCases(wr, StateCases, 2);
            wr.WriteLine(STR_FUNCTION_EXEC_END, sm.StateVariable);
            return wr.ToString();
        }

        /// <summary>Creates one of the auto-generated functions used to initialize the state machine.</summary>
        private string BuildFunctionInitialize(CStateMachine sm)
        {
            StringWriter wr = new StringWriter();
            // The first state in sm.States is treated as the initial state. First() throws on an
            // empty States collection.
            wr.WriteLine(STR_FUNCTION_INIT_BEGIN, 
                sm.TextComment, 
                (sm.States.First().Entry.Count == 0 ? "." : " and executes the initial state's\r\n * entry function."),
                sm.TextFunction);
            string indent = CSrc.Indent(1);
            // Setting the state before the entry functions means an entry function that
            // transitions sees the correct current state.
            wr.WriteLine(indent + "{0} = {1};", sm.StateVariable, sm.States.First().TextConstant);
            // With TraceType "U16" and initial constant "STATE_PUMP_IDLE", this emits
            // "LOG_ADD_U16(TRACE_STATE, (EVENT_NONE << 8) + STATE_PUMP_IDLE);".
            if (sm.TraceType.Length > 0) {
                wr.WriteLine(indent + CSrc.STR_LOG_INIT, 
                    sm.TraceType, sm.States.First().TextConstant);
            }
            if (sm.UsesCounter)
                wr.WriteLine(indent + "{0} = 0;", sm.CounterVariable);
            if (sm.UsesTimer)
                wr.WriteLine(indent + "{0} = {1};", sm.TimerVariable, sm.TimerText);
            // The flag is cleared only when the initial state has more than one entry function,
            // because only then can a transition occur between them.
            if (sm.States.First().Entry.Count > 1 && sm.HasTransitionVariable)
                wr.WriteLine("{0}{1} = FALSE;", indent, sm.TransitionVariable);
            // CCase writes the initial state's entry calls at indent level 1, directly in the
            // function body.
            CCase.WriteEntryFunctions(wr, sm, sm.States.First().Entry, 0, 1);
            // The flag is left TRUE after initialization, as Terminate also does.
            if (sm.HasTransitionVariable) wr.WriteLine("{0}{1} = TRUE;", indent, sm.TransitionVariable);
            wr.WriteLine("}");
            return wr.ToString();
        }

        /// <summary>Creates the auto-generated functions used to terminate the state machine.</summary>
        private string BuildFunctionTerminate(CStateMachine sm)
        {
            // Only states with Exit labels need a case in the Terminate switch. If there are none,
            // the simpler template writes no switch.
            List<CState> exits = new List<CState>();
            foreach (CState s in sm.States)
                if (s.Exit.Count > 0) exits.Add(s);

            StringWriter wr = new StringWriter();
            if (exits.Count > 0)
            {
                wr.WriteLine(STR_FUNCTION_TERMINATE_BEGIN, sm.TextComment, sm.TextFunction, sm.StateVariable);
                List<CCase> stateCases = new List<CCase>();
                foreach (CState s in exits)
                {
                    CCase c = new CCase(s.TextConstant);
                    c.BuildStateTerminate(sm, s, 3);
                    stateCases.Add(c);
                }
                CCase.WriteCases(wr, stateCases, 2);
                // {1} is sm.TextConstant, so the state is set to STATE_<constant>_NONE, the zero
                // value written by WriteStateEnumG1.
                wr.WriteLine(STR_FUNCTION_TERMINATE_END, sm.StateVariable, sm.TextConstant);
            }
            else
                wr.WriteLine(STR_FUNCTION_TERMINATE_SIMPLE, sm.TextComment, sm.TextFunction, sm.StateVariable, sm.TextConstant);

            string indent = CSrc.Indent(1);
            if (sm.TraceType.Length > 0)
            {
                // Termination logs EVENT_NONE with the NONE state in the low byte.
                wr.WriteLine(indent + CSrc.STR_LOG_TERM,
                    sm.TraceType, "EVENT_NONE", sm.TextConstant);
            }
            // The flag is set TRUE, as at the end of Initialize, and then the brace that the
            // templates left open is closed.
            if (sm.HasTransitionVariable) wr.WriteLine("{0}{1} = TRUE;", indent, sm.TransitionVariable);
            wr.WriteLine("}");
            return wr.ToString();
        }

        /// <summary>Creates the auto-generated functions used to get state timer info.</summary>
        private string BuildFunctionTimer(CStateMachine sm)
        {
            StringWriter wr = new StringWriter();
            // TimerText is both the value stored at state change and the current value subtracted
            // here, so it is written into the C code verbatim.
            wr.WriteLine(STR_FUNCTION_GET_STATE_TIME, 
                sm.TextComment, sm.TimerType, sm.TextFunction, sm.TimerText, sm.TimerVariable); 
            return wr.ToString();
        }

        /// <summary>Creates enum labels for all the names used in the state machine.</summary>
        private void MeasureNameWidthsG1(CStateMachine sm)
        {
            // Figure out how wide ot make the label field so comments line up.
            // Events are not used by all state machines, or used for all messages.
            Width_State = sm.TextConstant.Length + 11;
            // The starting width of TextConstant length + 11 is the length of "STATE_" plus
            // "_NONE" around the constant. "PUMP" gives 15, the length of "STATE_PUMP_NONE". Any
            // longer state constant widens the field.
            foreach (CState s in sm.States) if (Width_State < s.TextConstant.Length) Width_State = s.TextConstant.Length;
            // 10 is the length of "EVENT_NONE". Event names are measured only when tracing is on,
            // because only then is the event enum written.
            Width_Event = 10;
            if (sm.TraceType.Length > 0)
            {
                foreach (CState s in sm.States)
                {
                    foreach (CTransition t in s.Transitions)
                    {
                        if (t.Event != null && Width_Event < t.Event.TextConstant.Length) Width_Event = t.Event.TextConstant.Length;
                    }
                }
            }
        }

        /// <summary>Creates an enum for the events the state machine may process.</summary>
        private void WriteEventEnumG1(StringWriter wr, CStateMachine sm)
        {
            // A null writer or machine writes nothing.
            if (wr == null || sm == null) return;

            // Unique names are used because more than one state can use the same trigger.
            Dictionary<string, CEvent> uniqueEvents = new Dictionary<string, CEvent>();
            foreach (CState s in sm.States)
            {
                foreach (CTransition t in s.Transitions)
                {
                    // Uniqueness is keyed by TextConstant, unlike the function dictionaries, which
                    // are keyed by TextFunction. Two events with different constants but a shared
                    // function therefore each get their own enum value.
                    if (t.Event != null && !uniqueEvents.ContainsKey(t.Event.TextConstant))
                        uniqueEvents.Add(t.Event.TextConstant, t.Event);
                }
            }

            wr.WriteLine(STR_EVENT_ENUM_BEGIN, sm.TextComment, sm.TextConstant);
            string indent = CSrc.Indent(1);
            // EVENT_NONE is 0, so real events start at 1. The WriteLine below leaves a blank line
            // after this entry.
            wr.WriteLine(indent + "EVENT_NONE".PadRight(Width_Event) + " = 0,");
            int i = 0;
            foreach (CEvent e in uniqueEvents.Values)
            {
                wr.WriteLine();
                // Each entry is written without its newline. The next iteration's WriteLine, or
                // the leading newline of STR_EVENT_ENUM_END, ends the line, so values run 1, 2, 3
                // in the order the dictionary yields them.
                wr.Write(indent + e.TextConstant.PadRight(Width_Event) + " = {0},", ++i);
            }

            wr.Write(STR_EVENT_ENUM_END, sm.TextConstant);
        }

        /// <summary>Creates function prototypes needed by C files.</summary>
        private void WriteFunctionPrototypesG1(StringWriter wr, CStateMachine sm, bool terminate = true)
        {
            SortedDictionary<string, string> custom = new SortedDictionary<string, string>();
            SortedDictionary<string, string> standard = new SortedDictionary<string, string>();
            // This is the same Execute test as in BuildFunctionExecute, so the prototype is
            // emitted exactly when the body is.
            bool execIsNeeded = sm.UsesCounter;
            if (!execIsNeeded)
                foreach (CState s in sm.States)
                    if (s.Exec.Count > 0) { execIsNeeded = true; break; }
            custom.Add(sm.TextFunction + FUNCTION_INITIALIZE, FP_VOID_VOID);
            if (execIsNeeded) custom.Add(sm.TextFunction + FUNCTION_EXECUTE, FP_VOID_VOID);
            if (terminate) custom.Add(sm.TextFunction + FUNCTION_TERMINATE, FP_VOID_VOID);

            string prototype;
            if (sm.UsesTimer)
            {
                // With TimerType "uint32", this gives "static uint32 {0}(void);", which the output
                // loop later formats with the function name.
                prototype = string.Format(FP_TYPE_VOID, sm.TimerType, "{0}");
                custom.Add(sm.TextFunction + FUNCTION_GET_STATE_TIME, prototype);
            }

            foreach (CState s in sm.States)
            {
                // The first occurrence of a name wins. Entry, Exec and Exit labels of each state
                // are recorded before its guards and actions.
                foreach (CLabel l in s.Entry)
                    if (!standard.ContainsKey(l.TextFunction)) standard.Add(l.TextFunction, FP_VOID_VOID);
                foreach (CLabel l in s.Exec)
                    if (!standard.ContainsKey(l.TextFunction)) standard.Add(l.TextFunction, FP_VOID_VOID);
                foreach (CLabel l in s.Exit)
                    if (!standard.ContainsKey(l.TextFunction)) standard.Add(l.TextFunction, FP_VOID_VOID);

                foreach (CTransition t in s.Transitions)
                {
                    // Event handlers share the dictionary of generated functions. The signature
                    // depends on whether the event is external.
                    if (t.Event != null && !custom.ContainsKey(t.Event.TextFunction))
                        custom.Add(t.Event.TextFunction, t.Event.IsExternal ? FP_VOID_UINT8: FP_VOID_VOID);
                    if (t.HasGuard)
                    {
                        // Guard functions return BOOL_TYPE, so their prototypes use the boolean
                        // format.
                        foreach (string f in t.Guard.GetFunctionNames())
                            if (!standard.ContainsKey(f)) standard.Add(f, FP_BOOL_VOID);
                    }
                    foreach (CLabel label in t.Action)
                        if (!standard.ContainsKey(label.TextFunction)) standard.Add(label.TextFunction, FP_VOID_VOID);
                }
            }

            // Entries of the standard dictionary (state, guard and action functions) are printed
            // under the customization heading. The generated functions in custom follow under the
            // standard heading.
            wr.Write(STR_FUNCTIONS_CUSTOM_BEGIN);
            foreach (var entry in standard)
                if (!entry.Key.Contains("__")) wr.WriteLine(entry.Value, entry.Key);
            wr.Write(STR_FUNCTIONS_STANDARD_BEGIN);
            foreach (var entry in custom)
                if (!entry.Key.Contains("__")) wr.WriteLine(entry.Value, entry.Key);
        }

        /// <summary>Creates code for the support files in the "Customization" section.</summary>
        public void WriteFunctionsAppSpecificG1(StringWriter wr, CFileAuto f, CStateMachine sm)
        {
            // Compile a dictionary of names that follows the rules of GenerateCountAppSpecific().
            SortedDictionary<string, bool> functions = new SortedDictionary<string, bool>();
            // The bool records the return type: true for guard functions (BOOL_TYPE) and false for
            // void actions. The first occurrence decides it.
            foreach (CState s in sm.States)
            {
                foreach (CLabel l in s.Entry) if (!functions.ContainsKey(l.TextFunction)) functions.Add(l.TextFunction, false);
                foreach (CLabel l in s.Exec) if (!functions.ContainsKey(l.TextFunction)) functions.Add(l.TextFunction, false);
                foreach (CLabel l in s.Exit) if (!functions.ContainsKey(l.TextFunction)) functions.Add(l.TextFunction, false);
                foreach (CTransition t in s.Transitions)
                {
                    if (t.HasGuard)
                    {
                        foreach (string name in t.Guard.GetFunctionNames())
                            if (!functions.ContainsKey(name)) functions.Add(name, true);
                    }
                    foreach (CLabel label in t.Action)
                        if (!functions.ContainsKey(label.TextFunction)) functions.Add(label.TextFunction, false);
                }
            }

            // Add skeleton functions for those that do not already exist.
            string regex;
            StringWriter ss = new StringWriter();
            // Iteration follows the sorted names, so skeletons are appended in sorted name order.
            foreach (var pair in functions)
            {
                if (!pair.Key.Contains("__"))
                {
                    if (pair.Value)
                    {
                        // This matches a definition line in f. The line must start after a CR or
                        // LF, may have "static" before or after the return type, must have
                        // "Name(void)", may carry a trailing // comment, and must end at a line
                        // break. A prototype ending in ";" does not match, so only real
                        // definitions suppress a skeleton.
                        regex = "[\\r\\n]\\s*(static\\s+)?BOOL_TYPE\\s+(static\\s+)?" +
                            pair.Key + "\\s*\\(\\s*void\\s*\\)\\s*(//.*)?[\\r\\n]";
                        // The function is absent from the file, so a skeleton is queued in ss
                        // rather than written directly. This lets the header be decided after all
                        // skeletons are known.
                        if (!f.Find(regex, RegexOptions.None).Success) ss.WriteLine(STR_FUNCTION_APP_SPEC_BOOL, pair.Key);
                    }
                    else
                    {
                        regex = "[\\r\\n]\\s*(static\\s+)?void\\s+(static\\s+)?" +
                            pair.Key + "\\s*\\(\\s*void\\s*\\)\\s*(//.*)?[\\r\\n]";
                        if (!f.Find(regex, RegexOptions.None).Success) ss.WriteLine(STR_FUNCTION_APP_SPEC_VOID, pair.Key);
                    }
                }
            }

            // If functions do not exist, add the app-specific section header if not already present.
            if (ss.ToString().Length == 0) return;
            // Returning early leaves wr untouched when nothing is missing, so no header is
            // written. Otherwise this regex looks for the customization banner with any run of
            // "=", "-" or spaces around its title.
            regex = @"[\r\n]//=+[\r\n]+//[-= ]+Private State Machine Customization Functions[-= ]+[\r\n]";
            // The banner is added only when the file lacks it, and it is placed before the queued
            // skeletons.
            if (!f.Find(regex, RegexOptions.None).Success) wr.WriteLine(STR_HEADER_CUSTOMIZATION);
            wr.Write(ss.ToString());
        }

        /// <summary>Creates an indented block of code for guards on automatic transitions.</summary>
        private void WriteGuardGroupIfTest(StringWriter wr, CGuard guard, string indent)
        {
            // A simple guard is written as its text. A group is wrapped in parentheses, with its
            // members joined by " ||" or " &&" and a line break.
            if (guard.IsSimple)
            {
                wr.Write(guard.SimpleGuard);
            }
            else
            {
                wr.Write("(");
                foreach (CGuard g in guard.Guards)
                {
                    if (g != guard.Guards.First()) wr.Write(indent);
                    // Nested groups get one extra space of indent, so each level of parentheses
                    // lines up one column further right.
                    WriteGuardGroupIfTest(wr, g, indent + " ");
                    // An OR group of A and B yields "(A ||", a line break, then indent + "B)". The
                    // separator goes on every member except the last.
                    if (g != guard.Guards.Last()) wr.WriteLine(guard.IsOrGroup ? " ||" : " &&");
                }
                wr.Write(")");
            }
        }

        /// <summary>Creates an enum for a state machine's states.</summary>
        private void WriteStateEnumG1(StringWriter wr, CStateMachine sm)
        {
            // Values are NONE = 0, then 1..n in sm.States order, then END. State 1 is the initial
            // state, matching BuildFunctionInitialize's use of First().
            wr.WriteLine(STR_STATE_ENUM_BEGIN, sm.TextComment, sm.TextConstant);
            string indent = CSrc.Indent(1);
            // This label sets the minimum width, which is why MeasureNameWidthsG1 adds 11 to the
            // constant's length.
            wr.WriteLine(indent + ("STATE_" + sm.TextConstant + "_NONE").PadRight(Width_State) + " = 0,");
            int i = 0;
            foreach (CState s in sm.States)
            {
                wr.WriteLine();
                // As in the event enum, each entry's line is ended by the next WriteLine, so the
                // marker below lands on the same line as value 1.
                wr.Write(indent + s.TextConstant.PadRight(Width_State) + " = {0},", ++i);
                if (i == 1)
                {
                    // For widths under 42, the padding puts the initial-state marker at the same
                    // column whatever Width_State is. Wider labels push it further right.
                    if (Width_State < 42) wr.Write(new string(' ', 42 - Width_State));
                    wr.Write(" //!< (initial_state)");
                }
            }
            wr.WriteLine();
            wr.WriteLine();
            // END is StateCount + 1, which is one past the last numbered state when StateCount
            // equals the number of states written above.
            wr.Write(indent + ("STATE_" + sm.TextConstant + "_END").PadRight(Width_State) + " = {0}", sm.StateCount + 1);
            wr.Write(STR_STATE_ENUM_END, sm.TextConstant);
        }
        #endregion
    }
}
