/**
 *  
 *  \file       CFileAuto.cs
 *  \brief      Reads the entire source file.
 *  \details    Converts the machine's structure into source code and then replaces all relevant auto-generated sections present in the source file.
 */

using System;
using System.IO;
using System.Text.RegularExpressions;

namespace StateEngineCrank
{
     /// <summary>
     /// Keeps one source file's text in memory. ReadFile loads it, Find, Replace and Append change
     /// the text, and WriteFile saves it. BackupFile, RestoreOriginal and DeleteBackup manage a
     /// numbered copy beside the file.
     /// </summary>
     internal class CFileAuto
    {
        string mContent;
        string mPathBackup;
        string mPathFile;


        public CFileAuto(string path_file = "")         // Default =  for C++11 compatibility
        {
            mContent = "";
            mPathBackup = "";
            mPathFile = path_file;
        }


        public string Content
        {
            get { return mContent; }
        }

        public string PathBackup
        {
            get
            {
                // The backup name is chosen lazily and then cached. The extension is replaced by
                // the first free three-digit counter, so for "machine.c", "machine.001" is tried
                // first and "machine.002" next if that one exists.
                if (mPathBackup.Length == 0)
                {
                    int counter = 1;
                    do
                    {
                        mPathBackup = Path.ChangeExtension(mPathFile, string.Format("{0:000}", counter++));
                    } while (File.Exists(mPathBackup));
                }

                return mPathBackup;
            }

            set
            {
                mPathBackup = value;
            }
        }

        public string PathFile 
        {
            get { return mPathFile; }

            set
            {
                // Only a real change of path clears the cached backup name, so the next backup
                // picks a fresh name for the new file.
                if (mPathFile != value)
                {
                    mPathBackup = "";
                    mPathFile = value;
                }
            }
        }

        public void Append(string new_content)
        {
            // The new text is separated from existing content by one blank line and ends with a
            // line break.
            mContent += Environment.NewLine
                     +  Environment.NewLine
                     +  new_content
                     +  Environment.NewLine;
        }


        public void BackupFile()
        {
            if (File.Exists(mPathFile))
            {
                // Overwrites any file at the backup name. Reading PathBackup here fixes the name
                // on first use.
                File.Copy(mPathFile, PathBackup, true);
            }
        }


        public void DeleteBackup()
        {
            // Reads the field instead of the property, so no new backup name is chosen here.
            if (File.Exists(mPathBackup))
            {
                File.Delete(mPathBackup);
            }
        }


        public Match Find(string pattern, RegexOptions options = RegexOptions.None)      // = .None for C++11 compatibility
        {
            return Regex.Match(mContent, pattern, options);
        }


        public void ReadFile()
        {
            string path = mPathFile;
            // If the file itself is missing, the text is read from the backup name instead. An
            // exception is thrown only when both are missing.
            if (!File.Exists(path))
            {
                path = PathBackup;
                if (!File.Exists(path))
                {
                    throw new Exception("Could not open the original file.");
                }
            }

            mContent = File.ReadAllText(path);
        }

        public bool Replace(string pattern, string replacement, RegexOptions options = RegexOptions.None)
        {
            // The first match only decides the return value; Regex.Replace then replaces every
            // match in the content.
            Match m = Regex.Match(mContent, pattern, options);
            if (m.Success)
            {
                mContent = Regex.Replace(mContent, pattern, replacement, options);
                return true;
            }
            return false;
        }


        public void RestoreOriginal()
        {
            // Moves the backup over the file. The cached backup name is kept, although that file
            // no longer exists afterwards.
            MoveFile( PathBackup, mPathFile );
        }


        public void WriteFile()
        {
            FileInfo fi = new FileInfo(mPathFile);
            // Clears read-only so the write can replace the file; a missing file is created.
            if (fi.Exists) fi.IsReadOnly = false;
            File.WriteAllText(mPathFile, mContent);
        }


        // Will move the files even if the destination already exists.
        // From: http://stackoverflow.com/questions/1490665/file-move-overwrite
        private void MoveFile(string source, string destination)
        {
            // With no source file nothing happens, and an existing destination is left in place.
            if (File.Exists(source))
            {
                if (File.Exists(destination))
                {
                    File.Delete(destination);
                }
                File.Move(source, destination);
            }
        }
    }
}
