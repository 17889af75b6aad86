/*
 * Runs CProgram.Main on real files, in a fresh temporary folder for each test, and captures what
 * it prints. The tests check the generated sections and that a second run changes nothing and
 * takes no backup. They check that edits inside generated code are overwritten, and that a diagram
 * error or a missing file leaves everything as it was and returns 1.
 */
using System;
using System.IO;
using Xunit;

namespace StateEngineCrank
{
    /// <summary>
    /// Runs the program's start on C files in a temporary folder, as a user runs it.
    /// </summary>
    public class CProgramTests : IDisposable
    {
        private const string DOOR_LOCK = @"#include ""door.h""

/*
@startuml
title Door Lock
' TraceType = DOOR
' CounterType = uint16
' CounterMax = 60000
' TimerType = uint32
' TimerText = TimerNow()
[*] --> Closed
Closed : entry / LockBolt(); LightOff()
Closed --> Open : evOpen [KeyIsValid() && !Alarm()] / Unlock()
Closed --> Alarmed : evOpen
Closed --> Alarmed : Radio(Tamper)
Open : entry / LightOn(); StartBuzzer()
Open : do / Blink()
Open : exit / StopBuzzer()
Open --> Closed : evClose
Alarmed --> [*] : evBreak
@enduml
*/
";

        private readonly string mFolder;

        public CProgramTests()
        {
            // xUnit builds a new instance for each test, so each test gets its own random folder
            // and no backup leaks into another test.
            mFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(mFolder);
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        /// <summary>
        /// Output is assigned in the finally block, so Console.Out is restored and the text
        /// captured even when Main throws.
        /// </summary>
        private static int Run(string path, out string output)
        {
            StringWriter writer = new StringWriter();
            TextWriter saved = Console.Out;
            Console.SetOut(writer);
            try
            {
                return CProgram.Main(new[] { path });
            }
            finally
            {
                Console.SetOut(saved);
                output = writer.ToString();
            }
        }

        [Fact]
        public void RunWritesTheSectionsOnceAndRestoresEditedOnes()
        {
            string path = Path.Combine(mFolder, "door.c");
            File.WriteAllText(path, DOOR_LOCK);

            Assert.Equal(0, Run(path, out string output));
            // The test expects the first backup beside the file as door.001, holding the text from
            // before the run.
            Assert.Contains("updated (backup " + Path.Combine(mFolder, "door.001") + ")", output);
            Assert.Equal(DOOR_LOCK, File.ReadAllText(Path.Combine(mFolder, "door.001")));
            string written = File.ReadAllText(path);
            Assert.Contains("Auto-Generated Definitions for Door Lock", written);
            Assert.Contains("Auto-Generated Functions for Door Lock", written);
            Assert.Matches(@"STATE_DOOR_LOCK_NONE\s+= 0,\s+STATE_DOOR_LOCK_CLOSED\s+= 1,.*\s+STATE_DOOR_LOCK_OPEN\s+= 2,\s+STATE_DOOR_LOCK_ALARMED\s+= 3,", written);
            // The guard's && and ! become comparisons with TRUE and FALSE, and the unguarded
            // evOpen transition to Alarmed becomes the else branch.
            Assert.Matches(@"if \(\(KeyIsValid\(\) == TRUE\) &&\s+\(Alarm\(\) == FALSE\)\)\s+\{\s+Unlock\(\);(?s:.*?)\}\s+else\s+\{\s+Door_Lock_State = STATE_DOOR_LOCK_ALARMED;", written);
            Assert.Matches(@"static void ExternalEventRadio\(uint8 event\)\s+\{\s+switch \(event\)\s+\{\s+case TAMPER:", written);
            Assert.Contains("LOG_ADD_DOOR(TRACE_STATE, (EVENT_OPEN << 8) + STATE_DOOR_LOCK_OPEN);", written);
            Assert.Contains("Door_Lock_Counter = 0;", written);
            Assert.Contains("Door_Lock_Timer = TimerNow();", written);
            Assert.Contains("Door_Lock_State = STATE_DOOR_LOCK_NONE;", written);
            Assert.Contains("Private State Machine Customization Functions", written);
            // A guard function's skeleton returns FALSE until the user writes it; an exit function
            // gets an empty void body.
            Assert.Matches(@"static BOOL_TYPE KeyIsValid\(void\)\s+\{\s+return FALSE;", written);
            Assert.Matches(@"static void StopBuzzer\(void\)\s+\{", written);

            // The rebuilt sections equal what the file already holds, so UpdateFile writes nothing
            // and takes no second backup.
            Assert.Equal(0, Run(path, out output));
            Assert.Contains("unchanged", output);
            Assert.Equal(written, File.ReadAllText(path));
            Assert.False(File.Exists(Path.Combine(mFolder, "door.002")));

            // The edit is inside a generated function, so rebuilding that section undoes it; the
            // content then differs, and a backup under the next number is taken before writing.
            File.WriteAllText(path, written.Replace("Door_Lock_Counter++;", "Door_Lock_Counter += 2;"));
            Assert.Equal(0, Run(path, out output));
            Assert.Equal(written, File.ReadAllText(path));
            Assert.True(File.Exists(Path.Combine(mFolder, "door.002")));
        }

        [Fact]
        public void DiagramErrorLeavesTheFileAsItWas()
        {
            string path = Path.Combine(mFolder, "door.c");
            string text = DOOR_LOCK.Replace("Open --> Closed : evClose", "Open --> Closed");
            File.WriteAllText(path, text);

            Assert.Equal(1, Run(path, out string output));
            // Without its label the transition has no event; that error stops UpdateFile before
            // any backup or write.
            Assert.Contains(path + ": ERROR (line 19):", output);
            Assert.Equal(text, File.ReadAllText(path));
            Assert.False(File.Exists(Path.Combine(mFolder, "door.001")));
        }

        [Fact]
        public void MissingFileOrNoFileFails()
        {
            string path = Path.Combine(mFolder, "none.c");
            Assert.Equal(1, Run(path, out string output));
            // ReadFile's exception message is printed after the path; with no arguments Main
            // prints its usage and also returns 1.
            Assert.Contains("Could not open the original file.", output);
            Assert.Equal(1, CProgram.Main(new string[0]));
        }

        [Fact]
        public void MissingFileIsWrittenAgainFromItsBackup()
        {
            // Only the backup exists; the test expects ReadFile to take its text from PathBackup
            // and WriteFile to create the missing file with it.
            string path = Path.Combine(mFolder, "door.c");
            CFileAuto file = new CFileAuto(path);
            file.PathBackup = Path.Combine(mFolder, "door.001");
            File.WriteAllText(file.PathBackup, DOOR_LOCK);

            file.ReadFile();
            file.WriteFile();
            Assert.Equal(DOOR_LOCK, File.ReadAllText(path));
        }
    }
}
