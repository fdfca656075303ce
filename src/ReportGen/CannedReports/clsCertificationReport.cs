/*
 * Builds a certification report in Word. The PLR file, the results directory, the template and the
 * output path come from command-line options, with fallbacks built from environment variables.
 * Execute opens the template in Word and replaces the recognised fields with summary and detail
 * tables. It then saves the document and shows it. Execute must run first, because it sets _plr,
 * _results, _wordapp and _worddoc, which ProcessTemplate and the Do methods read. EchoDot prints
 * console progress and keeps its tick and period state across the whole run.
 */
using System;
using System.Linq;
using System.IO;

using ReportGen.DataClasses;

namespace ReportGen.CannedReports
{
    class clsCertificationReport
    {
        /// <summary>
        /// Source of the command parser (CP) and the Log used while resolving options.
        /// </summary>
        private ReportGen _gen;
        private clsPLR _plr;
        private clsTestResults _results;
        /// <summary>
        /// The Word application and document are set in Execute; the table-building methods write
        /// through _wordapp.Selection, so their output lands wherever the cursor currently is.
        /// </summary>
        private Microsoft.Office.Interop.Word.Application _wordapp = null;
        private Microsoft.Office.Interop.Word.Document _worddoc = null;
        /// <summary>
        /// _tickCount holds the Environment.TickCount (milliseconds) of the last progress dot, and
        /// _periodCount holds how many dots are on the current console line.
        /// </summary>
        private int _tickCount;
        private int _periodCount;

        public clsCertificationReport(ReportGen gen)
        {
            _gen = gen;
            // Seeding with the current tick means the first dot appears only after 1250 ms have
            // passed.
            _tickCount = Environment.TickCount;
            _periodCount = 0;
        }

        private ReportGen Gen
        {
            get
            {
                return _gen;
            }
        }


        public void ShowWizard()
        {
           
        }

        /// <summary>
        /// With forceNewLine false, writes at most one dot per 1250 ms elapsed and ends the line
        /// when the count passes 20. With true, always writes a dot plus a newline and resets both
        /// counters, so the following log text starts on a fresh line.
        /// </summary>
        private void EchoDot(bool forceNewLine)
        {
            if (forceNewLine == false)
            {
                if ((_tickCount + 1250) < Environment.TickCount)
                {
                    _periodCount++;
                    // Example: when the count is already 20, the next due dot makes it 21, writes
                    // "." with a newline and resets to 0.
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
                return;
            }
            
            Console.WriteLine(".");
            _periodCount = 0;
            _tickCount = Environment.TickCount;
        }


        /// <summary>
        /// Resolves options in a fixed order: PLR, results, template, then outfile. -results is
        /// required; the others have defaults. A missing required option, a missing value or a
        /// missing file throws an Exception whose message goes to the caller.
        /// </summary>
        public void Execute()
        {
            Array param;
            // If an environment variable is unset, GetEnvironmentVariable returns null and the
            // concatenation yields only the suffix path.
            string outfile = Environment.GetEnvironmentVariable("USERPROFILE") + @"\CertRpt.doc";
            string template = Environment.GetEnvironmentVariable("BREWMP_TOOLSET") + @"\bin\templates\BL1_Certification_Report.dotx";
            string plr = Environment.GetEnvironmentVariable("BREWMP_TOOLSET") + @"\bin\Validation\BL1BFS.xml";
            // For BL1 PLR XML is not released yet. Keeping this code until PLR XML is released.
            if (!File.Exists(plr))
            {
                // Keeps the first candidate path, so that when neither file exists the error at
                // the default-PLR branch names the first candidate.
                string strTemp = plr;
                plr = Environment.GetEnvironmentVariable("BREWMP_TOOLSET") + @"\bin\Validation\BL1PLR.xml";
                if (!File.Exists(plr))
                {
                    plr = strTemp;
                }
            } 
            
            // A return of 0 is treated as the option being present; only the first value in param
            // is read, and a present option with no value throws.
            if (Gen.CP.GetCommamd("plr", out param) == 0)
            {
                if (param != null)
                {
                    FileInfo txtfile = new FileInfo (param.GetValue(0).ToString());
                    if (txtfile.Exists)
                    {
                        Gen.Log.WriteLine ("PLR '" + txtfile.FullName + "' will be used.", true);
                        // An explicit -plr file is used even when the default file also exists.
                        _plr = new clsPLR(txtfile.FullName);
                    }
                    else
                    {
                        throw new Exception("Error: PLR '" + txtfile.FullName + "' for -plr does not exist.");
                    }
                }
                else
                {
                    throw new Exception("Error: You must specify a file for -plr command.");
                }
            }

            else if (File.Exists (plr))
            {
                Gen.Log.WriteLine("Default PLR '" + plr + "' will be used.", true);
                _plr = new clsPLR(plr);
            }

            else
            {
                throw new Exception("Error: Default PLR '" + plr + "' does not exist.");
            }

            if (Gen.CP.GetCommamd ("results", out param) == 0)
            {
                if (param != null)
                {
                    DirectoryInfo txtdir = new DirectoryInfo(param.GetValue(0).ToString());
                    if (txtdir.Exists)
                    {
                        Gen.Log.WriteLine ("Results from '" + txtdir.FullName + "' will be used.", true);
                        // _plr is passed by ref, so clsTestResults can change which PLR object the
                        // later table methods use.
                        _results = new clsTestResults(txtdir, ref _plr, true);
                    }
                    else
                    {
                        throw new Exception("Error: Directory '" + txtdir.FullName + "' for -results does not exist.");
                    }
                }
                else
                {
                    throw new Exception("Error: You must specify a directory for -results command.");
                }

            }

            else
            {
                throw new Exception("Error: You must specify a -results command.");
            }

            // Prepared ahead so that the single existence check below reports either the default
            // path or the user-supplied path with the matching hint.
            string used_default = "Error: Default template '" + template + "' not found. Use -template to specify location.";
            if (Gen.CP.GetCommamd ("template", out param) == 0)
            {
                if (param != null)
                {
                    template = param.GetValue(0).ToString();
                    used_default = "Error: File '" + template + "' specified for -template does not exist.";
                }
                else
                {
                    throw new Exception("Error: You must specify a file for -template command.");
                }
            }


            if (File.Exists(template) == true)
            {
                Gen.Log.WriteLine("Template '" + template + "' will be used.", true);
            }
            else
            {
                throw new Exception(used_default);
            }

            // Unlike the other options, -outfile with no value is ignored and the default under
            // the user profile is kept without a message.
            if (Gen.CP.GetCommamd("outfile", out param) == 0)
            {
                if (param != null)
                {
                    FileInfo file = new FileInfo(param.GetValue(0).ToString());
                    if (file.Exists == true)
                    {
                        // An existing output file is only logged here; SaveAs below replaces it.
                        Gen.Log.WriteLine("File '" + file.FullName + "' exists and will be overwritten.", true);
                    }
                    else
                    {
                        Gen.Log.WriteLine("Outfile '" + file.FullName + "' will be used.", true);
                    }
                    outfile = file.FullName;
                }
            }
            else
            {
                Gen.Log.WriteLine("Outfile '" + outfile + "' will be used.", true);
            }

            //create word document
            Console.WriteLine("Creating Report");
            _wordapp = new Microsoft.Office.Interop.Word.Application();
            _worddoc = new Microsoft.Office.Interop.Word.Document();

            // The Document created on the previous line is replaced by the document Word creates
            // from the template.
            _worddoc = _wordapp.Documents.Add(template);
            ProcessTemplate();
            // Forces a newline so "Saving" does not follow the progress dots on the same line.
            EchoDot(true);
            Console.WriteLine("Saving");
            _worddoc.SaveAs(outfile);
            // Word is left open and visible after saving; nothing here closes the document or
            // quits the application.
            _wordapp.Visible = true;

        }


        public void DoHelpCommand ()
        {
            Console.WriteLine("Usage: reportgen -report CertificationReport -plr <file>");
            Console.WriteLine("                 -results <directory> [option]...");
            Console.WriteLine("");
            Console.WriteLine("  -plr <file>           : PLR XML file location.");
            Console.WriteLine("  -results <directory>  : Root directory of test result files.");
            Console.WriteLine("  -template <file>      : (optional) File location of an altrenate report");
            Console.WriteLine("                          formatting template (.dotx file).");
            Console.WriteLine("  -outfile <file>       : (optional) File location of the report produced.");
        }



        /// <summary>
        /// For each field in the document, trims its code text and selects the field, then
        /// dispatches on the text. The selected field is where the Do method writes through
        /// Selection. Matching is exact and case-sensitive, and fields with any other code are left
        /// untouched.
        /// </summary>
        private void ProcessTemplate()
        {
            foreach (Microsoft.Office.Interop.Word.Field field in _worddoc.Fields)
            {
                EchoDot(false);
                // see field.Code for a Word.Range value for the code
                Microsoft.Office.Interop.Word.Range range = field.Code;
                // Get rid of leading and trailing blanks 
                string fieldtext = range.Text.Trim();
                field.Select();
                switch (fieldtext)
                {
                    case "HighLevelSummary":
                        DoHighLevelSumary();
                        break;
                    case "FeatureSummary":
                        DoFeatureSummary();
                        break;
                    case "FeatureDetails":
                        DoFeatureDetails();
                      break;
                }
            }
        }





        /// <summary>
        /// Setting the selection text to empty replaces the HighLevelSummary field with nothing.
        /// </summary>
        private void DoHighLevelSumary()
        {
            Microsoft.Office.Interop.Word.Selection selection = _wordapp.Selection;
            selection.Text = "";

        }

        /// <summary>
        /// Writes a table with one row per distinct Feature, TestModule and Class from the PLR.
        /// Each row gets pass, fail, unsupported, unexecuted and known-issue counts taken from the
        /// results summary, and a zero is shown as a blank cell.
        /// </summary>
        private void DoFeatureSummary()
        {
           // Distinct on the anonymous type compares all three property values, so PLR rows that
           // differ only in test case collapse into one report row.
           var orderedtable = _plr.Table.OrderBy(plr => plr.Family)        // produce the list in 2009J order.
                                        .ThenBy(plr => plr.SubFamily) 
                                        .ThenBy(plr => plr.Class)
                                        .ThenBy(plr => plr.TestModule)
                                        .Select(plr => new { plr.Feature, plr.TestModule, plr.Class }).Distinct();

            Microsoft.Office.Interop.Word.Selection selection = _wordapp.Selection;
            // The header text replaces the selected field and is converted to a table on tab
            // characters, giving ten columns.
            selection.Text = "Feature\tModule\tClass\tPass\tFail\tUnsupported\tUnexecuted\tCrash\tKnown Issues\tComment";
            Microsoft.Office.Interop.Word.Range range = selection.Range;
            range.Select();
            Microsoft.Office.Interop.Word.Table newTable = selection.ConvertToTable("\t", Type.Missing, Type.Missing, Type.Missing, Microsoft.Office.Interop.Word.WdTableFormat.wdTableFormatSimple3, AutoFitBehavior: 0);

            //AutoFit table
            newTable.AutoFormat(Microsoft.Office.Interop.Word.WdTableFormat.wdTableFormatSimple3, Type.Missing, Type.Missing,
                                Type.Missing, Type.Missing, Type.Missing, true, Type.Missing, true, Type.Missing);

            //Repeat header row on table page breaks
            selection.Rows.HeadingFormat = -1;
            foreach (var item in orderedtable)
            {
                    // Summaries are matched by module alone (Suite equals TestModule), so every
                    // Feature/Class row sharing a module gets the same counts; only the first
                    // distinct summary is used.
                    var summaries = _results.SummaryTable.Where(sum => item.TestModule == sum.Suite).Select(sum => new { sum.Passed, sum.Failed, sum.Unsupported, sum.Known }).Distinct();
                // Counts the distinct PLR test cases for exactly this Feature, TestModule and
                // Class.
                var testCaseCount = _plr.Table.Where(plr => plr.Feature == item.Feature && plr.TestModule == item.TestModule && plr.Class == item.Class).Select(plr => new { plr.Feature, plr.TestModule, plr.Class, plr.TestCase }).Distinct().Count();
                string valpass = "";
                string valfail = "";
                string valknown = "";
                string valblank = " ";
                string valunsupported = "";
                int valcompared = 0;
                if (summaries.Count() > 0)
                {
                    foreach (var summaryresults in summaries)
                    {
                        // Zero counts become a single space so the cell looks empty.
                        valpass = summaryresults.Passed > 0 ? summaryresults.Passed.ToString() : " ";
                        valfail = summaryresults.Failed > 0 ? summaryresults.Failed.ToString() : " ";
                        valknown = summaryresults.Known > 0 ? summaryresults.Known.ToString() : " ";
                        valunsupported = summaryresults.Unsupported > 0 ? summaryresults.Unsupported.ToString() : " ";
                        // Known is not subtracted. Example: 12 PLR cases with 8 passed, 2 failed
                        // and 1 unsupported give 1 unexecuted.
                        valcompared = testCaseCount - (int)(summaryresults.Passed + summaryresults.Failed + summaryresults.Unsupported);
                        break;
                    }
                }
                else
                {
                    // With no matching summary, every PLR test case in the row counts as
                    // unexecuted.
                    valcompared = testCaseCount;
                }
                string val_unexec = valcompared.ToString();
                // A negative result means the results report more cases than the PLR lists; the
                // cell is left blank and a warning is logged on a fresh line.
                if (valcompared < 0)
                {
                    string loc = item.Class + "/" + item.Feature + "/" + item.TestModule;
                    val_unexec = " ";
                    EchoDot(true);
                    Gen.Log.WriteLine("Warning: Totals for Test Cases in PLR and Results [" + loc + "] do not agree.", false);
                }
                else
                {
                    val_unexec = valcompared > 0 ? valcompared.ToString() : " ";
                }
                    // Column order follows the header: valblank fills the Crash column, valknown
                    // the Known Issues column, and the trailing space fills Comment.
                    string outtext = item.Feature + "\t" + item.TestModule + "\t" + item.Class + "\t" +
                       valpass + "\t" + valfail + "\t" + valunsupported + "\t" + val_unexec+ "\t" + valblank + "\t" + valknown + "\t ";
                    selection = _wordapp.Selection;
                    object collapseEnd = 0;
                    // A collapse direction of 0 is Word's wdCollapseEnd, so the row text is
                    // inserted after the existing content rather than replacing it.
                    selection.Collapse(ref collapseEnd);
                selection.InsertAfter(outtext);
                // Each row is converted to a table on its own, and newTable ends up referring to
                // the last one converted.
                newTable = selection.ConvertToTable("\t", Type.Missing, Type.Missing, Type.Missing,
                                                                    Microsoft.Office.Interop.Word.WdTableFormat.
                                                                        wdTableFormatSimple3, AutoFitBehavior: 0);
                //AutoFit table
                newTable.AutoFormat(Microsoft.Office.Interop.Word.WdTableFormat.wdTableFormatSimple3, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                    Type.Missing, true, Type.Missing, true, Type.Missing);

                EchoDot(false);
            }
            //set border width of last row
            
            newTable.Borders[Microsoft.Office.Interop.Word.WdBorderType.wdBorderHorizontal].LineStyle = Microsoft.Office.Interop.Word.WdLineStyle.wdLineStyleSingle;
            // The border is set only on the last converted table; if there are no rows, that table
            // is the header table.
            newTable.Borders[Microsoft.Office.Interop.Word.WdBorderType.wdBorderHorizontal].LineWidth = Microsoft.Office.Interop.Word.WdLineWidth.wdLineWidth025pt;

        }



        /// <summary>
        /// Left-joins PLR entries to results on module and upper-cased test case name. Results
        /// marked Unexecuted are dropped, the rest are sorted, and each remaining case is appended
        /// as a table row. The row's issue text is split into extra columns.
        /// </summary>
        private void DoFeatureDetails()
        {
            // Use the added statements below to create group by ordering.
            var groupby1 = _plr.Table.GroupJoin(_results.Table,
                                                plr => new { Module = plr.TestModule, Case = plr.TestCase.ToUpper() },
                                                rs => new { Module = rs.Suite, Case = rs.Function.ToUpper() },
                                                (plr, outer) => new { plr, outer });
            // DefaultIfEmpty keeps PLR entries with no matching result, with rs set to null.
            var groupby2 = groupby1.SelectMany(e => e.outer.DefaultIfEmpty(), (e, rs) => new { ga = e, rs }).Where(e => (e.rs == null || e.rs.Result != TestResult.Unexecuted));
            // A null result is flattened to "Unexecuted" with an empty issue and IsKnown false.
            var groupbymodule2 = groupby2.OrderBy(e => e.ga.plr.Family).ThenBy(e => e.ga.plr.Class).ThenBy(e => e.ga.plr.TestModule).ThenBy(e => e.ga.plr.TestCase).Select(e => new { e.ga.plr.Family, e.ga.plr.Class, e.ga.plr.TestModule, e.ga.plr.TestCase, ResultText = e.rs == null ? "Unexecuted" : e.rs.ResultText, Result = e.rs == null ? TestResult.Unexecuted : e.rs.Result, Issue = e.rs == null ? "" : e.rs.Issue, IsKnown =  (e.rs != null && e.rs.IsKnown == true),e.ga.plr.Method });


            Microsoft.Office.Interop.Word.Selection selection = _wordapp.Selection;
            selection.Text = "";
            Microsoft.Office.Interop.Word.Range range = selection.Range;
            range.Select();
            Microsoft.Office.Interop.Word.Table newTable = selection.ConvertToTable("\t", Type.Missing, Type.Missing, Type.Missing, Microsoft.Office.Interop.Word.WdTableFormat.wdTableFormatElegant);

            //AutoFit table
            newTable.AutoFormat(Microsoft.Office.Interop.Word.WdTableFormat.wdTableFormatNone, Type.Missing, Type.Missing,
                                Type.Missing, Type.Missing, Type.Missing, true, Type.Missing, true, Type.Missing);

            foreach (var descproc in groupbymodule2)
            {
                // Skips any case whose module and name match zero results or more than one result,
                // so PLR cases with no result and duplicated results produce no row.
                if (_results.Table.Where(rs => descproc.TestCase.ToUpper() == rs.Function.ToUpper() && descproc.TestModule == rs.Suite).ToList().Count != 1)
                {
                    continue;
                }
                // Starts the row with the test case, the upper-cased result name, a blank cell and
                // the method.
                string outtext = descproc.TestCase + "\t" + descproc.Result.ToString().ToUpper() + "\t \t" + descproc.Method;

                string[] cmntline;
                // Non-known issues are split on '|', and known issues on ':'.
                if (descproc.IsKnown == false)
                {
                    cmntline = descproc.Issue.Split(new char[] { '|' }, StringSplitOptions.None);
                }
                else
                {
                    cmntline = descproc.Issue.Split(new char[] { ':' }, StringSplitOptions.None);
                }
                
                for (int i = 0; i < cmntline.Count(); i++)
                {
                    if (i == 0)
                    {
                        // The first segment is split on '~', and each piece becomes its own
                        // column, followed by a padding cell.
                        string[] cmntkey = cmntline[i].Split(new char[] { '~' }, StringSplitOptions.None);
                        foreach (var eachcmntkey in cmntkey)
                        {
                            outtext = outtext + "\t" + eachcmntkey;
                        }
                        outtext = outtext + "\t   ";
                        continue;
                    }
                    // Later segments move the selection down one line and are appended after four
                    // blank cells. Example: a non-known issue "A~B|C" adds "\tA\tB\t   \t \t \t
                    // \tC" to the row.
                    Microsoft.Office.Interop.Word.Selection selectionrow = _wordapp.Selection;
                    selectionrow.MoveDown(Type.Missing, 1, Type.Missing);

                    Microsoft.Office.Interop.Word.Range range2 = selectionrow.Range;
                    range2.Select();

                    outtext = outtext + "\t \t \t \t" + cmntline[i];

                }
                
                selection = _wordapp.Selection;
                object collapseEnd = 0;
                selection.Collapse(ref collapseEnd);
                selection.InsertAfter(outtext);

                // Uses Word's default conversion options, unlike the formatted header table above.
                newTable = selection.ConvertToTable();

                EchoDot(false);
            }
            //set border width of last row
            newTable.Select();
            // Only the last converted table gets the bottom border.
            newTable.Borders[Microsoft.Office.Interop.Word.WdBorderType.wdBorderBottom].LineStyle = Microsoft.Office.Interop.Word.WdLineStyle.wdLineStyleSingle;
            newTable.Borders[Microsoft.Office.Interop.Word.WdBorderType.wdBorderBottom].LineWidth = Microsoft.Office.Interop.Word.WdLineWidth.wdLineWidth150pt;
        }
    }
}
