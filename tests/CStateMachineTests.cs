/*
 * Feeds diagram text straight to CStateMachine.ReadPlantUml and checks what it builds: state
 * order, functions, transitions, settings and messages with their line numbers, plus the generated
 * event functions. Read starts a fresh line counter and reads only the first diagram, so a text
 * that opens with @startuml counts that line as 1.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace StateEngineCrank
{
    public class CStateMachineTests
    {
        private static CStateMachine Read(string text, out CStateMachine.SCAN_RESULT result)
        {
            CStateMachine sm = new CStateMachine(KidVersion.Version.Unknown);
            int k_line = 0;
            result = sm.ReadPlantUml(new StringReader(text), ref k_line);
            return sm;
        }

        private static string[] Names(System.Collections.Generic.IEnumerable<CLabel> labels)
        {
            return labels.Select(l => l.Name).ToArray();
        }

        [Fact]
        public void DiagramGivesStatesTheirFunctionsAndTransitionsInOrder()
        {
            // Open's functions come before the initial transition, so Open is created first. [*]
            // --> Closed then moves Closed to the front, and Alarmed is appended, giving Closed,
            // Open, Alarmed. Only transitions require the initial transition first, so these lines
            // raise no message.
            CStateMachine sm = Read(@"@startuml
                title Door Lock
                Open : entry / LightOn(); StartBuzzer()
                Open : do / Blink()
                Open : exit / StopBuzzer()
                [*] --> Closed
                Closed --> Open : evOpen [KeyIsValid() && !Alarm()] / Unlock(); Log()
                Closed -> Alarmed : Radio(Tamper)
                Open --> [*] : evBreak
                @enduml", out CStateMachine.SCAN_RESULT result);

            Assert.Equal(CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, result);
            Assert.Empty(sm.Messages);
            Assert.Equal(new[] { "Closed", "Open", "Alarmed" }, Names(sm.States));
            Assert.Equal(3, sm.StateCount);
            Assert.Equal("STATE_DOOR_LOCK_CLOSED", sm.States[0].TextConstant);

            CState open = sm.States[1];
            Assert.Equal(new[] { "LightOn", "StartBuzzer" }, Names(open.Entry));
            Assert.Equal(new[] { "Blink" }, Names(open.Exec));
            Assert.Equal(new[] { "StopBuzzer" }, Names(open.Exit));
            // Open --> [*] ends the machine, so its transition has no next state.
            Assert.Null(Assert.Single(open.Transitions).Next);

            CTransition guarded = sm.States[0].Transitions[0];
            Assert.Equal("evOpen", guarded.Event.Name);
            Assert.Same(open, guarded.Next);
            // The test expects the guard back inside parentheses, and each action call as a label
            // named without its argument list.
            Assert.Equal("(KeyIsValid() && !Alarm())", guarded.Guard.ToString());
            Assert.Equal(new[] { "Unlock", "Log" }, Names(guarded.Action));

            CTransition external = sm.States[0].Transitions[1];
            // Radio(Tamper) is read as an external event; its label has no bracket, so HasGuard is
            // false.
            Assert.True(external.Event.IsExternal);
            Assert.Same(sm.States[2], external.Next);
            Assert.False(external.HasGuard);
        }

        [Fact]
        public void EventFunctionHoldsEveryTransitionThatCallsIt()
        {
            // The events Start2 and Start_2 are expected to give one function EventStart2 with a
            // case for each state they leave; [^}]* makes sure no brace closes the switch between
            // the two cases.
            CStateMachine sm = Read(@"@startuml
                title Pump
                [*] --> Idle
                Idle --> Running : Start2
                Running --> Idle : Start_2
                @enduml", out _);
            CState idle = sm.States[0];
            // A transition added straight to the list, past the parser, still has its Brake action
            // written into the generated functions.
            idle.Transitions.Add(new CTransition(idle, sm.States[1], new CEvent("Stop"), "", new CLabel("Brake")));

            string functions = new CSourceWriter().BuildG1Functions(sm);
            Assert.Matches(@"static void EventStart2\(void\)\s+\{\s+switch \(Pump_State\)\s+\{\s+case STATE_PUMP_IDLE:[^}]*case STATE_PUMP_RUNNING:", functions);
            Assert.Contains("Brake();", functions);
        }

        [Fact]
        public void InvalidGuardIsAnError()
        {
            CStateMachine sm = Read(@"@startuml
                title Door Lock
                [*] --> Closed
                Closed --> Open : evOpen [(KeyIsValid() && ]
                @enduml", out CStateMachine.SCAN_RESULT result);

            Assert.Equal(CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, result);
            Assert.StartsWith("ERROR (line 4):", Assert.Single(sm.Messages));
        }

        [Fact]
        public void DiagramsReadFromOneReaderCountLinesInTheWholeText()
        {
            StringReader reader = new StringReader(@"int first_line;
                @startuml
                @enduml
                @startuml
                title First
                [*] --> Idle
                @enduml
                int between;
                @startuml
                title Second
                [*] --> Idle
                Idle --> Busy
                @enduml
                @startuml
                title Third
                [*] --> Idle
                ");
            int k_line = 0;

            CStateMachine first = new CStateMachine(KidVersion.Version.Unknown);
            Assert.Equal(CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, first.ReadPlantUml(reader, ref k_line));
            Assert.Equal("First", first.Name);
            Assert.Empty(first.Messages);

            CStateMachine second = new CStateMachine(KidVersion.Version.Unknown);
            Assert.Equal(CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, second.ReadPlantUml(reader, ref k_line));
            Assert.StartsWith("ERROR (line 12):", Assert.Single(second.Messages));

            CStateMachine third = new CStateMachine(KidVersion.Version.Unknown);
            Assert.Equal(CStateMachine.SCAN_RESULT.UML_READ_INCOMPLETELY, third.ReadPlantUml(reader, ref k_line));
            Assert.StartsWith("ERROR (line 14):", Assert.Single(third.Messages));

            // The reader is used up, so a further read finds no diagram.
            Assert.Equal(CStateMachine.SCAN_RESULT.UML_NOT_FOUND, new CStateMachine(KidVersion.Version.Unknown).ReadPlantUml(reader, ref k_line));
        }

        [Fact]
        public void SettingsSetWhatTheyName()
        {
            // Every setting is given, so both the counter and the timer are in use. The two entry
            // functions on Closed make HasTransitionVariable true.
            CStateMachine sm = Read(@"@startuml
                title Door Lock
                ' StateVariable = Lock_Mode
                ' TraceType = DOOR
                ' CounterType = uint16
                ' CounterMax = 600
                ' TimerType = uint32
                ' TimerText = TimerNow()
                [*] --> Closed
                Closed : entry / LockBolt(); LightOff()
                @enduml", out _);

            Assert.Equal("Lock_Mode", sm.StateVariable);
            Assert.True(sm.HasCustomizedStateVariable);
            Assert.Equal("DOOR", sm.TraceType);
            Assert.True(sm.UsesCounter);
            Assert.Equal("uint16", sm.CounterType);
            Assert.Equal("600", sm.CounterMax);
            // The variable names come from the title: Door Lock gives Door_Lock plus a suffix.
            Assert.Equal("Door_Lock_Counter", sm.CounterVariable);
            Assert.True(sm.UsesTimer);
            Assert.Equal("uint32", sm.TimerType);
            Assert.Equal("TimerNow()", sm.TimerText);
            Assert.Equal("Door_Lock_Timer", sm.TimerVariable);
            Assert.True(sm.HasTransitionVariable);
            Assert.Equal("Door_Lock_Transitioned", sm.TransitionVariable);

            // CounterType without CounterMax and TimerText without TimerType each leave their
            // feature unused. One entry and one do function need no transition variable, because
            // only a list of more than one does.
            CStateMachine plain = Read(@"@startuml
                title Door Lock
                ' CounterType = uint16
                ' TimerText = TimerNow()
                [*] --> Closed
                Closed : entry / LockBolt()
                Closed : do / Blink()
                @enduml", out _);

            Assert.Equal("Door_Lock_State", plain.StateVariable);
            Assert.False(plain.HasCustomizedStateVariable);
            Assert.Equal("", plain.TraceType);
            Assert.False(plain.UsesCounter);
            Assert.False(plain.UsesTimer);
            Assert.False(plain.HasTransitionVariable);
        }
    }
}
