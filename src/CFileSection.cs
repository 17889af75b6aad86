/**
 *  
 *  \file       CFileSection.cs
 *  \brief      Contains regular expressions to find a section in source preceeded by a comment from machine conversion process.
 */

using System;
using System.IO;
using System.Reflection;

namespace StateEngineCrank
{
     internal class CFileSection
    {
        string mContent;
        string mItem;
        string mReason;
        string mRegex;


        /// Regex that finds the section guarded by two comment lines that specify the 'item' and 'reason' this file section exists.
        //
        // Broken down into its parts:
        // ?s = treat a multi-line as a single-line, and allow a dot (.) character match a new-line as well.
        // \/\/\s*=+[\r\n]+   = matches a comment sequence of line, followed by one or more equals signs (greedy), new-line
        // \/\/\s*=*\s+{0}    = matches a comment sequence followed by a possible number of equals signs, whitespace, process name
        // \(v(\d+(\.\d+)+)\) = matches a version number with at least a major and a minor part
        // ({1}) for( the)? ({2}) = item name, optional "the", reason name
        // .+?                = matches ANY amount of text (non-greedy) up to the footer
        private const string SECT_REGEX = "(?s)//\\s*=+[\\r\\n]+//\\s*=*\\s+{0} \\(v(\\d+(\\.\\d+)+)\\) Auto-Generated ({1}) for( the)? ({2}).+?// End of {0} Auto-Generated Code.";

        /// <summary>
        /// Standardized header and footer comments part 1:<br /><br />
        ///     {0}) The .NET assembly process name added by the description header<br />
        ///     {1}) Major version number for this process<br />
        ///     {2}) Minor version number for this process<br />
        ///     {3}) Built version number for this process, if present<br />
        ///     {4}) The item contained in this section<br />
        ///     {5}) The reason this section exists<br />
        /// Should match SECT_REGEX.<br />
        /// </summary>
        private const string STR_AUTO_BEGIN1 = "//=====================================================================================================================\r\n"
                                              + "//=== {0} (v{1}.{2}{3}) Auto-Generated {4} for {5}";
        private const string STR_AUTO_BEGIN2 = "//=====================================================================================================================\r\n"
                                             + "// !! {0} cannot update this code if you change the header !!\r\n";

        // {0} = The .NET assembly process name added by the description header.
        // Should match SECT_REGEX.
        private const string STR_AUTO_END    = "// !! {0} cannot update this code if you change the footer !!\r\n"
                                              + "// End of {0} Auto-Generated Code.";


        /// <summary>
		/// Initializes a new instance of the section suitable for the specified 'item'.
		/// item_regex and reason_regex are actually regular expression and can be used for further fuzzify the matches, i.e instead of checking for "cases" you can use "(actions|cases)"
		/// </summary>
		/// <param name="item">Description of what this section of code contains: states, transitions, cases, etc.</param>
		/// <param name="reason">Left empty to match all reasons, "(code)?" for after a specific phrase 'code', "(create|creates)" to match create or creates, or other.</param>
		/// <param name="item_regex">Regular expression matched in place of item; item is used when empty.</param>
		/// <param name="reason_regex">Regular expression matched in place of reason; reason is used when empty.</param>
		public CFileSection(string item, string reason, string item_regex = "", string reason_regex = "")       // = "" for C++11 compatibility
		{
			mContent = "";
			mItem = item;
			mReason = reason;

			if (item_regex == "") item_regex = item;
			if (reason_regex == "") reason_regex = reason;

			// The process name and the item and reason values are inserted as regex text, so
			// characters special to regex in them take effect.
			mRegex = string.Format(SECT_REGEX,
                Assembly.GetExecutingAssembly().GetName().Name,
				item_regex,
				reason_regex);
		}


        public string Content
        {
            get { return mContent; }
        }


        public bool HasContent
        {
            get { return mContent.Length > 0; }
        }

        public string Regex
        {
            get { return mRegex; }
        }


        /// <summary>
        /// Inserts the standardized comment header and footer before and after the content string.
        /// </summary>
        /// <param name="content">The code to go inside the section.</param>
        public void SetContent(string content, string custom_header = "")       // = "" for C++11 compatibility
        {
            // The header must keep matching SECT_REGEX, which needs at least major.minor. Build 0
            // is omitted, giving "v1.2" rather than "v1.2.0".
            AssemblyName processName = Assembly.GetExecutingAssembly().GetName();
            StringWriter wr = new StringWriter();
            wr.WriteLine(STR_AUTO_BEGIN1, processName.Name,
                    processName.Version.Major,
                    processName.Version.Minor,
                    processName.Version.Build == 0 ? "" : "." + processName.Version.Build.ToString(),
                    mItem,
                    mReason);
            // A custom header goes between the first banner and the warning line, so it lies
            // inside the matched section.
            if (custom_header.Length > 0)
            {
                wr.WriteLine(custom_header);
            }
            wr.WriteLine(STR_AUTO_BEGIN2, processName.Name);
            wr.WriteLine(content);
            // Write rather than WriteLine, so the section ends right at the footer text, which the
            // regex expects.
            wr.Write(STR_AUTO_END, processName.Name);

            mContent = wr.ToString();
        }
    }
}
