/**
 *  
 *  \file       CProgram.cs
 *  \brief      The program's start.
 *  \details    Reads the state machine diagrams of each C file named on the command line and
 *              writes or refreshes their code in the same file.
 */

using System;
using System.Collections.Generic;
using System.IO;

namespace StateEngineCrank
{
    internal class CProgram
    {
        /// <summary>
        /// Returns 0 when every file went through without an error, else 1.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: StateEngineCrank FILE.c [FILE.c ...]");
                return 1;
            }

            int exit_code = 0;
            foreach (string path in args)
            {
                if (!UpdateFile(path)) exit_code = 1;
            }
            return exit_code;
        }

        /// <summary>
        /// Writes the code of every state machine that the file's diagrams describe into the file.
        /// Returns false when the file can't be read or a diagram has an error.
        /// </summary>
        private static bool UpdateFile(string path)
        {
            CFileAuto file = new CFileAuto(path);
            try
            {
                file.ReadFile();
            }
            catch (Exception e)
            {
                Console.WriteLine("{0}: {1}", path, e.Message);
                return false;
            }

            List<CStateMachine> machines = new List<CStateMachine>();
            bool has_errors = false;
            StringReader reader = new StringReader(file.Content);
            int k_line = 0;
            CStateMachine.SCAN_RESULT result;
            do
            {
                CStateMachine sm = new CStateMachine(KidVersion.Version.Unknown);
                result = sm.ReadPlantUml(reader, ref k_line);
                // An incomplete diagram always holds an error message too.
                foreach (string message in sm.Messages)
                {
                    Console.WriteLine("{0}: {1}", path, message);
                    has_errors = true;
                }
                if (result != CStateMachine.SCAN_RESULT.UML_NOT_FOUND) machines.Add(sm);
            } while (result != CStateMachine.SCAN_RESULT.UML_NOT_FOUND);

            if (has_errors)
            {
                Console.WriteLine("{0}: not changed because of errors", path);
                return false;
            }
            if (machines.Count == 0)
            {
                Console.WriteLine("{0}: no state machine found", path);
                return true;
            }

            string original = file.Content;
            foreach (CStateMachine sm in machines)
            {
                CSourceWriter writer = new CSourceWriter();
                WriteSection(file, new CFileSection("Definitions", sm.TextComment), writer.BuildG1Definitions(sm));
                WriteSection(file, new CFileSection("Functions", sm.TextComment), writer.BuildG1Functions(sm));
                string skeletons = writer.BuildG1AppSpecificFunctions(file, sm);
                if (skeletons.Length > 0) file.Append(skeletons);
            }

            if (file.Content == original)
            {
                Console.WriteLine("{0}: unchanged", path);
                return true;
            }
            file.BackupFile();
            file.WriteFile();
            Console.WriteLine("{0}: updated (backup {1})", path, file.PathBackup);
            return true;
        }

        /// <summary>
        /// Replaces the section in the file, or appends it where the file has none yet.
        /// </summary>
        private static void WriteSection(CFileAuto file, CFileSection section, string content)
        {
            section.SetContent(content);
            if (!file.Replace(section.Regex, section.Content)) file.Append(section.Content);
        }
    }
}
