using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Addins
{
    /// <summary>
    /// Helper class to handle simple ini files stored as text files
    /// </summary>
    public class IniFile
    {

        // Stores all Sections and each Section is a Dictionary:
        // - The Key is the Identifier
        // - The Value is the value
        private Dictionary<string, Dictionary<string, string>> fList;
        /// <summary>
        /// Section and ident lookups use the default comparer, so they are case-sensitive.
        /// </summary>
        private string fFile;

        /// <summary>
        /// Returns the filename of the IniFile
        /// </summary>
        public string FileName { get { return fFile; } }


        /// <summary>
        /// Loads all values from the file into the internal IniHandler
        /// </summary>
        private void LoadValues()
        {
            // A missing file makes the constructor throw from File.ReadAllText.
            Clear();

            // Load file into a StringList
            List<String> fileContent = File.ReadAllText(fFile).Replace("\r\n", "\n").Split('\n').ToList();

            // Parse all lines
            ParseLines(fileContent);
        }

        /// <summary>
        /// An unknown section adds nothing.
        /// </summary>
        private void int_ReadSectionValues(string Section, List<string> List)
        {
            if (fList.ContainsKey(Section))
            {
                Dictionary<string, string> dict = fList[Section];

                foreach (string key in dict.Keys)
                {
                    List.Add(key + "=" + dict[key]);
                }
            }
        }

        /// <summary>
        /// Adds a new section to the inihandler.
        /// </summary>
        private Dictionary<string, string> Int_AddSection(string Section)
        {
            // Returns the existing section, so repeated headers in a file merge into one section.
            if (fList.ContainsKey(Section))
                return fList[Section];

            Dictionary<string, string> p = new Dictionary<string, string>();
            fList.Add(Section, p);

            return p;
        }

        /// <summary>
        /// Adds a new value to a section  
        /// </summary>
        private void Int_AddValue(Dictionary<string, string> Section, string Ident, string Value)
        {
            // A later duplicate ident overwrites the earlier value.
            if (Section.ContainsKey(Ident))
                Section[Ident] = Value;
            else
                Section.Add(Ident, Value);
        }


        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="FileName">Filename to parse</param>
        public IniFile(string FileName)
        {
            fFile = FileName;
            fList = new Dictionary<string, Dictionary<string, string>>();

            LoadValues();  // Load the ini-file
        }

        /// <summary>
        /// Clears all values in this IniFile
        /// </summary>
        public void Clear() { fList.Clear(); }

        /// <summary>
        /// Removes an Ident from the Section
        /// </summary>
        public void RemoveValue(string Section, string Ident)
        {
            // Removing an absent ident does nothing.
            if (SectionExists(Section))
                fList[Section].Remove(Ident);
        }

        /// <summary>
        /// Removes a complete section from the File
        /// </summary>
        public void RemoveSection(string Section)
        {
            if (SectionExists(Section))
                fList.Remove(Section);
        }

        /// <summary>
        /// Returns all Sections with their Idents and Values as ini file lines
        /// </summary>
        public void ToLines(List<string> Strings)
        {
            // Sections are written in dictionary enumeration order, each followed by a blank line.
            // Comments from the loaded file are not kept.
            Strings.Clear();

            foreach (string key in fList.Keys)
            {
                Strings.Add("[" + key + "]");
                int_ReadSectionValues(key, Strings);
                Strings.Add("");
            }
        }

        /// <summary>
        /// Retrieves a list of all Idents of the Sections
        /// </summary>
        public void GetKeysInSection(string Section, List<string> Idents)
        {
            Idents.Clear();

            if (fList.ContainsKey(Section))
            {
                foreach (string key in fList[Section].Keys)
                {
                    Idents.Add(key);
                }
            }
        }

        /// <summary>
        /// Retrieves a list of all available Sections
        /// </summary>
        public void GetSectionNames(List<string> Strings)
        {
            Strings.Clear();

            foreach (string key in fList.Keys)
            {
                Strings.Add(key);
            }
        }

        /// <summary>
        /// Retrieves all the Idents and Values for a Section
        /// </summary>
        public void ReadSection(string Section, List<string> List)
        {
            List.Clear();
            int_ReadSectionValues(Section, List);
        }

        /// <summary>
        /// Tries to read a string value, returns the Default if it fails.
        /// </summary>
        public string ReadValue(string Section, string Key, string Default)
        {
            string result = Default;

            if (SectionExists(Section))
            {
                Dictionary<string, string> sec = fList[Section];
                if (sec.ContainsKey(Key))
                    result = sec[Key];
            }

            return result;
        }


        /// <summary>
        /// Uses the lines from StringList as in input and updates all the Values/Sections
        /// in the IniFile, this function is called by LoadValues.
        /// </summary>
        public void ParseLines(List<string> List)
        {
            Clear();

            Dictionary<String, string> Section = null;
            bool HasSection = false;

            // Lines before the first section header are ignored. "[ A ]" gives section "A". The
            // split is at the first '=', so "Path=a=b" gives ident "Path" with value "a=b", and a
            // line without '=' is stored with an empty value.
            for (int i = 0; i <= List.Count - 1; i++)
            {
                string s = List[i].Trim();

                if (string.IsNullOrEmpty(s) || s[0] == ';')
                {
                    // Skip
                }
                else if ((s[0] == '[') && (s[s.Length - 1] == ']'))
                {
                    //This must be a Section identifier
                    HasSection = true;
                    // Extract the section name, and add the section to the inihandler
                    Section = Int_AddSection(s.Substring(1, s.Length - 2).Trim());
                }
                else if (HasSection)
                {
                    // The value stays empty when the line has no '='.
                    string Value = "";
                    //And this should be a Section Value
                    int equalsIndex = s.IndexOf('=');

                    if (equalsIndex != -1)
                    {
                        Value = s.Substring(equalsIndex + 1).Trim();
                        s = s.Substring(0, equalsIndex).Trim();
                    }

                    // Add the Ident/Value pair to the current Section
                    Int_AddValue(Section, s, Value);
                }
            }
        }

        /// <summary>
        /// Saves the IniFile to disk
        /// </summary>
        public void Save()
        {
            List<string> List = new List<string>();
            StringBuilder sb = new StringBuilder();
            
            ToLines(List);
            
            // Convert the list into a local string for saving

            for (int i = 0; i < List.Count; i++)
            {
                sb.AppendLine(List[i]);
            }

            // AppendLine uses Environment.NewLine. WriteAllText writes UTF-8 without a byte order
            // mark.
            File.WriteAllText(fFile, sb.ToString());
        }

        /// <summary>
        /// Write a string into the inihandler
        /// </summary>
        public void WriteValue(string Section, string Ident, string Value)
        {
            Int_AddValue(Int_AddSection(Section), Ident, Value);
        }

        /// <summary>
        /// Checks if a Section exists
        /// </summary>
        /// <returns>True if it exists</returns>
        public bool SectionExists(string Section) { return fList.ContainsKey(Section); }

        /// <summary>
        /// Check if an ident exists in a given section
        /// </summary>
        public bool ValueExists(string Section, string Ident)
        {
            bool result = false;

            if (SectionExists(Section))
            {
                Dictionary<string, string> sec = fList[Section];
                result = sec.ContainsKey(Ident);
            }

            return result;
        }

        /// <summary>
        /// Discards unsaved changes and rereads the file.
        /// </summary>
        public void Reload() { LoadValues(); }
    }
}
