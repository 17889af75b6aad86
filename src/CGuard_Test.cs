/**
 *  
 *  \file       CGuard_Test.cs
 *  \brief      Test data for parsing guard expressions.
 */


namespace StateEngineCrank
{
    /// <summary>
    /// Table-driven check of the guard expression parser: each row holds an input string and the
    /// expected validity, simplicity and ToString text of the parsed guard.
    /// </summary>
    internal class CGuard_Test
    {
        private struct Test_Data
        {
            /// <summary>
            /// Passed unchanged to the CGuard(string) constructor.
            /// </summary>
            public string Input_Text;
            /// <summary>
            /// Expected value of IsValid. Rows with unbalanced parentheses or empty input expect
            /// false.
            /// </summary>
            public bool Valid;
            /// <summary>
            /// Expected value of IsSimple. Only a single function name, even wrapped in redundant
            /// parentheses, expects true.
            /// </summary>
            public bool Simple;
            /// <summary>
            /// Expected ToString text, which is empty for invalid guards.
            /// </summary>
            public string Result;
        };

        /// <summary>
        /// The rows expect words to become TitleCase function calls, "&amp;&amp;" to bind tighter
        /// than "||", empty "()" after names to be dropped, and pairs of "!" to cancel. For
        /// example, "alpha || bravo &amp;&amp; charlie" expects "(Alpha() || (Bravo() &amp;&amp;
        /// Charlie()))".
        /// </summary>
        readonly Test_Data[] Data =
        {
            new Test_Data() { Input_Text = "", Valid = false, Simple = false, Result = "" },
            new Test_Data() { Input_Text = "door is closed", Valid = true, Simple = true, Result = "DoorIsClosed()" },
            new Test_Data() { Input_Text = "door is closed && lock is closed", Valid = true, Simple = false, Result = "(DoorIsClosed() && LockIsClosed())" },
            new Test_Data() { Input_Text = "alpha && bravo || charlie", Valid = true, Simple = false, Result = "((Alpha() && Bravo()) || Charlie())" },
            new Test_Data() { Input_Text = "alpha || bravo && charlie", Valid = true, Simple = false, Result = "(Alpha() || (Bravo() && Charlie()))" },
            new Test_Data() { Input_Text = "alpha && (bravo || charlie)", Valid = true, Simple = false, Result = "(Alpha() && (Bravo() || Charlie()))" },
            new Test_Data() { Input_Text = "alpha && bravo() && charlie  && delta () && echo ( ) && fox trot  (  )", Valid = true, Simple = false, Result = "(Alpha() && Bravo() && Charlie() && Delta() && Echo() && FoxTrot())" },
            new Test_Data() { Input_Text = "(alpha && bravo", Valid = false, Simple = false, Result = "" },
            new Test_Data() { Input_Text = "alpha && bravo)", Valid = false, Simple = false, Result = "" },
            new Test_Data() { Input_Text = "!alpha || !bravo", Valid = true, Simple = false, Result = "(!Alpha() || !Bravo())" },
            new Test_Data() { Input_Text = "!(alpha && bravo)", Valid = true, Simple = false, Result = "!(Alpha() && Bravo())" },
            new Test_Data() { Input_Text = "!!Alpha || !Bravo && !Charlie || !!Delta", Valid = true, Simple = false, Result = "(Alpha() || (!Bravo() && !Charlie()) || Delta())" },
            new Test_Data() { Input_Text = "((((Alpha))))", Valid = true, Simple = true, Result = "Alpha()" },
            new Test_Data() { Input_Text = "!(!(!(!(Alpha || Bravo))))", Valid = true, Simple = false, Result = "(Alpha() || Bravo())" }
        };

        /// <summary>
        /// Builds a guard for each row, numbering the rows from 1, and throws with the row's
        /// message and each field that differed.
        /// </summary>
        public void Test()
        {
            int test_num = 0;
            foreach (Test_Data d in Data)
            {
                string fail = string.Format("Test #{0} failed:\r\n", ++test_num);
                CGuard t = new CGuard(d.Input_Text);
                string differences = "";
                if (t.IsValid != d.Valid)
                {
                    differences += string.Format("Valid: expected {0}, got {1}\r\n", d.Valid, t.IsValid);
                }
                if (t.IsSimple != d.Simple)
                {
                    differences += string.Format("Simple: expected {0}, got {1}\r\n", d.Simple, t.IsSimple);
                }
                // ToString is compared as exact text, so spacing and parenthesization must match
                // the row character for character.
                if (t.ToString() != d.Result)
                {
                    differences += string.Format("Result: expected \"{0}\", got \"{1}\"\r\n", d.Result, t.ToString());
                }
                if (differences.Length > 0)
                {
                    // The first failing row ends the run, so later rows are not checked until it
                    // passes.
                    throw new System.Exception(fail + differences);
                }
            }
        }
    }
}
