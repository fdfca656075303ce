/*
 * Builds a class support report from a device report and an AllBMPIDs XML file. Execute reads the
 * -allbmpids, -devrpt and -outfile values into an Options object, checks that the input files
 * exist, and then hands the options to CreateWithPythonPortLogic. That method first collects
 * lowercase class ids marked supported or not from the device report, which may be CSV or XML. It
 * then walks the classes in the AllBMPIDs file and groups their BMPIDs by "FAMILY,SUBFAMILY" into
 * a supported table and an unsupported table. Finally it writes each group as CSV text and as a
 * block of a Word table built through Office interop.
 */
#region Using directives

using System;
using System.IO;
using System.Collections;
using Word = Microsoft.Office.Interop.Word;
using System.Xml;

#endregion

namespace ReportGen.CannedReports
{
    public class clsClassSupportReport
    {
        //private collections
        private ReportGen _gen;

        //methods
        public clsClassSupportReport(ReportGen gen)
        {
            // Gen supplies CP, whose GetCommamd is used to read option values, and the Log used
            // for progress lines.
            _gen = gen;
        }

        private ReportGen Gen
        {
            get { return _gen; }
        }

        public void ShowWizard()
        {
        }

        public void Execute()
        {
            Options options = new Options();

            Array ca;
            // A return of 0 is treated as the option being present. A present option with a null
            // value array is rejected, and only its first value is used.
            if (Gen.CP.GetCommamd("allbmpids", out ca) == 0)
            {
                if (ca != null)
                {
                    FileInfo fi = new FileInfo(ca.GetValue(0).ToString());
                    if (fi.Exists == true)
                    {
                        options.all_bmp_ids = fi.FullName;
                    }
                    else
                    {
                        // fail
                        Exception ex2 = new Exception("Error: File specified for -allbmpids does not exist.");
                        throw ex2;
                    }
                }
                else
                {
                    // fail
                    Exception ex2 = new Exception("Error: You must specify a file for -allbmpids command.");
                    throw ex2;
                }
            }
            // When GetCommamd reports -allbmpids absent, the block above is skipped and nothing
            // sets the path, so this check throws; the option is in effect required.
            if (options.all_bmp_ids == null)
            {
                // fail
                Exception ex = new Exception("Error: You must specify the -allbmpids command.");
                throw ex;
            }

            //devrpt
            if (Gen.CP.GetCommamd("devrpt", out ca) == 0)
            {
                // Unlike -allbmpids, an absent -devrpt is rejected directly by the else branch
                // below. Its extension later decides whether it is parsed as CSV or XML.
                if (ca != null)
                {
                    FileInfo fi = new FileInfo(ca.GetValue(0).ToString());
                    if (fi.Exists == true)
                    {
                        options.device_report = fi.FullName;
                    }
                    else
                    {
                        // fail
                        Exception ex2 = new Exception("Error: File specified for -devrpt does not exist.");
                        throw ex2;
                    }
                }
                else
                {
                    // fail
                    Exception ex2 = new Exception("Error: You must specify a file for -devrpt command.");
                    throw ex2;
                }
            }
            else
            {
                // fail
                Exception ex2 = new Exception("Error: You must specify the -devrpt command.");
                throw ex2;
            }

            //outfile
            if (Gen.CP.GetCommamd("outfile", out ca) == 0)
            {
                // -outfile may be left out. When given, its directory is created and the full path
                // is kept as a base name, to which .csv and .doc are appended later.
                if (ca != null)
                {
                    FileInfo fi = new FileInfo(ca.GetValue(0).ToString());
                    if (fi.Directory.Exists == false)
                    {
                        Directory.CreateDirectory(fi.DirectoryName);
                    }

                    options.class_support = fi.FullName;
                }
                else
                {
                    // fail
                    Exception ex2 = new Exception("Error: You must specify an output file for -outfile command.");
                    throw ex2;
                }
            }

            //now actually create the reports
            try
            {
                CreateWithPythonPortLogic(options);
            }
            catch(Exception ex)
            {
                // Only the message of the failure is carried into the rethrown exception, prefixed
                // with "Error: "; the original exception is not attached.
                Exception ex2 = new Exception("Error: " + ex.Message);
                throw ex2;
            }
        }

        public void DoHelpCommand()
        {
            Console.WriteLine("Usage: reportgen -report ClassSupportReport -devrpt <file> [option]...");
            Console.WriteLine();

            Console.WriteLine("  -devrpt <file>        : Device report file location.");
            Console.WriteLine("  -allbmpids <file>     : (optional) AllBMPIDs.xml file location.");
            Console.WriteLine("  -outfile <file>       : (optional) File location of the reports produced.");
        }

        /// <summary>
        /// Works in three passes over shared state. cc and nc collect class ids from the device
        /// report. The AllBMPIDs pass fills supportedClasses and unsupportedClasses, each mapping
        /// "FAMILY,SUBFAMILY" to a Hashtable of class id to BMPID. The output pass then reads those
        /// two tables.
        /// </summary>
        public void CreateWithPythonPortLogic(Options opts)
        {
            Hashtable supportedClasses = new Hashtable();
            Hashtable unsupportedClasses = new Hashtable();
            TextWriter errFile;
            // With an output base of out/report, the CSV text goes to out/report.csv and the Word
            // file to out/report.doc. Without -outfile, the CSV text goes to the console.
            if(opts.class_support != null)
            {
                FileInfo fi = new FileInfo(opts.class_support + ".csv");

                if (!Directory.Exists(fi.DirectoryName))
                {
                    Directory.CreateDirectory(fi.DirectoryName);
                    Gen.Log.WriteLine("Output Directory Created " + fi.DirectoryName, true);
                }

                errFile = new StreamWriter(opts.class_support + ".csv");
                Gen.Log.WriteLine("Creating output files in " + fi.DirectoryName, true);
            }
            else
            {
                errFile = Console.Out;
                Gen.Log.WriteLine("Output to console...", true);
            }

            ArrayList cc = new ArrayList();
            ArrayList nc = new ArrayList();

            // The extension check is case-sensitive. A device report ending in neither .csv nor
            // .xml leaves cc empty, so every class in the AllBMPIDs file ends up unsupported.
            if (opts.device_report.EndsWith(".csv"))
            {
                TextReader deviceReport = new StreamReader(opts.device_report);
                Gen.Log.WriteLine("Parsing " + opts.device_report, true);
                String line;
                while ((line = deviceReport.ReadLine()) != null)
                {
                    String[] words = line.Split(new char[] { ',' });

                    // save the first entry
                    String devicename = words[0] + "," + words[1];
                    // The second-to-last field decides the status and the third field is the class
                    // id, so a line with fewer than three fields throws. "Yes" is tested first, so
                    // a field containing both words counts as supported, and a field with neither
                    // word is ignored.
                    if (words[words.Length - 2].Contains("Yes") == true)
                    {
                        cc.Add(words[2].ToLower().Trim());
                    }
                    else if (words[words.Length - 2].Contains("No") == true)
                    {
                        nc.Add(words[2].ToLower().Trim());
                    }
                }

                deviceReport.Close();
            }
            else if (opts.device_report.EndsWith(".xml"))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(opts.device_report);
                Gen.Log.WriteLine("Parsing " + opts.device_report, true);
                // loop through the BMPINFO nodes
                foreach (XmlNode xnBMPInfo in doc.GetElementsByTagName("BMPINFO"))
                {
                    // loop through the BrewHeaderDataList    
                    foreach (XmlNode BrewHeaderDataList in doc.GetElementsByTagName("BrewHeaderDataList"))
                    {
                        // These queries search the whole document, not the current outer node.
                        // Each BMPId is therefore visited once per BMPINFO and BrewHeaderDataList
                        // pair, and its id can be added to cc or nc more than once; the later
                        // Contains lookups give the same answer despite the repeats.
                        foreach (XmlNode xnlBMPId in doc.GetElementsByTagName("BMPId"))
                        {
                            // GetNamedItem returns null for a missing attribute, so a BMPId
                            // lacking any of these five attributes throws NullReferenceException
                            // here.
                            string l_Family = xnlBMPId.Attributes.GetNamedItem("family").Value;
                            string l_Subfamily = xnlBMPId.Attributes.GetNamedItem("subfamily").Value;
                            string l_Path = xnlBMPId.Attributes.GetNamedItem("path").Value;
                            string l_Name = xnlBMPId.Attributes.GetNamedItem("name").Value;
                            string l_Classid = xnlBMPId.Attributes.GetNamedItem("value").Value.ToLower().Trim();

                            // Entries whose family is exactly "unknown" are skipped. Any other
                            // entry is supported when its path attribute contains "Yes" and
                            // unsupported otherwise.
                            if (l_Family != "unknown")
                            {
                                String classname = l_Family + "," + l_Subfamily;

                                if(l_Path.Contains("Yes") == true)
                                {
                                    cc.Add(l_Classid);
                                }
                                else
                                {
                                    nc.Add(l_Classid);
                                }
                            }
                        }
                    }
                }
                doc = null;
            }


            XmlDocument dom = new XmlDocument();
            dom.Load(opts.all_bmp_ids);

            Gen.Log.WriteLine("Parsing " + opts.all_bmp_ids, true);
            // loop through the BMPIDs nodes
            foreach (XmlNode AllBMPIDs in dom.GetElementsByTagName("BMPIDs"))
            {
                // loop through the classes nodes
                foreach (XmlNode BMPIDs in dom.GetElementsByTagName("classes"))
                {
                    // As above, each class element is visited once per BMPIDs and classes pair.
                    // The repeats fall into the duplicate handling below and change nothing.
                    foreach (XmlNode xnlBMPId in dom.GetElementsByTagName("class"))
                    {
                        // Family and subfamily are uppercased and the class id lowercased. This
                        // makes group keys ignore input case and lets class ids match the
                        // lowercased ids in cc.
                        string l_Family = xnlBMPId.Attributes.GetNamedItem("family").Value.ToUpper().Trim();
                        string l_Subfamily = xnlBMPId.Attributes.GetNamedItem("subfamily").Value.ToUpper().Trim();
                        string l_BMPID = xnlBMPId.Attributes.GetNamedItem("id").Value;
                        string l_Classid = xnlBMPId.Attributes.GetNamedItem("value").Value.ToLower().Trim();

                        string classname = l_Family + "," + l_Subfamily;
                        // Every class line is written to the CSV ahead of the header row written
                        // later, including lines that the next check skips.
                        errFile.WriteLine(classname + "," + l_Classid);
                        // A classname of only "," means family and subfamily were both empty after
                        // trimming; such classes are left out of every group.
                        if ("," != classname.Trim())
                        {
                            if (cc.Contains(l_Classid))
                            {
                                // Hashtable.Add throws on an existing key, so a class id already
                                // in the group keeps its first BMPID.
                                if (supportedClasses.ContainsKey(classname))
                                {
                                    Hashtable bmpids = supportedClasses[classname] as Hashtable;

                                    try
                                    {
                                        bmpids.Add(l_Classid, l_BMPID);
                                        supportedClasses[classname] = bmpids;
                                    }
                                    catch
                                    {
                                        //ignore duplicates..
                                    }
                                }
                                else
                                {
                                    // Creating a group on one side also creates an empty group
                                    // under the same key on the other side. Every key therefore
                                    // exists in both tables, which the report loop relies on when
                                    // it reads unsupportedClasses[cls].Values.
                                    Hashtable bmpids = new Hashtable();
                                    if (!unsupportedClasses.ContainsKey(classname))
                                    {
                                        unsupportedClasses[classname] = new Hashtable();
                                    }

                                    bmpids.Add(l_Classid, l_BMPID);
                                    supportedClasses[classname] = bmpids;
                                }
                            }
                            else
                            {
                                //now put into unsupported classes cuz it's missing
                                if (unsupportedClasses.ContainsKey(classname))
                                {
                                    Hashtable bmpids = unsupportedClasses[classname] as Hashtable;

                                    try
                                    {
                                        bmpids.Add(l_Classid, l_BMPID);
                                        unsupportedClasses[classname] = bmpids;
                                    }
                                    catch
                                    {
                                        //ignore duplicates..
                                    }
                                }
                                else
                                {
                                    Hashtable bmpids = new Hashtable();
                                    if (!supportedClasses.ContainsKey(classname))
                                    {
                                        supportedClasses[classname] = new Hashtable();
                                    }

                                    bmpids.Add(l_Classid, l_BMPID);
                                    nc.Add(l_Classid);
                                    unsupportedClasses[classname] = bmpids;
                                }
                            }
                        }
                    }
                }
            }
            dom = null;

            Gen.Log.WriteLine("Creating Class Support Report docs...", true);
            errFile.Write("Family,Subfamily,Supported Classes,Unverified Classes\n");
            Console.WriteLine(".Creating Report.");

            Word._Application wapp = new Word.ApplicationClass();
            object missing = System.Reflection.Missing.Value;

            Word._Document wdoc = wapp.Documents.Add(ref missing, ref missing, ref missing, ref missing);
            wdoc.PageSetup.Orientation = Word.WdOrientation.wdOrientPortrait;
            wdoc.PageSetup.LeftMargin = 20;
            wdoc.PageSetup.TopMargin = 20;
            wdoc.PageSetup.BottomMargin = 20;
            wdoc.PageSetup.RightMargin = 20;

            wdoc.Content.Font.Name = "Arial";
            wdoc.Content.Font.Size = 8;
            wdoc.Content.Font.Bold = 1;
            wdoc.Content.Paragraphs.TabStops.Add(100, ref missing, ref missing);

            // Because of that mirroring, the keys of supportedClasses cover every group. They are
            // sorted as strings.
            ArrayList classes = new ArrayList(supportedClasses.Keys);

            classes.Sort();


            int row = 3;

            //put in a title row
            Word.Selection selection = wapp.Selection;
            // The title row has five tab-separated columns. Every data row built below also has
            // five comma-separated fields, so the converted tables line up.
            selection.InsertAfter("Family" + "\t" + "Subfamily" + "\t" + "Supported Classes" + "\t" + "Unsupported Classes" + "\t" + "Unverified Classes");

            Word.Range range = selection.Range;
            range.Select();

            missing = System.Reflection.Missing.Value;
            object separator = "\t";
            object tableFormat = Word.WdTableFormat.wdTableFormatSimple3;
            object autoFitBehavior = 0;
            // ConvertToTable turns the selected title text into a table, splitting on tabs. The
            // same format and autofit values are reused for every class block.
            Word.Table table = selection.ConvertToTable(ref separator, ref missing, ref missing, ref missing, ref tableFormat, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref autoFitBehavior, ref missing);
            object format = 3;
            object lastRow = true;
            object lastColumn = true;
            object borders = missing;
            object shading = missing;
            object font = missing;
            object color = missing;
            object headingRows = missing;
            object firstColumn = missing;
            object autoFit = missing;
            table.AutoFormat(ref format, ref borders, ref shading, ref font, ref color, ref headingRows, ref lastRow, ref firstColumn, ref lastColumn, ref autoFit);
            selection.Rows.HeadingFormat = -1;

            // Holds, for each class, the row count of the table returned after that class was
            // converted. The border pass later uses these counts as row numbers.
            ArrayList tableRowCount = new ArrayList();

            int now = Environment.TickCount;
            int fourcount = 0;
            foreach (string cls in classes)
            {
                Hashtable supported = supportedClasses[cls] as Hashtable;
                // The values are BMPIDs, sorted as strings, so "10" sorts before "9".
                ArrayList bmpIds = new ArrayList(supported.Values);
                bmpIds.Sort();

                Hashtable unsupported = unsupportedClasses[cls] as Hashtable;
                ArrayList wrongBmpIds = new ArrayList(unsupported.Values);
                wrongBmpIds.Sort();

                int count1 = 0;
                if(bmpIds != null)
                {
                    count1 = bmpIds.Count;
                }

                int count2 = 0;
                if(wrongBmpIds != null)
                {
                    count2 = wrongBmpIds.Count;
                }

                // maxCols is the number of rows this group needs. Every group holds at least one
                // id on one side or the other, so it is never zero.
                int maxCols = count1;
                if(maxCols < count2)
                {
                    maxCols = count2;
                }

                string[] classParts = cls.Split(new char[] { ',' });
                string output = classParts[0] + "," + classParts[1];

                // For group "A,B" with supported BMPIDs 10 and 11 and unsupported 20, the output
                // is "A,B,10,,20\n,,11,,\n". Only the first row carries family and subfamily, and
                // later rows start with two empty fields. The fourth column stays empty, while
                // unsupported BMPIDs land in the fifth.
                int found = 0;
                for (int g1 = 0; g1 < maxCols; g1++)
                {
                    if (found != 0)
                    {
                        output += ",";
                    }

                    if (g1 < count1)
                    {
                        output += "," + bmpIds[g1];
                    }
                    else
                    {
                        output += ",";
                    }

                    if (g1 < count2)
                    {
                        output += ",," + wrongBmpIds[g1];
                    }
                    else
                    {
                        output += ",,";
                    }

                    output += "\n";

                    found = 1;
                    row++;
                }

                errFile.Write(output);
                selection = wapp.Selection;
                object collapseEnd = 0;
                selection.Collapse(ref collapseEnd);
                // The same text goes to the CSV and, through the selection collapsed to the end of
                // the document, into Word, where the commas become cell separators.
                selection.InsertAfter(output);

                object commaSeparator = ",";
                table = selection.ConvertToTable(ref commaSeparator, ref missing, ref missing, ref missing, ref tableFormat, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref autoFitBehavior, ref missing);
                table.AutoFormat(ref format, ref borders, ref shading, ref font, ref color, ref headingRows, ref lastRow, ref firstColumn, ref lastColumn, ref autoFit);

                tableRowCount.Add(table.Rows.Count);

                output = "";

                // At most one progress dot is printed per 1250 ms. On the 21st dot the line is
                // ended and the counter reset, so each full line holds 21 dots.
                if (now + 1250 < Environment.TickCount)
                {
                    fourcount++;
                    if (fourcount > 20)
                    {
                        Console.WriteLine(".");
                        fourcount = 0;
                    }
                    else
                    {
                        Console.Write(".");
                    }
                    now = Environment.TickCount;
                }
            }
            errFile.Close();

            //now add the borders in afterwards..it's a lot faster doing it this was instead of doing it as we generate each table
            foreach (int rowc in tableRowCount)
            {
                // Each recorded count is used as a row index into the table from the last
                // conversion, and that row gets a single bottom border.
                table.Rows[rowc].Select();
                range = wapp.Selection.Range;
                range.Borders[Word.WdBorderType.wdBorderBottom].LineStyle = Word.WdLineStyle.wdLineStyleSingle;

                if (now + 1250 < Environment.TickCount)
                {
                    fourcount++;
                    if (fourcount > 20)
                    {
                        Console.WriteLine(".");
                        fourcount = 0;
                    }
                    else
                    {
                        Console.Write(".");
                    }
                    now = Environment.TickCount;
                }
            }

            // Ends a partly filled line of dots.
            if (fourcount != 0)
            {
                Console.WriteLine(".");
            }

            Console.WriteLine(".Saving.");
            // Saved next to the CSV, with .doc appended to the same base name.
            object filename = opts.class_support + ".doc";
            wdoc.SaveAs(ref filename, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);

            // Word is left running and visible with the document open; nothing here closes the
            // document or quits the application.
            wapp.Visible = true;
        }
    }
}
