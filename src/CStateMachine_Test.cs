/*
 * Runs a table of PlantUML snippets through CStateMachine.ReadPlantUml and throws on the first
 * case whose outcome differs from what the table expects. Each case is parsed by a fresh machine
 * reading from a StringReader. Three things are checked in turn: the returned SCAN_RESULT, the
 * number of entries in Messages, and then, message by message, the line number in a leading
 * WARNING or ERROR tag. Nothing is returned, so a call that completes means every case matched.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace StateEngineCrank
{
    class CStateMachine_Test
    {
        public void Test()
        {
            // One-based case counter, incremented before use so that the first failure reads Test
            // #1.
            int k = 0;
            foreach (Test_Data a in Data)
            {
                ++k;
                string message = String.Format("Test #{0} failed:\r\n", k);
                // The verbatim strings in Data open with a line break, so their first line is
                // empty.
                StringReader reader = new StringReader(a.PlantUml);
                // Line counter passed by ref to ReadPlantUml; it starts at zero for each case
                // because each case is read from its own reader.
                int k_line = 0;

                // A new machine per case keeps the Messages and parsed content of one case out of
                // the next.
                CStateMachine t = new CStateMachine(KidVersion.Version.Unknown);
                CStateMachine.SCAN_RESULT result = t.ReadPlantUml(reader, ref k_line);
                if (result != a.Result)
                {
                    throw new Exception(message + String.Format("Result: expected {0}, got {1}", a.Result, result));
                }
                // The count is checked first so that the loop below can index ErrLine without
                // running past its end. The exception lists every message to show what the parser
                // reported.
                if (t.Messages.Count != a.ErrLine.Length)
                {
                    throw new Exception(message + String.Format("Messages: expected {0}, got {1}:\r\n{2}", a.ErrLine.Length, t.Messages.Count, String.Join("\r\n", t.Messages)));
                }
                for (int k_message = 0; k_message < t.Messages.Count; k_message++)
                {
                    Match m = Regex.Match(t.Messages[k_message], "^(WARNING|ERROR) \\(line (\\d+)\\):");
                    // The comparison is textual, hence ToString on the expected value, and
                    // messages must come in the same order as ErrLine.
                    if (!m.Success || m.Groups[2].Value != a.ErrLine[k_message].ToString())
                    {
                        throw new Exception(message + String.Format("Message #{0}: expected line {1}, got \"{2}\"", k_message + 1, a.ErrLine[k_message], t.Messages[k_message]));
                    }
                }
            }
        }

        private struct Test_Data
        {
            public CStateMachine.SCAN_RESULT Result;
            /// <summary>
            /// Expected line of each message, in the order the messages are produced. Its length is
            /// the expected message count, so an empty array means no warnings or errors.
            /// </summary>
            public int[] ErrLine;
            public string PlantUml;
        }

        private readonly Test_Data[] Data = new Test_Data[]
        {
            new Test_Data { Result = CStateMachine.SCAN_RESULT.UML_NOT_FOUND, ErrLine = new int[]{}, PlantUml = @"


                " },
            new Test_Data { Result = CStateMachine.SCAN_RESULT.UML_NOT_FOUND, ErrLine = new int[]{}, PlantUml = @"
                    @startuml
                    @enduml
                " },

            new Test_Data { Result = CStateMachine.SCAN_RESULT.UML_READ_INCOMPLETELY, ErrLine = new int[]{2}, PlantUml = @"
                    @startuml
                        title Test State Machine
                    @enduml
                " },

            new Test_Data { Result = CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, ErrLine = new int[]{4, 4}, PlantUml = @"
                    @startuml
                        title Test State Machine
                        First --> Second
                    @enduml
                " },
            new Test_Data { Result = CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, ErrLine = new int[]{4}, PlantUml = @"
                    @startuml
                        title Test State Machine
                        First --> Second : evStart
                    @enduml
                " },
            new Test_Data { Result = CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, ErrLine = new int[]{6}, PlantUml = @"
                    @startuml
                        title Test State Machine
                        [*] --> First
                        First --> Second : evStart
                        @
                    @enduml
                " },
            new Test_Data { Result = CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, ErrLine = new int[]{5}, PlantUml = @"
                    @startuml
                        title Test State Machine
                        [*] --> First
                        [*] : evStart
                        First --> Second : evStarted
                    @enduml
                " },
            new Test_Data { Result = CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, ErrLine = new int[]{5}, PlantUml = @"
                    @startuml
                        title Test State Machine
                        [*] --> First
                        First :
                        First --> Second : evStart
                    @enduml
                " },
            new Test_Data { Result = CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, ErrLine = new int[]{5}, PlantUml = @"
                    @startuml
                        title Test State Machine
                        [*] --> First
                        First
                    @enduml
                " },
            new Test_Data { Result = CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, ErrLine = new int[]{5}, PlantUml = @"
                    @startuml
                        title Test State Machine
                        [*] --> First
                        First -->
                    @enduml
                " },
            new Test_Data { Result = CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, ErrLine = new int[]{5}, PlantUml = @"
                    @startuml
                        title Test State Machine
                        [*] --> First
                        First --> Second : evTrigger [Guard] Hello / Action
                    @enduml
                " },
            new Test_Data { Result = CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, ErrLine = new int[]{4}, PlantUml = @"
                    @startuml
                        title Test State Machine
                        [*] --> First : evTrigger
                        First --> Second : evStart
                    @enduml
                " },
            new Test_Data { Result = CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, ErrLine = new int[]{4}, PlantUml = @"
                    @startuml
                        title Test State Machine
                        [*] --> First : [Guard()]
                        First --> Second : evStart
                    @enduml
                " },
            new Test_Data { Result = CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, ErrLine = new int[]{4}, PlantUml = @"
                    @startuml
                        title Test State Machine
                        [*] --> First : / Action()
                        First --> Second : evStart
                    @enduml
                " },
            new Test_Data { Result = CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, ErrLine = new int[]{5}, PlantUml = @"
                    @startuml
                        title Test State Machine
                        [*] --> First
                        [*] --> [*]
                        First --> Second : evStart
                    @enduml
                " },
            new Test_Data { Result = CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, ErrLine = new int[]{4}, PlantUml = @"
                    @startuml
                        title Test State Machine
                        [*] --> [*]
                        [*] --> First
                        First --> Second : evStart
                    @enduml
                " },
            new Test_Data { Result = CStateMachine.SCAN_RESULT.UML_READ_COMPLETELY, ErrLine = new int[]{6}, PlantUml = @"
                    @startuml
                        title Test State Machine
                        [*] --> First
                        First --> Second : evStart
                        [*] --> Second
                    @enduml
                " },
        };
    }
}
