/*
 * Imports test results from .log, .ctf, .xml and .oat files into a list of per-test rows and, for
 * the text-log and XML formats, a list of per-suite summary rows. clsTestResults walks a directory
 * or takes a single file and picks a loader by extension. Each loader cuts the text or XML into
 * the pieces that clsTestResultItem and clsTestResultSummaryItem parse. Suite names, with their
 * family and subfamily, are resolved by FixSuite against whichever of the PLR table or the module
 * map the importer was built with. Every row goes through AddUnique, which keeps one row per
 * family, subfamily, suite and function and decides which repeated result wins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;

namespace ReportGen.DataClasses
{
   #region Test Result Item
   /// <summary>
   /// One test function's outcome, parsed from an OAT block, a text-log block or an XML
   /// TestFunction element. The PLR reference lets FixFunction expand a partial test name into the
   /// full test case name and build a sort key.
   /// </summary>
   public class clsTestResultItem
   {
      #region Member Variables
      private DateTime _stamp;
      private string _family;
      private string _subfamily;
      private string _suite;
      private string _function;
      /// <summary>
      /// Filled only through the out parameter of FixFunction; it stays null when a constructor
      /// never calls FixFunction.
      /// </summary>
      private string _sortName;
      private TestResult _result;
      private bool _isKnown;
      private string _issue = "";
      private clsPLR PLR;
      private clsPVSModMap MAP;
      #endregion //Member Variables

      #region Constructor and Destructor
      /// <summary>
      /// OAT form: logName is the test case id. A header line starting with "@#" + logName + ":"
      /// names the function, and a "STATUS:" line supplies the result. Result starts as Incomplete,
      /// so a block without a STATUS line stays Incomplete; when several header lines occur, the
      /// last one wins.
      /// </summary>
      public clsTestResultItem(string family, string subfamily, string suite, string logName, DateTime stamp, string oatPart, ref clsPLR plr, ref clsPVSModMap map)
      {
         PLR = plr;
         MAP = map;

         Suite = suite;
         Family = family;
         SubFamily = subfamily;
         Stamp = stamp;
         Result = TestResult.Incomplete;

         string[] lines = oatPart.Split('\n');
         foreach (string line in lines)
         {
            // Example: with suite "S" and logName "M", the line "@#M:Case|1:x" splits into "@#M",
            // "Case|1" and "x". The function becomes "S_Case|1", then "S_Case_1", then
            // "S_Case_1:x", because the later colon pieces are joined back on.
            if (line.StartsWith("@#" + logName + ":"))
            {
               string[] dotted = line.Split(':');
               Function = suite + "_" + dotted[1].Trim();
               Function = Function.Replace('|', '_');
               for (int iI = 2; iI < dotted.Count(); iI++)
               {
                  Function += ":" + dotted[iI];
               }

               Function = FixFunction(suite, Function, out _sortName);
            }
            else if (line.StartsWith("STATUS:"))
            {
               string[] value = line.Split(':');
               // Only the text between the first and second colon is used. An unrecognised word
               // gives Unexecuted, not Incomplete.
               Result = ToTestResult(value[1].Trim());
            }
         }
      }

      /// <summary>
      /// Text-log form: the "Test: " line gives the function, and the first "Result: " line sets
      /// the result and ends the scan. A block with a Test line but no Result line keeps
      /// Incomplete.
      /// </summary>
      public clsTestResultItem(string family, string subfamily, string suite, DateTime stamp, string logPart, ref clsPLR plr, ref clsPVSModMap map)
      {
         PLR = plr;
         MAP = map;

         Suite = suite;
         Family = family;
         SubFamily = subfamily;
         Stamp = stamp;

         string[] lines = logPart.Split('\n');
         foreach (string line in lines)
         {
            if (line.StartsWith("Test: "))
            {
               // Tokens are split on single spaces, so tokens[1] is the function name and
               // tokens[2] and tokens[3] are the words after it. A name with no pipe is kept
               // exactly as given and never passes through FixFunction, so SortName stays null for
               // it.
               string[] tokens = line.Split(' ');
               Function = tokens[1];
               Result = TestResult.Incomplete;

               if (Function.Contains("|"))
               {
                  // Known Issue
                  if (Function.EndsWith("|"))
                  {
                     // A trailing pipe marks a known issue: the pipe is dropped, the name is
                     // expanded, and the fourth token becomes the issue. If there is no fourth
                     // token, the IndexOutOfRangeException is caught, Issue stays empty and
                     // IsKnown stays false.
                     Function = Function.Substring(0, Function.Length - 1);
                     Function = FixFunction(suite, Function, out _sortName);
                     try
                     {
                        Issue = tokens[3];
                        IsKnown = true;
                     }
                     catch
                     {
                        Issue = "";
                     }
                  }
                  else
                  {
                     // A pipe inside the name becomes an underscore, and the third token is
                     // appended after a space unless it is "-". For example, "Test: A|b x" gives
                     // "A_b x". This branch also skips FixFunction.
                     Function = Function.Replace('|', '_');

                     if (tokens.Length >= 3)
                     {
                        if (tokens[2] != "-")
                        {
                           Function += " ";
                           Function += tokens[2];
                        }
                     }
                  }
               }
            }
            else if (line.StartsWith("Result: "))
            {
               string[] value = line.Split(' ');
               Result = ToTestResult(value[1].Trim());
               // The break means only the first Result line of the block counts.
               break;
            }
         }
      }

      /// <summary>
      /// XML form: the function name comes from the element's "name" attribute. The result comes
      /// from the "status" attribute of its TestFunctionStatus child; with no such child, the
      /// result is Incomplete.
      /// </summary>
      public clsTestResultItem(string family, string subfamily, string suite, DateTime stamp, XmlNode node, ref clsPLR plr, ref clsPVSModMap map)
      {
         PLR = plr;
         MAP = map;

         Suite = suite;
         Family = family;
         SubFamily = subfamily;
         Stamp = stamp;
         Function = node.Attributes.GetNamedItem("name").Value;
         Function = FixFunction(suite, Function, out _sortName);

         XmlNode test = node.SelectSingleNode("TestFunctionStatus");
         if (test != null)
         {
            Result = ToTestResult(test.Attributes.GetNamedItem("status").Value);
         }
         else
         {
            Result = TestResult.Incomplete;
         }
      }
      #endregion //Constructor and Destructor

      #region Public Properties
      public string Family
      {
         get { return _family; }
         set { _family = value; }
      }

      public string SubFamily
      {
         get { return _subfamily; }
         set { _subfamily = value; }
      }

      public string Suite
      {
         get { return _suite; }
         set { _suite = value; }
      }

      public DateTime Stamp
      {
         get { return _stamp; }
         set { _stamp = value; }
      }

      public string Function
      {
         get { return _function; }
         set { _function = value; }
      }

      public string SortName
      {
         get { return _sortName; }
         set { _sortName = value; }
      }

      public TestResult Result
      {
         get { return _result; }
         set { _result = value; }
      }

      public bool IsKnown
      {
         get { return _isKnown; }
         set { _isKnown = value; }
      }

      public string Issue
      {
         get { return _issue; }
         set { _issue = value; }
      }

      public string ResultText
      {
         get
         {
            string returnValue = "Unknown";
            switch (_result)
            {
               // Unexecuted, and any value not listed here, maps to "Unexecuted".
               case TestResult.Pass: returnValue = "Passed"; break;
               case TestResult.Fail: returnValue = "Failed"; break;
               case TestResult.Unsupported: returnValue = "Unsupported"; break;
               case TestResult.Incomplete: returnValue = "Incomplete"; break;
               default: returnValue = "Unexecuted"; break;
            }

            return returnValue;
         }
      }
      #endregion //Public Properties

      #region Private Methods
      /// <summary>
      /// Accepts the exact spellings used by the three source formats, and case matters: "Pass",
      /// "passed" and "SUCCESS" are a pass, but "PASS" falls to Unexecuted. Incomplete is never
      /// produced here; only the constructors set it directly.
      /// </summary>
      private TestResult ToTestResult(string value)
      {
         TestResult returnValue = TestResult.Unexecuted;
         switch (value)
         {
            case "Pass": case "passed":  case "SUCCESS":
               returnValue = TestResult.Pass;
               break;
            case "Fail": case "failed":  case "FAILED":
               returnValue = TestResult.Fail;
               break;
            case "Unsupported": case "unsupported": case "UNSUPPORTED":
               returnValue = TestResult.Unsupported;
               break;
            default:
               returnValue = TestResult.Unexecuted;
               break;
         }

         return returnValue;
      }

      /// <summary>
      /// Looks in the PLR table for rows whose test module equals the suite exactly and whose test
      /// case contains the input, ignoring case, and takes the first distinct test case as the full
      /// name. For example, input "case3" under suite "S" matches a stored test case "Case3_Long".
      /// With a PLR table but no match, the input comes back unchanged and sortName stays empty.
      /// Only when there is no PLR table is the sort key built from the input itself.
      /// </summary>
      private string FixFunction(string suite, string input, out string sortName)
      {
         string returnValue = input;
         sortName = "";

         // Attempt to find and expand function
         if (PLR != null)
         {
            List<clsPLRItem> list = PLR.Table;
            var items =
                (from plr in list where plr.TestModule == suite && plr.TestCase.ToLower().Contains(input.ToLower()) select new { plr.TestCase }
                   ).Distinct();
            if (items.Count() != 0)
            {
               foreach (var item in items)
               {
                  returnValue = item.TestCase;
                  sortName = MakeSortableName(suite, returnValue);
                  break;
               }
            }
         }
         // Expand sortable name 
         else
         {
            sortName = MakeSortableName(suite, returnValue);
         }

         return returnValue;
      }

      /// <summary>
      /// Builds a sort key by moving left from the end while the growing tail still parses as a
      /// 16-bit integer, then pads that number to six digits so that text order follows numeric
      /// order. Example: suite "S" and "Test12" read "2", then "12", then fail on "t12" at index 3,
      /// giving "S_Test" + "000012". A name with no trailing digits keeps its full text and gets
      /// "000000". A tail above 32767 overflows, which also ends the scan.
      /// </summary>
      private string MakeSortableName(string suite, string input)
      {
         string returnValue;
         short number = 0;

         // Try to make a sortable name
         int length = 0;
         int iI = input.Length - 1;
         // The loop stops at index 1, so for a non-empty input the first character is never read
         // into the number and always stays in the prefix.
         for (; iI > 0; iI--)
         {
            length++;
            try
            {
               short value = Convert.ToInt16(input.Substring(iI, length));
               number = value;
            }
            catch
            {
               break;
            }
         }
         // A short has at most five digits, so six-place padding never cuts any digits off.
         string sortme = number.ToString().PadLeft(6, '0');
         returnValue = suite + "_" + input.Substring(0, iI + 1) + sortme;
         return returnValue;
      }
      #endregion //Private Methods
   }
   #endregion //Test Result Item

   #region Test Result Summary Item
   /// <summary>
   /// Per-suite counts. Counted is the number of test rows the loader saw. Total is read from the
   /// log's summary text or, for XML, set to that same count.
   /// </summary>
   public class clsTestResultSummaryItem
   {
      #region Member Variables
      private DateTime _stamp;
      private string _suite;
      private uint _total;
      private uint _found;
      private uint _passed;
      private uint _failed;
      private uint _known;
      private uint _unsupported;
      private uint _crashed;
      private bool _completed;
      private uint _counted;
      #endregion //Member Variables

      #region Constructors and Destructors
      /// <summary>
      /// Used for a suite whose XML file could not be loaded; that loader then sets Suite,
      /// Completed and Crashed. Stamp keeps DateTime's default value.
      /// </summary>
      public clsTestResultSummaryItem()
      {
         _suite = "";
         _total = 0;
         _found = 0;
         _passed = 0;
         _failed = 0;
         _known = 0;
         _unsupported = 0;
         _crashed = 0;
         _completed = false;
         _counted = 0;
      }
      #endregion //Constructors and Destructors

      #region Public Methods
      /// <summary>
      /// Parses the suite's summary lines: a line containing "# Tests", "# Pass", "# Fail" or "#
      /// Unsupported" gives the number after its first colon, so "S # Pass: 12" sets Passed to 12.
      /// The checks run in that order and the first match wins for each line. A value that is not
      /// an unsigned integer throws. With an empty part, only the passed-in values are set and the
      /// parsed counts stay zero.
      /// </summary>
      public clsTestResultSummaryItem(string suite, DateTime stamp, uint known, uint count, bool completed, string part)
      {
         Crashed = 0;
         Suite = suite;
         Stamp = stamp;
         Completed = completed;
         Counted = count;
         Known = known;
         string[] lines = part.Split('\n');
         foreach (string line in lines)
         {
            if (line.Contains("# Tests"))
            {
               string[] dotted = line.Split(':');
               Total = Convert.ToUInt32(dotted[1].Trim());
            }
            else if (line.Contains("# Pass"))
            {
               string[] dotted = line.Split(':');
               Passed = Convert.ToUInt32(dotted[1].Trim());
            }
            else if (line.Contains("# Fail"))
            {
               string[] dotted = line.Split(':');
               Failed = Convert.ToUInt32(dotted[1].Trim());
            }
            else if (line.Contains("# Unsupported"))
            {
               string[] dotted = line.Split(':');
               Unsupported = Convert.ToUInt32(dotted[1].Trim());
            }
         }
      }

      /// <summary>
      /// XML form: Total is the number of TestFunction elements the loader counted. The passed,
      /// failed, known and unsupported counts come from attributes of the TestSuiteStatus node, and
      /// all are zero when there is no such node.
      /// </summary>
      public clsTestResultSummaryItem(string suite, DateTime stamp, uint count, bool completed, XmlNode node)
      {
         Crashed = 0;
         Suite = suite;
         Stamp = stamp;
         Completed = completed;
         Counted = count;
         Total = count;
         if (node != null)
         {
            Passed = Convert.ToUInt32(node.Attributes.GetNamedItem("passed").Value);
            Failed = Convert.ToUInt32(node.Attributes.GetNamedItem("failed").Value);
            Known = Convert.ToUInt32(node.Attributes.GetNamedItem("known").Value);
            Unsupported = Convert.ToUInt32(node.Attributes.GetNamedItem("unsupported").Value);
         }
         else
         {
            Passed = 0;
            Failed = 0;
            Known = 0;
            Unsupported = 0;
         }
      }
      #endregion //Public Methods

      #region Public Properties
      public string Suite
      {
         get { return _suite; }
         set { _suite = value; }
      }

      public DateTime Stamp
      {
         get { return _stamp; }
         set { _stamp = value; }
      }

      public uint Total
      {
         get { return _total; }
         set { _total = value; }
      }

      public uint Found
      {
         get { return _found; }
         set { _found = value; }
      }

      public uint Passed
      {
         get { return _passed; }
         set { _passed = value; }
      }

      public uint Failed
      {
         get { return _failed; }
         set { _failed = value; }
      }

      public uint Known
      {
         get { return _known; }
         set { _known = value; }
      }

      public uint Unsupported
      {
         get { return _unsupported; }
         set { _unsupported = value; }
      }

      public uint Crashed
      {
         get { return _crashed; }
         set { _crashed = value; }
      }

      public bool Completed
      {
         get { return _completed; }
         set { _completed = value; }
      }

      public uint Counted
      {
         get { return _counted; }
         set { _counted = value; }
      }
      #endregion //Public Properties
   }
   #endregion //Test Result Summary Item

   #region Test Results Importer
   /// <summary>
   /// Owns the imported rows and summaries. Each constructor sets only one of PLR or MAP and leaves
   /// the other null, which decides how FixSuite resolves suites. Each constructor also registers
   /// the extensions before importing, because the directory walk reads supportedTypes.
   /// </summary>
   public class clsTestResults
   {
      #region Member Variables
      List<clsTestResultItem> _data = new List<clsTestResultItem> ();
      List<clsTestResultSummaryItem> _summarydata = new List<clsTestResultSummaryItem>();
      Hashtable supportedTypes;
      /// <summary>
      /// Maps each AddUnique key to that row's index in _data, stored as a string.
      /// </summary>
      Hashtable unique = new Hashtable();
      clsPLR PLR = null;
      clsPVSModMap MAP = null;
      /// <summary>
      /// incomplete counts OAT test blocks that ended without a STATUS line; unknown counts suites
      /// that the module map could not place.
      /// </summary>
      int incomplete = 0;
      int unknown = 0;
      /// <summary>
      /// _tickCount and _periodCount throttle the progress dots of EchoDot and decide when a line
      /// of dots wraps.
      /// </summary>
      int _tickCount = 0;
      int _periodCount = 0;
      #endregion //Member Variables

      #region Constructors and Destructors
      public clsTestResults(DirectoryInfo sourceDir, ref clsPLR plr, bool doDeepSearch)
      {
         PLR = plr;
         AddSupportedFileTypes();
         Import(sourceDir, doDeepSearch);
      }

      public clsTestResults(string sourceFile, ref clsPLR plr)
      {
         PLR = plr;
         AddSupportedFileTypes();
         Import(sourceFile);
      }

      public clsTestResults(DirectoryInfo sourceDir, ref clsPVSModMap map, bool doDeepSearch)
      {
         MAP = map;
         AddSupportedFileTypes();
         Import(sourceDir, doDeepSearch);
      }

      public clsTestResults(string sourceFile, ref clsPVSModMap map)
      {
         MAP = map;
         AddSupportedFileTypes();
         Import(sourceFile);
      }
      #endregion //Constructors and Destructors

      #region Public Methods
      /// <summary>
      /// Depth-first: with doDeepSearch, every subdirectory is imported before this directory's own
      /// files, with a progress dot after each one. Files whose lower-cased extension is not
      /// registered are skipped here, whereas the single-file overload throws for them.
      /// </summary>
      public void Import(DirectoryInfo sourceDir, bool doDeepSearch)
      {
         DirectoryInfo[] dirs = sourceDir.GetDirectories();
         if (doDeepSearch && dirs != null)
         {
            foreach (DirectoryInfo dir in dirs)
            {
               Import(dir, doDeepSearch);
               EchoDot(false);
            }
         }

         FileInfo[] files = sourceDir.GetFiles();
         if (files != null)
         {
            foreach (FileInfo file in files)
            {
               if (supportedTypes.ContainsKey(file.Extension.ToLower()))
               {
                  Import(file.FullName);
               }
            }
         }
      }

      /// <summary>
      /// Picks the loader by lower-cased extension; .log and .ctf share the text-log loader. A
      /// missing file or an unknown extension throws a plain Exception with the message shown.
      /// </summary>
      public void Import(string sourceFile)
      {
         FileInfo file = new FileInfo(sourceFile);
         if (file.Exists)
         {
            switch (file.Extension.ToLower())
            {
               case ".log": case ".ctf":
                  LoadFromLog(file);
                  break;
               case ".xml":
                  LoadFromXML(file);
                  break;
               case ".oat":
                  LoadFromOAT(file);
                  break;
               default:
                  Exception ex = new Exception("Error: File format '" + file.Extension + "' is not supported.");
                  throw ex;
            }
         }
         else
         {
            Exception ex = new Exception("Error: File '" + sourceFile + "' not found.");
            throw ex;
         }

         EchoDot(false);
      }

      public List<clsTestResultItem> Table
      {
         get { return _data; }
      }

      public List<clsTestResultSummaryItem> SummaryTable
      {
         get { return _summarydata; }
      }
      #endregion //Public Methods

      #region Loaders
      /// <summary>
      /// Reads a text log made of blocks, each starting with a "Suite:" line. For each suite it
      /// resets the counters and turns each test, from its "Test:" line through its "Result:" line,
      /// into one item. It also collects the lines of the suite's result summary into a summary
      /// row. Lines inside a suite are not trimmed, so their prefixes must start in the first
      /// column.
      /// </summary>
      private void LoadFromLog(FileInfo source)
      {
         TextReader reader = new StreamReader(source.FullName);
         string stream;
         uint Count = 0, totalPassed = 0, totalFailed = 0, totalUnsupported = 0, known = 0;
         bool summaryExists = false;
         string suite = "";
         DateTime stamp = DateTime.Now;
         while ((stream = reader.ReadLine()) != null)
         {
            stream = stream.Trim();
            // This is a while, not an if: when the inner loop stops on the next "Suite:" line,
            // stream still holds that line, so this loop starts the next suite without reading
            // another line.
            while (stream != null && stream.StartsWith("Suite:"))
            {
               summaryExists = false;
               Count = 0;
               totalPassed = 0; totalFailed = 0; totalUnsupported = 0; known = 0;
               string logPart = "", summaryPart = "";
               bool testExists = false;
               bool startSummary = false;
               string family = "", subfamily = "";

               // The suite name is everything after the first space. FixSuite then normalises it
               // and also returns the family and subfamily.
               suite = stream.Substring(stream.IndexOf(' ')).Trim();
               suite = FixSuite(suite, out family, out subfamily);

               while ((stream = reader.ReadLine()) != null)
               {
                  if (stream.StartsWith("Time:"))
                  {
                     // Expects "Time: <date> <time>" separated by single spaces. The stamp applies
                     // to every later item, across suites, until the next Time line.
                     string[] dotted = stream.Split(' ');
                     string timeStr = dotted[1] + " " + dotted[2];
                     stamp = Convert.ToDateTime(timeStr);
                  }

                  // Lines are collected only from the first "Test:" line on, so text between tests
                  // is left out.
                  if (testExists == false)
                  {
                     testExists = stream.StartsWith("Test:");
                  }

                  if (testExists)
                  {
                     logPart += stream + "\n";
                  }

                  // The Result line is already in logPart before the item is built, and clearing
                  // logPart afterwards lets the next test start clean.
                  if (stream.StartsWith("Result:"))
                  {
                     // Add item
                     clsTestResultItem item = new clsTestResultItem(family, subfamily, suite, stamp, logPart, ref PLR, ref MAP);
                     AddUnique(item);

                     if (item.IsKnown)
                     {
                        known++;
                     }

                     if (item.Result == TestResult.Pass)
                     {
                        totalPassed++;
                     }
                     else if (item.Result == TestResult.Fail)
                     {
                        totalFailed++;
                     }
                     else if (item.Result == TestResult.Unsupported)
                     {
                        totalUnsupported++;
                     }
                     Count++;
                     testExists = false;
                     logPart = "";
                  }

                  // The summary starts at a line that contains both the suite name and "Result
                  // Summary:". That line itself is kept when it also starts with the suite name.
                  if (stream.Trim().Contains(suite) && stream.Trim().Contains("Result Summary:"))
                  {
                     startSummary = true;
                  }

                  if (startSummary && stream.StartsWith(suite))
                  {
                     summaryPart += stream + "\n";
                  }

                  // The first line that does not start with the suite name closes the summary and
                  // records it as completed, using the known and item counts gathered so far for
                  // this suite.
                  if (startSummary && !stream.StartsWith(suite))
                  {
                     summaryExists = true;
                     clsTestResultSummaryItem items = new clsTestResultSummaryItem(suite, stamp, known, Count, true, summaryPart);
                     SummaryTable.Add(items);
                     summaryPart = "";
                     startSummary = false;
                  }

                  if (stream.StartsWith("Suite:"))
                  {
                     // The next suite begins; the outer loop takes it
                     break;
                  }
               }

               // A test still open when the suite ends has no Result line, so its item keeps
               // Incomplete and is counted as failed here.
               if ("" != logPart)
               {
                  // Add item
                  clsTestResultItem item = new clsTestResultItem(family, subfamily, suite, stamp, logPart, ref PLR, ref MAP);
                  AddUnique(item);

                  if (item.IsKnown)
                  {
                     known++;
                  }

                  if (item.Result == TestResult.Pass)
                  {
                     totalPassed++;
                  }
                  else if (item.Result == TestResult.Fail || item.Result == TestResult.Incomplete)
                  {
                     totalFailed++;
                  }
                  Count++;
                  logPart = "";
               }
            }
         } // End while
         reader.Close();
         // Only the last suite in the file is checked here, because summaryExists is reset for
         // each suite. If that suite had no summary, a row marked not completed, with one crash
         // and that suite's tallies, is added.
         if ("" != suite && !summaryExists)
         {
            clsTestResultSummaryItem items = new clsTestResultSummaryItem(suite, stamp, known, Count, false, "");
            items.Crashed++;
            items.Passed = totalPassed;
            items.Unsupported = totalUnsupported;
            items.Failed = totalFailed;
            SummaryTable.Add(items);
         }
      }

      // Loads the repeatable testcase data from the XML log file
      // This is NOT testrunlog.xml file, but each individual suites results file
      private void LoadFromXML(FileInfo source)
      {
         string suite = "";
         uint Count = 0;

         XmlDocument doc = new XmlDocument();
         // Setting XmlResolver to null stops the parser from fetching external DTDs or entities.
         doc.XmlResolver = null;
         string family = "", subfamily = "";

         // Load the XML file
         try
         {
            doc.Load(source.FullName);
         }
         catch
         {
            // Invalid file; Probably because more than one TestRunLog exists.  
            // Record as crashed
            string[] Fileparts = source.Name.Split('_');
            // Takes the file name from its second underscore-separated piece onward, so
            // "run_ModA_x.xml" gives "ModA_x.xml" before FixSuite. A name without an underscore is
            // used whole.
            suite = Fileparts.Length > 1 ? source.Name.Substring(source.Name.IndexOf(Fileparts[1])) : source.Name;
            suite = FixSuite(suite, out family, out subfamily);

            // No per-test rows are added for this file; the summary records one crash, and every
            // count is zero.
            clsTestResultSummaryItem items = new clsTestResultSummaryItem();
            items.Completed = false;
            items.Suite = suite;
            items.Crashed++;
            SummaryTable.Add(items);
            return;
         }

         // For all of the <TestRunLog> tags
         XmlNodeList nodeList = doc.GetElementsByTagName("TestRunLog");
         foreach (XmlNode node in nodeList)
         {
            DateTime stampStr = DateTime.Now;

            XmlDocument newDoc = new XmlDocument();
            newDoc.XmlResolver = null;
            // Each TestRunLog's inner XML is parsed as a document of its own, so the XPath paths
            // below are relative to its root TestSuite element. Inner XML with more than one
            // top-level element makes LoadXml throw.
            newDoc.LoadXml(node.InnerXml);
            XmlNodeList nodeListSuite = newDoc.GetElementsByTagName("TestSuite");
            foreach (XmlNode suiteNode in nodeListSuite)
            {
               suite = (suiteNode.Attributes.GetNamedItem("name").Value);
               suite = FixSuite(suite, out family, out subfamily);

               try
               {
                  // A missing or unreadable time attribute falls back to the current time.
                  stampStr = Convert.ToDateTime(suiteNode.Attributes.GetNamedItem("time").Value);
               }
               catch
               {
                  stampStr = DateTime.Now;
               }

               // Count is reset for each suite and passed to the summary, where it becomes both
               // Counted and Total.
               Count = 0;
               XmlNodeList nodeListFunction = newDoc.SelectNodes("TestSuite/TestFunction");
               foreach (XmlNode functionNode in nodeListFunction)
               {
                  clsTestResultItem item = new clsTestResultItem(family, subfamily, suite, stampStr, functionNode, ref PLR, ref MAP);
                  AddUnique(item);
                  Count++;
               }

               XmlNode summaryNode = newDoc.SelectSingleNode("TestSuite/TestSuiteStatus");
               clsTestResultSummaryItem items = new clsTestResultSummaryItem(suite, stampStr, Count, true, summaryNode);
               SummaryTable.Add(items);
            } // End foreach
         } // End foreach
      }

      // Loads the testcase results from an OAT log file
      private void LoadFromOAT(FileInfo source)
      {
         // Reads an OAT log line by line, tracking the current test case id, its suite and the
         // latest time stamp. A line starting with "@#" plus the id and a colon opens a test
         // block. The inner loop reads until that block's STATUS line, the next "@#" line or a
         // RESULT line, and each block becomes one item. This format produces no summary rows.
         TextReader reader = new StreamReader(source.FullName);
         string stream;
         string suite = "";
         string testcase = "";
         DateTime stamp = DateTime.Now;
         string timeStr = "";
         string timeStr2 = "";
         string logPart = "";
         string family = "";
         string subfamily = "";
         while ((stream = reader.ReadLine()) != null)
         {
            stream = stream.Trim();
            // Before any suite is known, the text between the first "#" and any second "#" on the
            // first "@#" line becomes the test case id, and FixSuite derives the suite from it.
            if ("" == suite && stream.StartsWith("@#"))
            {
               string[] dotted = stream.Split('#');
               testcase = dotted[1].Trim();
               suite = FixSuite(testcase, out family, out subfamily);
            }
            else if (stream.StartsWith("TimeStamp:"))
            {
               // Both stamp lines expect "<key> <date> <time>"; whichever comes later in the file
               // sets the stamp for the items that follow.
               string[] dotted = stream.Split(' ');
               timeStr = dotted[1].Trim() + " " + dotted[2];
               stamp = Convert.ToDateTime(timeStr);
            }
            else if (stream.StartsWith("TestRunTimeStamp:"))
            {
               string[] dotted = stream.Split(' ');
               timeStr2 = dotted[1].Trim() + " " + dotted[2];
               stamp = Convert.ToDateTime(timeStr2);
            }
            else if (stream.StartsWith("BREWMPVer:"))
            {
               string[] colon = stream.Split(':');
               string suiteVersion = colon[1].Trim();
            }
            else if (stream.StartsWith("FrameworkVer:"))
            {
               string[] dotted = stream.Split(':');
               string framework = stream.Substring(stream.IndexOf("FrameworkVer:")).Trim();
            }
            else if (stream.StartsWith("PlatformID:"))
            {
               string[] colon = stream.Split(':');
               string platform = colon[1].Trim();
            }
            else if (stream.StartsWith("ModuleVer:"))
            {
               string[] colon = stream.Split(':');
               string module = colon[1].Trim();
            }
            else if (stream.StartsWith("@#" + testcase + ":"))
            {
               // Only the header line and the STATUS line go into logPart; the lines between them
               // are read and dropped.
               logPart = stream;
               while ((stream = reader.ReadLine()) != null)
               {
                  if (stream.StartsWith("STATUS:"))
                  {
                     // Add item
                     logPart += "\n" + stream;
                     clsTestResultItem item = new clsTestResultItem(family, subfamily,  suite, testcase, stamp, logPart, ref PLR, ref MAP);
                     AddUnique(item);
                     logPart = "";
                     break;
                  }

                  // A new "@#" line before any STATUS means the open test never reported. That
                  // test is stored from its header alone, so it stays Incomplete, and the new line
                  // becomes the open header.
                  if (stream.StartsWith("@#"))
                  {
                     // Testcase results are incomplete; no status found for a testcase;
                     // This is probably because of a crash.
                     incomplete++;
                     clsTestResultItem item = new clsTestResultItem(family, subfamily,  suite, testcase, stamp, logPart, ref PLR, ref MAP);
                     AddUnique(item);
                     logPart = stream;

                     // Recovering from the crash and proceeding to the testcase
                     if (stream.StartsWith("@#" + testcase + ":"))
                     {
                        continue;
                     }
                     else
                     {
                        // The new id is the text between the first "#" and the next colon, so
                        // "@#Mod2:case" gives "Mod2", and the suite is looked up again. If the
                        // line has that form, the loop keeps reading for its STATUS; otherwise
                        // control returns to the outer loop.
                        string[] hash = stream.Split('#');
                        testcase = hash[1].Split(':')[0].Trim();
                        suite = FixSuite(testcase, out family, out subfamily);
                        if (stream.StartsWith("@#" + testcase + ":"))
                        {
                           // A testcase of another module; proceed to its STATUS
                           continue;
                        }
                        break;
                     }
                  }

                  if (stream.StartsWith("RESULT:"))
                  {
                     // This happens sometimes.  The last result doesnt post to the log with a STATUS: line afterwards.
                     clsTestResultItem item = new clsTestResultItem(family, subfamily,  suite, testcase, stamp, logPart, ref PLR, ref MAP);
                     AddUnique(item);

                     // Testcase had a crash at the last testcase.
                     incomplete++;
                     logPart = "";
                     break;
                  }
               } // End while
            }
            else if (stream.StartsWith("@#"))
            {
               // Any other "@#" line switches the current test case id and suite, so later headers
               // must carry this new id.
               string[] dotted = stream.Split('#');
               testcase = dotted[1].Trim();
               suite = FixSuite(testcase, out family, out subfamily);
            }
         } // Loop exhausted the file.

         reader.Close();
         // A block still open at the end of the file is stored as well; without a STATUS line, its
         // result stays Incomplete.
         if ("" != logPart)
         {
            clsTestResultItem item = new clsTestResultItem(family, subfamily,  suite, testcase, stamp, logPart, ref PLR, ref MAP);
            AddUnique(item);
         }
      }
      #endregion //Loaders

      #region Private Methods
      /// <summary>
      /// Keys are lower-case extensions including the dot, matching the lower-cased
      /// FileInfo.Extension checked in Import.
      /// </summary>
      private void AddSupportedFileTypes()
      {
         supportedTypes = new Hashtable();
         supportedTypes.Add(".xml", ".xml");
         supportedTypes.Add(".log", ".log");
         supportedTypes.Add(".ctf", ".ctf");
         supportedTypes.Add(".oat", ".oat");
      }
      
      /// <summary>
      /// Resolves a raw suite name to a module name plus family and subfamily, which stay "Unknown"
      /// when nothing matches. With a PLR table, the first distinct row whose test module occurs
      /// inside the input, ignoring case, wins: "run_moda_x" matches module "ModA" and returns
      /// "ModA". With only a module map, an exact case-insensitive match is tried first, then a
      /// match where either name contains the other. With neither, the input comes back unchanged.
      /// </summary>
      private string FixSuite(string input, out string family, out string subfamily)
      {
         string returnValue = input;
         family = "Unknown";
         subfamily = "Unknown";

         // First try to get family and subfamily from PLR
         if (PLR != null)
         {
            List<clsPLRItem> list = PLR.Table;
            var items =
              (from plr in list where input.ToLower().Contains(plr.TestModule.ToLower()) select new { plr.Family, plr.SubFamily, plr.TestModule }).Distinct();
            if (items.Count() != 0)
            {
               foreach (var item in items)
               {
                  family = item.Family;
                  subfamily = item.SubFamily;
                  returnValue = item.TestModule;
                  break;
               }
            }
         }
         // If no PLR, then try to use the family, subfamily from the MAP
         else if (MAP != null)
         {
            // Try to find module by name; (there should only be one)
            List<clsMapItem> list = MAP.Table;
            var items =
              (from map in list where map.Module.ToLower() == input.ToLower() select new { map.Family, map.Feature, map.Module }).Distinct();
            if (items.Count() != 0)
            {
               foreach (var item in items)
               {
                  family = item.Family;
                  subfamily = item.Feature;
                  returnValue = item.Module;
                  break;
               }
            }
            else
            {
               List<clsMapItem> list2 = MAP.Table;
               var items2 =
                  (from map in list2 where input.ToLower().Contains(map.Module.ToLower()) || map.Module.ToLower().Contains(input.ToLower()) select new { map.Family, map.Feature, map.Module }).Distinct();
               if (items2.Count() != 0)
               {
                  foreach (var item in items2)
                  {
                     family = item.Family;
                     subfamily = item.Feature;
                     returnValue = item.Module;
                     break;
                  }
               }
               else
               {
                  // Worst case; Dont know; Put it in a bucket called "Unknown"
                  unknown++;
               }
            }
         }

         return returnValue;
      }

      // Add a unique testcase to the data set.
      private void AddUnique(clsTestResultItem newItem)
      {
         // The key joins the four fields with no separator, and unique stores the row's index in
         // Table as a string. Because rows are found by index, Table must only grow by appending
         // and must never be reordered or shrunk.
         int hashIndex = 0;
         clsTestResultItem oldItem = null;

         // Get the Key which is unique based on Suite, Family, SubFamily, Function
         string key = newItem.Family + newItem.SubFamily + newItem.Suite + newItem.Function;

         // Look to see if this function already exists in the hash
         string val = unique[key] as string;
         if (val != null)
         {
            hashIndex = Convert.ToInt32(val);
            // A repeat replaces the stored row only by the rules below; every other pair keeps the
            // old row. For example, Pass then Fail keeps Pass, Unsupported then Fail keeps
            // Unsupported, and Unexecuted then Fail keeps Unexecuted.
            oldItem = Table[hashIndex];
         }
         else
         {
            // Doesnt exist; Add it to the table; Update the hashIndex
            Table.Add(newItem);
            hashIndex = Table.Count() - 1;
            val = hashIndex.ToString();
            unique.Add(key, val);
            return;
         }

         // It exists already compare the two items

         // If old result is not a pass but the new item is, always overwrite.
         if (oldItem.Result != TestResult.Pass && newItem.Result == TestResult.Pass)
         {
            Table[hashIndex] = newItem;
            return;
         }

         // If the old result is a fail but the new item is an unsupported, overwrite
         if (oldItem.Result == TestResult.Fail && newItem.Result == TestResult.Unsupported)
         {
            Table[hashIndex] = newItem;
            return;
         }

         // It was incomplete but the result is either a failure or an unsupported.  Trust the testfunction's determination
         if (oldItem.Result == TestResult.Incomplete)
         {
            if (newItem.Result == TestResult.Fail || newItem.Result == TestResult.Unsupported)
            {
               Table[hashIndex] = newItem;
            }
         }
      }

      /// <summary>
      /// Prints at most one dot per 1250 ms of Environment.TickCount. After 20 dots are written
      /// inline, the 21st ends the line and the count restarts, so each full line holds 21 dots.
      /// With forceNewLine, it prints a dot, ends the line at once and restarts both the count and
      /// the timer.
      /// </summary>
      private void EchoDot(bool forceNewLine)
      {
         if (!forceNewLine)
         {
            if (_tickCount + 1250 < Environment.TickCount)
            {
               _periodCount++;
               if (_periodCount > 20)
               {
                  Console.WriteLine(".");
                  _periodCount = 0;
               }
               else
               {
                  Console.Write(".");
               }
               _tickCount = Environment.TickCount;
            }
         }
         else
         {
            Console.WriteLine(".");
            _periodCount = 0;
            _tickCount = Environment.TickCount;
         }
      }

      #endregion //Private Methods
   }
   #endregion //Test Results Importer
}
