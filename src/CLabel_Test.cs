/*
 * Checks CLabel's five spellings against a fixed table. Test walks the entries in order, builds a
 * label from each input and compares its comment, constant, function, title and variable text with
 * the expected values. The first entry with any mismatch stops the run by throwing, with a message
 * that lists every field that differed for that entry. A run with no mismatches returns without
 * output.
 */
namespace StateEngineCrank
{
    internal class CLabel_Test
    {
        public void Test()
        {
            // Counts from 1, so the message gives the entry's position in Data.
            int Test_Number = 0;

            // Each entry's spellings are compared with the label's; any difference throws with
            // the entry's message and each field that differed.
            foreach (Test_Data Test in Data)
            {
                Test_Number++;
                // Lines end in CR LF, both here and in each line from Compare.
                string Message = "Test #" + Test_Number + " failed:\r\n";

                // Each entry gets its own label built from the raw input text.
                var x = new CLabel(Test.Input_Text);
                // Concatenating all five results, instead of stopping at the first mismatch, lets
                // one failure report every wrong spelling; an empty string means all five matched.
                string Failures = Compare("Comment", Test.Comment, x.TextComment)
                                + Compare("Constant", Test.Constant, x.TextConstant)
                                + Compare("Function", Test.Function, x.TextFunction)
                                + Compare("Title", Test.Title, x.TextTitle)
                                + Compare("Variable", Test.Variable, x.TextVariable);
                if (Failures.Length > 0)
                {
                    // Throwing ends the loop, so entries after a failing one are not checked until
                    // it passes.
                    throw new System.Exception(Message + Failures);
                }
            }
        }

        /// <summary>
        /// Returns an empty string when the two are equal, else a line naming the field.
        /// </summary>
        private static string Compare(string field, string expected, string actual)
        {
            if (expected == actual)
            {
                return "";
            }
            // The equality above is ordinal string comparison, so a difference in case counts as a
            // failure; the quotes around both values make leading or trailing spaces visible.
            return string.Format("{0}: expected \"{1}\", got \"{2}\"\r\n", field, expected, actual);
        }

        private struct Test_Data
        {
            /// <summary>
            /// Text handed to the CLabel constructor; the other five fields are the expected
            /// property values for it.
            /// </summary>
            public string Input_Text;
            public string Comment;
            public string Constant;
            public string Function;
            public string Title;
            public string Variable;
        }

        /// <summary>
        /// The cases fix the splitting rules. Digits after an underscore form their own word
        /// ("SPIN_01" gives "Spin 01") but stay attached without one. Leading digits appear in
        /// Comment and Title yet are dropped from Constant, Function and Variable ("123SPIN"). A
        /// run of capitals stays one word up to the capital that starts a lowercase word
        /// ("CheckNVData" gives "NV" and "Data"). A double underscore survives only in Function
        /// ("Gmcl__GetSpeed"). An "ev" start stays an ordinary word.
        /// </summary>
        private readonly Test_Data[] Data = new Test_Data[]
        {
            new Test_Data {
                // The underscore is kept in Variable ("Spin_01") but removed in Function
                // ("Spin01"), which merges the words; the four "Once Upon A Time" entries show
                // that spaces, underscores and case changes all lead to the same spellings.
                Input_Text = "SPIN_01",
                Comment = "Spin 01",
                Constant = "SPIN_01",
                Function = "Spin01",
                Title = "Spin 01",
                Variable = "Spin_01"
            },

            new Test_Data {
                Input_Text = "SPIN01",
                Comment = "Spin01",
                Constant = "SPIN01",
                Function = "Spin01",
                Title = "Spin01",
                Variable = "Spin01"
            },

            new Test_Data {
                Input_Text = "123SPIN",
                Comment = "123 Spin",
                Constant = "SPIN",
                Function = "Spin",
                Title = "123 Spin",
                Variable = "Spin"
            },

            new Test_Data {
                Input_Text = "123 Spin",
                Comment = "123 Spin",
                Constant = "SPIN",
                Function = "Spin",
                Title = "123 Spin",
                Variable = "Spin"
            },

            new Test_Data {
                Input_Text = "evTimeout",
                Comment = "Ev Timeout",
                Constant = "EV_TIMEOUT",
                Function = "EvTimeout",
                Title = "Ev Timeout",
                Variable = "Ev_Timeout"
            },

            new Test_Data {
                Input_Text = "ONCE_UPON_A_TIME",
                Comment = "Once Upon A Time",
                Constant = "ONCE_UPON_A_TIME",
                Function = "OnceUponATime",
                Title = "Once Upon A Time",
                Variable = "Once_Upon_A_Time"
            },

            new Test_Data {
                Input_Text = "ONCE UPON A TIME",
                Comment = "Once Upon A Time",
                Constant = "ONCE_UPON_A_TIME",
                Function = "OnceUponATime",
                Title = "Once Upon A Time",
                Variable = "Once_Upon_A_Time"
            },

            new Test_Data {
                Input_Text = "OnceUponATime",
                Comment = "Once Upon A Time",
                Constant = "ONCE_UPON_A_TIME",
                Function = "OnceUponATime",
                Title = "Once Upon A Time",
                Variable = "Once_Upon_A_Time"
            },

            new Test_Data {
                Input_Text = "Once Upon A Time",
                Comment = "Once Upon A Time",
                Constant = "ONCE_UPON_A_TIME",
                Function = "OnceUponATime",
                Title = "Once Upon A Time",
                Variable = "Once_Upon_A_Time"
            },

            new Test_Data {
                Input_Text = "Once_Upon_A_Time",
                Comment = "Once Upon A Time",
                Constant = "ONCE_UPON_A_TIME",
                Function = "OnceUponATime",
                Title = "Once Upon A Time",
                Variable = "Once_Upon_A_Time"
            },

            new Test_Data {
                Input_Text = "Gmcl__GetSpeed",
                Comment = "Gmcl Get Speed",
                Constant = "GMCL_GET_SPEED",
                Function = "Gmcl__GetSpeed",
                Title = "Gmcl Get Speed",
                Variable = "Gmcl_Get_Speed"
            },

            new Test_Data {
                Input_Text = "CheckGEE",
                Comment = "Check GEE",
                Constant = "CHECK_GEE",
                Function = "CheckGEE",
                Title = "Check GEE",
                Variable = "Check_GEE"
            },

            new Test_Data {
                Input_Text = "CheckNVData",
                Comment = "Check NV Data",
                Constant = "CHECK_NV_DATA",
                Function = "CheckNVData",
                Title = "Check NV Data",
                Variable = "Check_NV_Data"
            },

            new Test_Data {
                Input_Text = "CheckUI",
                Comment = "Check UI",
                Constant = "CHECK_UI",
                Function = "CheckUI",
                Title = "Check UI",
                Variable = "Check_UI"
            },
        };
    }
}
