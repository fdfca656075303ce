/*
 * Builds a flat table of test-dependency rows from a test kit manifest and a module-to-feature
 * map. The constructor first loads the map into a hashtable and reads the kit root path, then
 * walks every TestModule. For each non-custom module it emits one clsMapItem per TestCase,
 * carrying the module's family, a feature looked up by display name, a sort key and the name of
 * the module's keystone test. The keystone comes from a framework-specific XML file under the kit
 * path and is cached per file, so each such file is parsed at most once. Callers read the result
 * through Table.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using System.IO;

namespace ReportGen.DataClasses
{
    /// <summary>
    /// One row of the dependency table; every text field starts empty except SortName, which stays
    /// null until set.
    /// </summary>
    public class clsMapItem
    {
        private string _dependsOn;
        private string _test;
        private string _sortName;
        private string _module;
        private string _family;
        private string _feature;

        public clsMapItem()
        {
            _dependsOn = "";
            _test = "";
            _module = "";
            _family = "";
            _feature = "";
        }
        public string DependsOn
        {
            get { return _dependsOn; }
            set { _dependsOn = value; }
        }
        public string Test
        {
            get { return _test; }
            set { _test = value; }
        }
        public string SortName
        {
            get { return _sortName; }
            set { _sortName = value; }
        }
        public string Module
        {
            get { return _module; }
            set { _module = value; }
        }
        public string Family
        {
            get { return _family; }
            set { _family = value; }
        }
        public string Feature
        {
            get { return _feature; }
            set { _feature = value; }
        }
    }

    
    public class clsPVSModMap
    {
        /// <summary>
        /// Rows built by the constructor, in manifest order; Table returns this same list rather
        /// than a copy.
        /// </summary>
        private List<clsMapItem> _data;
        /// <summary>
        /// Maps a module display name to a feature name, filled by LoadModuleMap before any
        /// manifest module is read.
        /// </summary>
        private Hashtable moduleMap = new Hashtable();
        /// <summary>
        /// Cache from full framework file path to that file's keystone test name, or an empty
        /// string when the file marks none.
        /// </summary>
        private Hashtable _keystone = new Hashtable();
        /// <summary>
        /// Kit root from the manifest's TestKit Path attribute; DependsOnFromModuleXml prefixes
        /// every module path with it, so it must be set before any row is built.
        /// </summary>
        private string _kitPath;

        public clsPVSModMap(string manifestFile, string moduleMapFile)
        {
            _data = new List<clsMapItem>();
            // The map has to be loaded first, since the feature lookup below reads it for every
            // module.
            this.LoadModuleMap(moduleMapFile);
 

            XmlDocument xmlManifest = new XmlDocument();
            xmlManifest.XmlResolver = null;
            xmlManifest.Load(manifestFile);
            XmlNode kitNode = xmlManifest.SelectSingleNode("/TestKit");
            _kitPath = kitNode.Attributes.GetNamedItem("Path").Value;
            XmlNodeList modules = xmlManifest.SelectNodes("/TestKit/TestModule");
            foreach (XmlNode node in modules)
            {
                // Get the Module Family
                string family = node.Attributes.GetNamedItem("Family").Value;

                // Get Module Name
                string modName = node.Attributes.GetNamedItem("DisplayName").Value;

                // Get AbsolutePath to Module
                string absolutePath = node.Attributes.GetNamedItem("Path").Value;

                // Get Module Framework
                string framework = node.Attributes.GetNamedItem("Framework").Value;

                // if this module is custom create the dependency map only for it.
                bool custom = Convert.ToBoolean(node.Attributes.GetNamedItem("Custom").Value);

                // Get the Module's feature
                string feature = moduleMap[modName] as string;
                // Modules absent from the map file get the feature Unknown.
                if(null == feature)
                {
                    feature = "Unknown";
                }
                // Custom modules add no rows at all.
                if (!custom)
                {
                    XmlDocument testCaseDoc = new XmlDocument();
                    // Copying the module into its own document lets the absolute XPath below match
                    // only this module's test cases.
                    testCaseDoc.LoadXml(node.OuterXml);

                    // Select all nodes from testCaseList child
                    XmlNodeList testCaseNodes = testCaseDoc.SelectNodes("/TestModule/TestCaseList/TestCase");
                    foreach (XmlNode tcNode in testCaseNodes)
                    {

                        // Get TestCase Name
                        string test = tcNode.Attributes.GetNamedItem("Name").Value;

                        clsMapItem mapLine = new clsMapItem();

                        mapLine.Family = family;
                        mapLine.Feature = feature;
                        mapLine.Module = modName;
                        mapLine.Test = test;
                        mapLine.SortName = MakeSortableName(modName, test);
                        mapLine.DependsOn = DependsOnFromModuleXml(framework, absolutePath, modName, test);
                        this.Table.Add(mapLine);
                    
                    }
                }
            }

        }

        public List<clsMapItem> Table
        {
            get { return _data; }
        }

        /// <summary>
        /// Returns the keystone test name from the module's framework file as the dependency of
        /// test, or an empty string when test is itself the keystone, the framework is not OAT, CTF
        /// or UITF, the file does not exist, or the file marks no keystone. The path joins kit
        /// path, module path and framework file with backslashes, then turns forward slashes into
        /// backslashes.
        /// </summary>
        private string DependsOnFromModuleXml(string framework, string modPath, string module, string test)
        {
            // Parse the module's xml module file and find the key functionality.
            string retVal = "";

            string filePath = _kitPath + "\\" + modPath;
            string frameworkName = "";
            string testcasePath = "/PVSITEMS/SUITE/TESTCASE";

            // get the framework file to parse.
            switch (framework.ToUpper().Trim())
            {
                case ("OAT"):
                    frameworkName = "OATModule.xml";
                    break;
                case ("CTF"):
                    frameworkName = "CTFModule.xml";
                    break;
                case ("UITF"):
                    frameworkName = "UTModule.xml";
                    testcasePath = "/UTITEMS/SUITE/TESTCASE";
                    break;
            }

            if ("" != frameworkName)
            {
                filePath = filePath + "\\" + frameworkName;
                filePath = filePath.Replace('/', '\\');
                string keystone = _keystone[filePath] as string;
                // A cached empty keystone lands here too: every string contains the empty string,
                // so the test gets no dependency.
                if (null != keystone)
                {
                    // no need to load the module. use the existing keystone
                    if (test.Contains(keystone))
                    {
                        // This is a keystone testcase, skip it.
                    }
                    else
                    {
                        // add the dependency
                        retVal = keystone;
                    }
                }
                else if (File.Exists(filePath))
                {
                    // load the module, find the keystone and cache it
                    XmlDocument frameworkDoc = new XmlDocument();
                    frameworkDoc.XmlResolver = null;
                    frameworkDoc.Load(filePath);
                    // get the testcases and find the one marked as keystone
                    XmlNodeList testcases = frameworkDoc.SelectNodes(testcasePath);
                    keystone = "";
                    // Takes the first TESTCASE whose KEYSTONE attribute is "1"; a test case
                    // lacking KEYSTONE or NAME throws on the null attribute, which the catch
                    // treats as no keystone before moving on.
                    foreach (XmlNode node in testcases)
                    {
                        try
                        {
                            string tmpKeystone = node.Attributes.GetNamedItem("KEYSTONE").Value;
                            if ("1" == tmpKeystone)
                            {
                                keystone = node.Attributes.GetNamedItem("NAME").Value;
                                break; // found the keystone endo the loop
                            }
                        }
                        catch
                        {
                            keystone = "";
                        }
                    }

                    // cache the keystone test name for this module/file.
                    _keystone.Add(filePath, keystone);

                    // Example: with keystone Init, test Init_01 gets no dependency while test
                    // Copy_02 gets Init.
                    if (test.Contains(keystone))
                    {
                        // no dependency this is the keystone test.
                    }
                    else
                    {
                        // add the dependency
                        retVal = keystone;
                    }
                }
            }
            // A missing file is not cached, so File.Exists runs again for every later test of that
            // module.
            return retVal;
        }

        /// <summary>
        /// Builds suite, an underscore, the text of input before its trailing number, then that
        /// number padded to six digits, so tests sort numerically within a module. It scans from
        /// the end, growing a substring one character at a time while it still parses as a 16-bit
        /// integer; the first failure stops the scan and pos then marks the last character kept in
        /// the prefix. Example: suite Mod, input Test12: 2 and 12 parse, t12 fails with pos 3,
        /// giving Mod_Test000012. Input without trailing digits keeps its whole text and gets
        /// 000000.
        /// </summary>
        private string MakeSortableName(string suite, string input)
        {
            string retVal;

            short num = 0;
            int pos = input.Length - 1;

            int found = 0;
            // The loop stops before index 0, so the first character is never taken as part of the
            // number.
            while (pos > 0)
            {
                found++;
                // walk backwards through the string until a number is not found.
                try
                {
                    Int16 tmp = Convert.ToInt16(input.Substring(pos, found));
                    // save this -- used to fill in remainder of string should exception be thrown.
                    num = tmp;
                }
                catch
                {
                    // end the loop
                    break;
                }
                pos--;
            }

            string numStr = num.ToString().PadLeft(6,'0');
            retVal = suite + "_" + input.Substring(0, pos+1);
            retVal = retVal + numStr;
            return retVal;
        }

        /// <summary>
        /// Fills moduleMap from each /moduleMap/module element's name and feature attributes.
        /// Hashtable.Add throws on a repeated name and a missing attribute throws on null; the
        /// catch skips both, so the first entry for a name wins.
        /// </summary>
        private void LoadModuleMap(string moduleMapFile)
        {
            XmlDocument mapDoc = new XmlDocument();
            mapDoc.XmlResolver = null;
            mapDoc.Load(moduleMapFile);
            XmlNodeList nodes = mapDoc.SelectNodes("/moduleMap/module");
            foreach (XmlNode node in nodes)
            {
                // Add all the map entries to the hash table
                try
                {
                    moduleMap.Add(node.Attributes.GetNamedItem("name").Value,
                        node.Attributes.GetNamedItem("feature").Value);
                }
                catch
                {
                    // duplicate entries somewhere in this file.
                }
            }
        }
    }
}
