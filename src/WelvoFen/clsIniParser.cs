/*
 * Reads an INI file into a table keyed by section and key, lets callers query, change and remove
 * entries, and writes the table back out. The constructor loads the whole file at once and closes
 * it. Get, Add and Remove work only on the in-memory table, and nothing reaches disk until Save or
 * SaveAs. Entries are stored in a hash table, so sections and keys come back, and are written, in
 * hash order rather than file order.
 */
using System;
using System.Collections;
using System.IO;

namespace WelvoFen
{
	/// <summary>
	/// Provides a way to operate with INI files.
	/// <code>
	/// clsIniParser parser = new clsIniParser(@"D:\test.ini");
	/// 
	/// parser.Add("Blah1", "vv22", "666222222");
	/// parser.Add("Blah1", "vv223", "666223332");
	/// parser.Save();
	/// 
	/// foreach( string section in parser.GetSections() )
	/// {
	///		Console.WriteLine("Section: [" + section + "]");
	///		foreach( string key in parser.GetKeys(section) )
	///			Console.WriteLine("\t" + key + "=" + parser.Get(section,key));
	/// }
	/// </code>
	/// </summary>
	public class clsIniParser
	{
		private string iniFilename;
		/// <summary>
		/// Used as the table key. As a struct it compares by its Name and Key fields, so two
		/// separately built values with the same section and key find the same entry.
		/// </summary>
		private struct Section{
			public string Name;
			public string Key;
		}

		/// <summary>
		/// Table which contains all the key-value pairs.
		/// </summary>
		private Hashtable keyTable = new Hashtable();

		/// <summary>
		/// Creates empty IniParser instance.
		/// </summary>
		public clsIniParser()
		{
			iniFilename = "";
		}

		/// <summary>
		/// Creates and opens an INI file.
		/// </summary>
		/// <param name="iniPath">INI file to open.</param>
		public clsIniParser(string iniPath)
		{
			// A missing file throws before anything is read.
			if ( !File.Exists(iniPath)){
				throw new FileNotFoundException("Cannot find", iniPath);
			}

			iniFilename = iniPath;

			TextReader iniFile = null;
			string strLine = null;
			string currentRoot = "";
			string[] keyPair = null;
			char[]  delim = {'='};

			try
			{
				iniFile = new StreamReader(iniPath);

				strLine = iniFile.ReadLine();

				while (strLine != null)
				{
					strLine = strLine.Trim();

					if (strLine != "")
					{
						// A line such as [REPORTGEN] sets the section for the keys that follow;
						// keys before any header fall under the empty section name.
						if (strLine.StartsWith("[") && strLine.EndsWith("]"))
						{
							currentRoot = strLine.Substring(1, strLine.Length - 2);
						}
						else
						{
							Section sec;
							string val = null;
							// Splits at the first '=' only, so values may contain '='. Key and
							// value are not trimmed, so 'a = b' stores key 'a ' and value ' b',
							// and a line without '=' stores a null value.
							keyPair = strLine.Split(delim, 2);

							sec.Name = currentRoot;
							sec.Key = keyPair[0];

							if (keyPair.Length > 1)
								val = keyPair[1];

							// A key repeated within one section makes Add throw, which fails the
							// whole constructor.
							keyTable.Add(sec, val);
						}
					}

					strLine = iniFile.ReadLine();
				}

			}
			catch( Exception ex )
			{
				throw ex;
			}
			finally
			{
				if (iniFile != null)
					iniFile.Close();
			}
		}

		/// <summary>
		/// Returns all the sections in the current INI file.
		/// </summary>
		/// <returns>Array of sections.</returns>
		public string[] GetSections()
		{
			ArrayList SectionList = new ArrayList();

			foreach (Section sec in keyTable.Keys)
			{
				if( !SectionList.Contains(sec.Name) )
					SectionList.Add(sec.Name);
			}
			return (string[])SectionList.ToArray(typeof(string));
		}

		/// <summary>
		/// Returns all the keys in the current INI file.
		/// </summary>
		/// <param name="section">Section to list the keys of.</param>
		/// <returns>Array of keys.</returns>
		public string[] GetKeys(string section)
		{
			ArrayList KeyList = new ArrayList();

			foreach (Section sec in keyTable.Keys)
			{
				// Section names are compared case-sensitively.
				if (sec.Name == section)
				{
					KeyList.Add(sec.Key);
				}
			}

			return (string[])KeyList.ToArray(typeof(string));
		}

        /// <summary>
        /// Gets a setting from the current INI file.
        /// </summary>
        /// <param name="section">Section to look for the key in.</param>
        /// <param name="key">Key to lookup.</param>
        /// <returns>Value. Null if key doesn't exist.</returns>
        public string Get(string section, string key)
        {
            Section sec;

            sec.Name = section;
            sec.Key = key;

            // Returns null both for a missing key and for a key written without '='.
            return (string)keyTable[sec];
        }

        /// <summary>
        /// Adds a setting to the table.
        /// </summary>
        /// <param name="section">Section to add under.</param>
        /// <param name="key">Key name to add.</param>
        /// <param name="value">Value of key.</param>
        public void Add(string section, string key, string value)
        {
            Section sec;

            sec.Name = section;
            sec.Key = key;

            // Replaces an existing value rather than failing on a duplicate.
            if (keyTable.ContainsKey(sec))
            {
                keyTable.Remove(sec);
            }

            keyTable.Add(sec, value);
        }
        /// <summary>
        /// Remove a setting from the IniFile
        /// </summary>
        /// <param name="section">Section the key is under.</param>
        /// <param name="key">Key name to remove.</param>
        public void Remove(string section, string key)
        {
            Section sec;

            sec.Name = section;
            sec.Key = key;

            if (keyTable.ContainsKey(sec))
            {
                keyTable.Remove(sec);
            }
        }

		/// <summary>
		/// Save settings to the current file.
		/// </summary>
		public void Save()
		{
			// Only a parser loaded from, or already saved to, a file has a name; after the empty
			// constructor SaveAs must come first.
			if ("" != iniFilename)
				SaveAs(iniFilename);
			else
			{
				Exception ex = new Exception("No current filename.  You must call SaveAs.");
				throw ex;
			}
		}
		/// <summary>
		/// Save settings to new file.
		/// </summary>
		/// <param name="newFilename">New file path.</param>
		public void SaveAs(string newFilename)
		{
			TextWriter tw = null;
			ArrayList SectionList = new ArrayList();

			try{
				tw = new StreamWriter(newFilename);

				foreach (Section sec in keyTable.Keys)
				{
					if( !SectionList.Contains(sec.Name) )
						SectionList.Add(sec.Name);
				}
				
				// Entries of the empty section are written under an [] header, which the
				// constructor reads back as the empty section.
				foreach( string section in SectionList ){
					tw.WriteLine("[" + section + "]");

					foreach( Section sec in keyTable.Keys){
						if( sec.Name == section ){
							string val = (string)keyTable[sec];
							// A null value is written as the bare key, which loads back as null.
							tw.WriteLine(sec.Key + (val == null ? "" : "=" + val));
						}
					}

					tw.WriteLine();
				}
            }
			catch( Exception ex )
			{
                throw ex;
            }
			finally
			{
                if( tw != null ){
					tw.Close();
                    // The current file name switches to the new path whenever the writer was
                    // opened, so later Save calls go there.
                    iniFilename = newFilename;
                }
			}

		}

	}
}
