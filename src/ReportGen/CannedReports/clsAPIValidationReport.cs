/*
 * Builds a Word API validation report from test result logs. Execute generates a PVS manifest with
 * pvstestbot, loads a module map, parses the results directory against that map, and then opens a
 * Word document from a .dotx template. ProcessTemplate walks the template's fields and replaces
 * each recognised field with a generated table or a per-family section, always by moving and
 * writing at the shared Word Selection, so each step depends on where the previous one left it.
 * The results summary table is kept in a field so the per-family pass can later write the
 * unexecuted total into it. Results that match no module map entry are exported to
 * MissingMods.xml, every result is dumped to a CSV file, and EchoDot prints throttled progress
 * dots throughout.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.IO;
using System.Xml;

using Microsoft.Office.Interop.Word;

using ReportGen.DataClasses;

namespace ReportGen.CannedReports
{
	partial class clsAPIValidationReport
	{

		/// <summary>
		/// Owning generator passed to the constructor; Execute and its helpers reach its CP, Log
		/// and CL members through Gen.
		/// </summary>
		ReportGen _gen;

		/// <summary>
		/// Module map loaded in Execute; it must exist before _results is built because
		/// clsTestResults receives it by ref, and it is the reference set for counts, families and
		/// missing-module checks.
		/// </summary>
		clsPVSModMap _map;
		/// <summary>
		/// Parsed test results from the -results directory; each item carries Family, SubFamily,
		/// Suite, Function and a result.
		/// </summary>
		clsTestResults _results;

		/// <summary>
		/// Word instance and report document; every table and field writer works through
		/// _wordapp.Selection inside _worddoc.
		/// </summary>
		Application _wordapp;
		Document _worddoc;

		/// <summary>
		/// Table built by DoAPIValidationResultsSummary; DoValidationByFamily writes the unexecuted
		/// total into its cell (7, 2), so the summary field must come before the by-family field in
		/// the template, or this is still null.
		/// </summary>
		Microsoft.Office.Interop.Word.Table _summaryTable;

		/// <summary>
		/// Tick count at the last printed progress dot; EchoDot prints again only once more than
		/// 1250 ms have passed since then.
		/// </summary>
		int _tickCount;
		/// <summary>
		/// Number of dots printed on the current console line; reset whenever the line is ended.
		/// </summary>
		int _periodCount;

		/// <summary>
		/// Unexecuted-test total shown in the results summary; starts at zero and is read after the
		/// per-family fill pass.
		/// </summary>
		int _totalUnexecuted;

		public clsAPIValidationReport( ReportGen gen )
		{
			_gen = gen;

			// Starting the clock here means the first dot appears no sooner than 1250 ms after
			// construction.
			_tickCount = Environment.TickCount;
			_periodCount = 0;

			_totalUnexecuted = 0;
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
		/// With forceNewLine false, prints a dot only when more than 1250 ms have passed since the
		/// last one; dots 1 to 20 use Write, and the 21st pushes the count past 20, ends the line
		/// with WriteLine and resets the count. With forceNewLine true, it always ends the line
		/// with a dot and restarts both the count and the clock.
		/// </summary>
		private void EchoDot( bool forceNewLine )
		{
			if (!forceNewLine)
			{
				if ((_tickCount + 1250) < Environment.TickCount)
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
		/// <summary>
		/// Runs the report in a fixed order: manifest, module map, results (which need the map),
		/// template, output path, then Word generation. Every required input is checked and raises
		/// an Exception with an "Error:" message before Word is started.
		/// </summary>
		public void Execute()
		{
			Array arrArgs;

			// Default output path under the user profile, used unless -outfile supplies one.
			string outFile = Environment.GetEnvironmentVariable("USERPROFILE") + @"\ValidRpt.doc";

			string template = Environment.GetEnvironmentVariable("BREWMP_TOOLSET") + @"\bin\templates\API_Validation_Results.dotx";
			string modMap = Environment.GetEnvironmentVariable("BREWMP_TOOLSET") + @"\bin\Validation\PVSModMap.xml";

			// The manifest is generated first because clsPVSModMap is constructed with its path.
			string manifest = DoGenManifest();
			Gen.Log.WriteLine("Manifest '" + manifest + "' will be used.", true);

			// A zero return is treated as the option being present, and a null argument array then
			// means the option was given without a value, which is rejected. When -modmap is
			// absent, the toolset's default map is used if that file exists.
			if (0 == Gen.CP.GetCommamd("modmap", out arrArgs))
			{
				if (null != arrArgs)
				{
					FileInfo info = new FileInfo(arrArgs.GetValue(0).ToString());
					if (info.Exists)
					{
						Gen.Log.WriteLine("Module Map '" + info.FullName + "' will be used.", true);
						_map = new clsPVSModMap(manifest, info.FullName);
					}
					else
					{
						Exception ex = new Exception("Error: Module Map '" + info.FullName + "' for -modmap does not exist.");
						throw ex;
					}
				}
				else
				{
					Exception ex = new Exception("Error: You must specify a file for -modmap command.");
					throw ex;
				}
			}
			else if (File.Exists(modMap))
			{
				Gen.Log.WriteLine("Default Module Map '" + modMap + "' will be used.", true);
				_map = new clsPVSModMap(manifest, modMap);
			}
			else
			{
				Exception ex = new Exception("Error: Default Module Map '" + modMap + "' does not exist.");
				throw ex;
			}

			// -results is mandatory; results are parsed against _map, which is passed by ref, and
			// are immediately dumped to results.csv.
			if (0 == Gen.CP.GetCommamd("results", out arrArgs))
			{
				if (null != arrArgs)
				{
					DirectoryInfo info = new DirectoryInfo(arrArgs.GetValue(0).ToString());
					if (info.Exists)
					{
						Gen.Log.WriteLine("Results from '" + info.FullName + "' will be used.", true);
						Console.WriteLine("Parsing Logs");
						_results = new clsTestResults( info, ref _map, true );
						DumpResults();
					}
					else
					{
						Exception ex = new Exception("Error: Directory '" + info.FullName + "' for -results does not exist.");
						throw ex;
					}
				}
				else
				{
					Exception ex = new Exception("Error: You must specify a directory for -results command.");
					throw ex;
				}
			}
			else
			{
				Exception ex = new Exception("Error: You must specify a -results command.");
				throw ex;
			}

			// The error text is chosen up front so the existence check below reports whichever
			// template was tried, either the default or the one given by -template.
			string error = "Error: Default template '" + template + "' not found. Use -template to specify location.";
			if (0 == Gen.CP.GetCommamd("template", out arrArgs))
			{
				if (null != arrArgs)
				{
					template = arrArgs.GetValue(0).ToString();
					error = "Error: File '" + template + "' specified for -template does not exist.";
				}
				else
				{
					Exception ex = new Exception("Error: You must specify a file for -template command.");
					throw ex;
				}
			}
			if ( File.Exists(template) )
			{
				Gen.Log.WriteLine("Template '" + template + "' will be used.", true);
			}
			else
			{
				Exception ex = new Exception(error);
				throw ex;
			}

			// An existing output file is only logged, not rejected, because SaveAs replaces it. If
			// -outfile is given without a value, the default path is kept and nothing is logged.
			if (0 == Gen.CP.GetCommamd("outfile", out arrArgs))
			{
				if (null != arrArgs)
				{
					FileInfo info = new FileInfo(arrArgs.GetValue(0).ToString());
					if (info.Exists)
					{
						Gen.Log.WriteLine("File '" + info.FullName + "' exists and will be overwritten.", true);
					}
					else
					{
						Gen.Log.WriteLine("Outfile '" + info.FullName + "' will be used.", true);
					}
					outFile = info.FullName;
				}
			}
			else
			{
				Gen.Log.WriteLine("Outfile '" + outFile + "' will be used.", true);
			}

			// Create the report.
			Console.WriteLine("Creating Report");

			_wordapp = new ApplicationClass();
			_worddoc = new DocumentClass();
			// Documents.Add creates a new document based on the template, so the .dotx file itself
			// is not changed.
			_worddoc = _wordapp.Documents.Add(template);

			ProcessTemplate();

			// The missing-module export works only from _map and _results, not from the Word
			// document.
			ExportMissing();

			EchoDot(true);

			Console.WriteLine("Saving");
			// The document is saved before Word is made visible, and the instance is left open for
			// the user.
			_worddoc.SaveAs( outFile );
			_wordapp.Visible = true;
		}

		/// <summary>
		/// Prints usage for the options read by Execute and DoGenManifest; -results is the only
		/// required one.
		/// </summary>
		public void DoHelpCommand()
		{
			Console.WriteLine( "Usage: reportgen -report APIValidationRsults " );
			Console.WriteLine( "                 -results <directory> [option]..." );
			Console.WriteLine( "" );
			Console.WriteLine( "  -results <directory>  : Root directory of test result files." );
			Console.WriteLine( "  -kit <kit location>   : (optional) Specifies the Platform Pro" );
			Console.WriteLine( "                          version to use, or a path to a PVS " );
			Console.WriteLine( "                          distribution (must be a Platform Pro)." );
			Console.WriteLine( "  -modmap <file>        : (optional) File location of ModuleMap.xml file." );
			Console.WriteLine( "  -template <file>      : (optional) File location of an alternate report" );
			Console.WriteLine( "                          formatting template (.dotx file)." );
			Console.WriteLine( "  -outfile <file>       : (optional) File location of the report produced." );
		
		}


		/// <summary>
		/// Runs pvstestbot.exe from the toolset's bin folder with a genmanifest command and returns
		/// the path it told the tool to write, %TEMP%\pvsmanifest.xml. For example, with -kit
		/// C:\kit the arguments become genmanifest -kit="C:\kit"
		/// -outfile="&lt;TEMP&gt;\pvsmanifest.xml". Any exception from the run is rethrown as a new
		/// Exception whose message has an "Error:" prefix.
		/// </summary>
		private string DoGenManifest()
		{
			Array arrArgs;

			string manifest = "";

			string toolset = "";

			try
			{
				toolset = Environment.GetEnvironmentVariable("BREWMP_TOOLSET") + "\\bin";
			}
			catch
			{
				Exception ex = new Exception("Error: Environment variable BREWMP_TOOLSET does not exist.");
				throw ex;
			}

			string kit = "";
			if ((0 == Gen.CP.GetCommamd("kit", out arrArgs)) && (null != arrArgs))
			{
				// Quotes in the user's value are stripped before the value is rewrapped, so the
				// argument is not double-quoted.
				kit = "-kit=\"" + arrArgs.GetValue(0).ToString().Replace("\"", "") + "\" ";
			}

			string outname = "-outfile=";
			try
			{
				manifest = Environment.GetEnvironmentVariable("TEMP") + "\\pvsmanifest.xml";
				outname = outname + "\"" + manifest + "\" ";
			}
			catch
			{
				Exception ex = new Exception("Error: Environment variable TEMP does not exist.");
				throw ex;
			}

			string pvsCommand = "genmanifest " + kit + outname;

			try
			{
				Console.WriteLine("Generating Manifest", false);
				Gen.CL.Exec(toolset + "\\pvstestbot.exe", pvsCommand);
			}
			catch (Exception ex)
			{
				Exception pvsEx = new Exception("Error: " + ex.Message);
				throw pvsEx;
			}

			// Only the path is returned; whether the file now exists is not checked here.
			return manifest;
		}

		/// <summary>
		/// Each field whose trimmed code text matches one of four names is handed to its writer,
		/// which replaces the field at the Selection. Fields with any other code are left
		/// untouched.
		/// </summary>
		private void ProcessTemplate()
		{
			foreach (Field curField in _worddoc.Fields)
			{
				EchoDot(false);

				Range rFieldCode = curField.Code;
				String fieldText = rFieldCode.Text.Trim();
				// Selecting the field tells each Do* writer where to write, since they all start
				// from _wordapp.Selection.
				curField.Select();

				switch (fieldText)
				{
					case "ValidationEnvironmentSummary":
						DoValidationEnvironmentSummary();
						break;

					case "APIValidationResultsSummary":
						DoAPIValidationResultsSummary();
						break;

					case "ValidationIssuesSeveritySummary":
						DoValidationIssuesSeveritySummary();
						break;

					case "ValidationByFamily":
						DoValidationByFamily();
						break;

					default:
						break;
				}
			}
		}
		/// <summary>
		/// Replaces the selected field with a two-column table: a header row, then one row per
		/// environment attribute, each with a blank value cell. Each row is added by collapsing the
		/// selection to its end, inserting the tab-separated row text and converting that text with
		/// the same table format.
		/// </summary>
		private void DoValidationEnvironmentSummary()
		{

			Selection curSelection = _wordapp.Selection;
			// Writing to Selection.Text replaces the selected field with the header text; the tab
			// marks the column split for ConvertToTable.
			curSelection.Text = "Environment Attribute\tAttribute Data";
			Range rTable = curSelection.Range;
			rTable.Select();

			Microsoft.Office.Interop.Word.Table wordTable = curSelection.ConvertToTable( Separator: "\t", Format: WdTableFormat.wdTableFormatSimple3, AutoFitBehavior: 0 );
			wordTable.AutoFormat( Format: 3, ApplyLastRow: true, ApplyLastColumn: true );
			// HeadingFormat -1 (true) marks the header row to repeat on every page the table
			// spans.
			curSelection.Rows.HeadingFormat = -1;

			string[] names = new string[] { "PVS Version", "Test Studio Version", "Brew MP Version", "Device Build Version" };

			foreach (string curName in names)
			{
				string rowText = curName + "\t ";
				curSelection = _wordapp.Selection;

				// A value of 0 collapses the selection to its end, so the next row is inserted
				// after the current content instead of over it.
				object collapseEnd = 0;
				curSelection.Collapse( ref collapseEnd );

				curSelection.InsertAfter( rowText );

				wordTable = curSelection.ConvertToTable( Separator: "\t", Format: WdTableFormat.wdTableFormatSimple3, AutoFitBehavior: 0 );
				wordTable.AutoFormat( Format: 3, ApplyLastRow: true, ApplyLastColumn: true );

				EchoDot(false);
			}
			// Borders and header styling are applied to the table object returned by the last
			// conversion.
			SetTableBorders(wordTable);

			// Return to the range.
			Range rUndo = _wordapp.Selection.Range;
			// The header row is set to 12 pt, then the saved range is reselected so later writers
			// continue from where this one ended.
			wordTable.Rows[1].Select();
			_wordapp.Selection.Font.Size = 12;
			rUndo.Select();

		}
		/// <summary>
		/// Fills a two-column summary from the module map and the results, counting distinct tuples
		/// so a test logged more than once counts once. Results whose Family is "Unknown" are
		/// excluded from every results count, and failures include both Fail and Incomplete
		/// results. The Unexecuted row gets "..." here and is overwritten later by
		/// DoValidationByFamily through _summaryTable.
		/// </summary>
		private void DoAPIValidationResultsSummary()
		{

			Selection curSelection = _wordapp.Selection;
			curSelection.Text = "Results Categories\tResults Summary Data";
			Range rTable = curSelection.Range;
			rTable.Select();

			Microsoft.Office.Interop.Word.Table wordTable = curSelection.ConvertToTable( Separator: "\t", Format: WdTableFormat.wdTableFormatSimple3, AutoFitBehavior: 0 );
			wordTable.AutoFormat( Format: 3, ApplyLastRow: true, ApplyLastColumn: true );
			curSelection.Rows.HeadingFormat = -1;

			// Names and values are matched by index, so both lists must keep the same seven-entry
			// order. Total Tests Unexecuted is the sixth data row, which is table row 7 after the
			// header.
			string[] names = new string[] { "Test Module Count", "Test Modules Executed", "Total Tests Passed", "Total Tests Failed", "Total Features Unsupported", "Total Tests Unexecuted", "Date of Execution" };
			ArrayList values = new ArrayList();

			// Module count is the number of distinct (Family, Feature, Module) triples in the map,
			// so one module listed under two features counts twice.
			var modules = from rec in _map.Table select new { rec.Family, rec.Feature, rec.Module };
			var modTotal = from rec in modules.Distinct() select rec;
			values.Add(modTotal.Count().ToString());

			// Executed modules are the distinct Suite names among non-Unknown results.
			var suites = from rec in _results.Table where rec.Family != "Unknown" select new { rec.Suite };
			var modTest = from rec in suites.Distinct() select rec;
			values.Add(modTest.Count().ToString());

			var tests = from rec in _results.Table where rec.Result == TestResult.Pass && rec.Family != "Unknown" select new { rec.Family, rec.SubFamily, rec.Suite, rec.Function };
			var pass = from rec in tests.Distinct() select rec;
			values.Add(pass.Count().ToString());

			var failures = from rec in _results.Table where (rec.Family != "Unknown" && (rec.Result == TestResult.Fail || rec.Result == TestResult.Incomplete)) select new { rec.Family, rec.SubFamily, rec.Suite, rec.Function };
			var failure = from rec in failures.Distinct() select rec;
			values.Add(failure.Count().ToString());

			var uns = from rec in _results.Table where (rec.Result == TestResult.Unsupported && rec.Family != "Unknown") select new { rec.Family, rec.SubFamily, rec.Suite, rec.Function };
			var un = from rec in uns.Distinct() select rec;
			values.Add(un.Count().ToString());

			values.Add( "..." );
			// The date of execution is the time the report is generated, not a value read from the
			// results.
			values.Add(DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToShortTimeString());

			int i = 0;
			foreach (string name in names)
			{
				string rowText = name + "\t" + values[i].ToString();
				curSelection = _wordapp.Selection;

				object collapseEnd = 0;
				curSelection.Collapse(ref collapseEnd);

				curSelection.InsertAfter( rowText );

				wordTable = curSelection.ConvertToTable( Separator: "\t", Format: WdTableFormat.wdTableFormatSimple3, AutoFitBehavior: 0 );
				wordTable.AutoFormat( Format: 3, ApplyLastRow: true, ApplyLastColumn: true );

				EchoDot(false);
				i++;
			}
			SetTableBorders(wordTable);

			// Return to the range.
			Range rUndo = _wordapp.Selection.Range;
			wordTable.Rows[1].Select();
			_wordapp.Selection.Font.Size = 12;
			rUndo.Select();

			// Kept so the unexecuted total can be filled in after the per-family pass.
			_summaryTable = wordTable;
		}
		/// <summary>
		/// Passes zero for all three severities, so the severity table shows 0 in every count,
		/// including Total.
		/// </summary>
		private void DoValidationIssuesSeveritySummary()
		{
		
			int high = 0;
			int medium = 0;
			int low = 0;

			InsertIssueSeveritySummary( high, medium, low );
		}

		/// <summary>
		/// Works in two passes. The first pass inserts, for each distinct map family in sorted
		/// order, three fields coded with the family name, family_Failed and family_Unexecuted,
		/// each on its own line; "XXX" is typed as a placeholder and the new field replaces it. The
		/// second pass walks all document fields, tracks the current family from name fields, and
		/// calls the failure and unexecuted writers for the matching coded fields. Finally it
		/// writes _totalUnexecuted into the results summary table.
		/// </summary>
		private void DoValidationByFamily()
		{
		
			var results = from rs in _map.Table select new { rs.Family };

			var mods = from rs in results orderby rs.Family select rs;
			var rows = from rec in mods.Distinct() select rec;

			string curFamily = "";
			object collapseEnd = 0;
			object preserveFormatting = false;
			foreach (var row in rows)
			{
				Selection curSelection = _wordapp.Selection;
				// For the first family, the name field replaces the selected ValidationByFamily
				// field itself; each later family starts on a new line after the previous family's
				// fields.
				if ( "" != curFamily )
				{
					curSelection.Collapse(ref collapseEnd);

					curSelection.InsertAfter( "\r\n" );
	
					curSelection.Collapse(ref collapseEnd);

					curSelection.InsertAfter( "XXX" );

					Range rNames = curSelection.Range;
					rNames.Select();
				}
				Range rAdd = curSelection.Range;
				rAdd.Select();

				object familyCode = row.Family;
				// Fields.Add over a range that is not collapsed replaces that range (the field or
				// the XXX placeholder) with a new field whose code is the family name.
				Field fName = _worddoc.Fields.Add( Range: rAdd, Text: ref familyCode, PreserveFormatting: ref preserveFormatting );
				fName.Select();

				curSelection = _wordapp.Selection;
				Range rEnsure = curSelection.Range;
				rEnsure.Select();
				curSelection.Collapse(ref collapseEnd);

				curSelection.InsertAfter( "\r\n" );

				curSelection.Collapse(ref collapseEnd);

				curSelection.InsertAfter( "XXX" );

				rEnsure = curSelection.Range;
				rEnsure.Select();
				
				rAdd = curSelection.Range;
				rAdd.Select();

				object failedCode = row.Family + "_Failed";
				Field fFailures = _worddoc.Fields.Add( Range: rAdd, Text: ref failedCode, PreserveFormatting: ref preserveFormatting );
				fFailures.Select();

				curSelection = _wordapp.Selection;
				rEnsure = curSelection.Range;
				rEnsure.Select();
				curSelection.Collapse(ref collapseEnd);

				curSelection.InsertAfter( "\r\n" );

				curSelection.Collapse(ref collapseEnd);

				curSelection.InsertAfter( "XXX" );

				rEnsure = curSelection.Range;
				rEnsure.Select();
				
				rAdd = curSelection.Range;
				rAdd.Select();

				object unexecutedCode = row.Family + "_Unexecuted";
				Field fUnExecuted = _worddoc.Fields.Add( Range: rAdd, Text: ref unexecutedCode, PreserveFormatting: ref preserveFormatting );
				fUnExecuted.Select();

				curSelection = _wordapp.Selection;
				rEnsure = curSelection.Range;
				rEnsure.Select();

				curFamily = row.Family;

				EchoDot(false);
			}

			// Now fill them in.
			curFamily = "";
			foreach ( Field curField in _worddoc.Fields )
			{
				EchoDot(false);

				Range rFieldCode = curField.Code;
				String fieldText = rFieldCode.Text.Trim();
				curField.Select();

				// Example: fields Audio, Audio_Failed and Audio_Unexecuted in sequence set
				// curFamily to "Audio" and then call the failures and unexecuted writers with
				// "Audio".
				if ( fieldText == curFamily+"_Failed")
				{
					DoValidationFailures( curFamily );
				}
				else if ( fieldText == curFamily+"_Unexecuted")
				{
					DoValidationUnexecuted( curFamily );
				}
				else if ( fieldText != curFamily)
				{
				
					// Any field whose code does not match the current family or its two suffixed
					// codes is taken to start a new family. The field is replaced by its plain
					// name only when the map contains that family, so other fields change
					// curFamily but are otherwise left alone.
					curFamily = fieldText;

					var recs = from rs in _map.Table where (rs.Family == curFamily) select new { rs.Family };
					var familyRows = from rec in recs.Distinct() select rec;
					if ( familyRows.Count() != 0)
					{
						Selection selection = _wordapp.Selection;
						selection.Text = curFamily;
					}
				}
				EchoDot(false);
			}

			// Row 7, column 2 is the data cell of Total Tests Unexecuted; this requires
			// DoAPIValidationResultsSummary to have run first.
			_summaryTable.Cell(7, 2).Select();
			_wordapp.Selection.Text = _totalUnexecuted.ToString();

		}

		/// <summary>
		/// Returns name with a suite_ prefix unless it already starts with one (case-insensitive).
		/// If suite_ appears inside the name, the text before it is dropped: suite Foo and name
		/// X_Foo_bar give IndexOf 2, a substring from 6 and the result Foo_bar. Otherwise
		/// StringOverlap tries to join the prefix and the name, and when that yields an empty
		/// string the prefix is simply prepended.
		/// </summary>
		private String FixTestName( string suite, string name )
		{
			string fixedName = name;

			string proper = suite + "_";
			if ( !name.ToLower().StartsWith( proper.ToLower() ) )
			{
				if ( name.ToLower().Contains( proper.ToLower() ) )
				{
					string funcName = name.Substring( name.IndexOf( proper ) + proper.Length );
					fixedName = proper + funcName;
				}
				else
				{
					fixedName = StringOverlap( proper, name );
					if ( "" == fixedName )
					{
						fixedName  = proper + name;
					}
				}
			}

			return fixedName;
		}


		/// <summary>
		/// Fills a prefix-function style table over str1 while comparing its characters with str2;
		/// nResult records j + 1 at the last mismatch fallback. The result is the first nResult
		/// characters of str1 followed by str2, or an empty string when nResult reaches
		/// str1.Length. Example: "ab_" and "xyz" mismatch at j=1 and j=2, so nResult is 3 and "" is
		/// returned. In contrast, "ab_" and "b_x" never mismatch, so nResult stays 0 and "b_x" is
		/// returned unchanged.
		/// </summary>
		private String StringOverlap( string str1, string str2 )
		{
			string sResult = "";
			int nResult = 0;

			int[] table = new int[str1.Length + str2.Length];
			table[0] = -1;

			for ( int j = 0; j < str1.Length; j++ )
			{
				table[j + 1] = table[j] + 1;
				while (table[j + 1] > 0 && str1[j] != str2[table[j + 1] - 1])
				{
					table[j + 1] = table[table[j + 1] - 1] + 1;
					nResult = j + 1;
				}
			}

			if ( nResult < str1.Length )
			{
				sResult = str1.Substring( 0, nResult ) + str2;
			}

			return sResult;
		}

		/// <summary>
		/// Builds a header row with the five column titles and a single Totals row, where Total is
		/// High + Medium + Low (for example, 2, 1 and 0 give 3). After the shared border styling,
		/// the first column gets the same white bold shaded look as the header and is left aligned,
		/// and every other column is centered.
		/// </summary>
		private void InsertIssueSeveritySummary( int High, int Medium, int Low )
		{
		
			int nTotal = High + Medium + Low;

			Selection curSelection = _wordapp.Selection;
			curSelection.Text = "Issue Severity\tHigh\tMedium\tLow\tTotal";
			Range rTable = curSelection.Range;
			rTable.Select();

			Microsoft.Office.Interop.Word.Table wordTable = curSelection.ConvertToTable( Separator: "\t", Format: WdTableFormat.wdTableFormatSimple3, AutoFitBehavior: 0 );
			wordTable.AutoFormat( Format: 3, ApplyLastRow: true, ApplyLastColumn: true );
			curSelection.Rows.HeadingFormat = -1;

			string[] rows = new string[] { "Totals" };
			foreach (string row in rows)
			{
				string rowText = row + "\t" + High + "\t" + Medium + "\t" + Low + "\t" + nTotal;
				curSelection = _wordapp.Selection;

				object collapseEnd = 0;
				curSelection.Collapse( ref collapseEnd );

				curSelection.InsertAfter( rowText );

				wordTable = curSelection.ConvertToTable( Separator: "\t", Format: WdTableFormat.wdTableFormatSimple3, AutoFitBehavior: 0 );
				wordTable.AutoFormat( Format: 3, ApplyLastRow: true, ApplyLastColumn: true );

				EchoDot(false);
			}
			SetTableBorders(wordTable);

			// Return to the range.
			Range rUndo = _wordapp.Selection.Range;
			wordTable.Columns[1].Select();

			_wordapp.Selection.Font.Color = WdColor.wdColorWhite;
			_wordapp.Selection.Font.Bold = 1;
			_wordapp.Selection.Shading.Texture = WdTextureIndex.wdTextureNone;
			_wordapp.Selection.Shading.ForegroundPatternColor = WdColor.wdColorAutomatic;
			_wordapp.Selection.Shading.BackgroundPatternColor = (WdColor)(-553582593);

			foreach ( Microsoft.Office.Interop.Word.Column col in wordTable.Columns )
			{
				col.Select();
				if (1 == col.Index)
				{
					_wordapp.Selection.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
				}
				else
				{
					_wordapp.Selection.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;	
				}
			}

			rUndo.Select();

		}

		/// <summary>
		/// Styles the header row with white bold text on a shaded background and centered cells,
		/// draws single 0.25 pt lines on the outer edges and between all rows and columns, and fits
		/// the table to the window. The selection is saved first and restored at the end because
		/// the styling works by selecting rows and cells.
		/// </summary>
		private void SetTableBorders( Microsoft.Office.Interop.Word.Table wordTable )
		{
			// Save where we were.
			Range rUndo = _wordapp.Selection.Range;

			wordTable.Rows[1].Select();

			_wordapp.Selection.Font.Color = WdColor.wdColorWhite;
			_wordapp.Selection.Font.Bold = 1;
			_wordapp.Selection.Shading.Texture = WdTextureIndex.wdTextureNone;
			_wordapp.Selection.Shading.ForegroundPatternColor = WdColor.wdColorAutomatic;
			_wordapp.Selection.Shading.BackgroundPatternColor = (WdColor)(-553582593);

			foreach ( Cell cell in wordTable.Rows[1].Cells )
			{
				cell.Select();
				_wordapp.Selection.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;

			}

			wordTable.Borders[WdBorderType.wdBorderBottom].LineStyle = WdLineStyle.wdLineStyleSingle;
			wordTable.Borders[WdBorderType.wdBorderBottom].LineWidth = WdLineWidth.wdLineWidth025pt;
			wordTable.Borders[WdBorderType.wdBorderTop].LineStyle = WdLineStyle.wdLineStyleSingle;
			wordTable.Borders[WdBorderType.wdBorderTop].LineWidth = WdLineWidth.wdLineWidth025pt;
			wordTable.Borders[WdBorderType.wdBorderLeft].LineStyle = WdLineStyle.wdLineStyleSingle;
			wordTable.Borders[WdBorderType.wdBorderLeft].LineWidth = WdLineWidth.wdLineWidth025pt;
			wordTable.Borders[WdBorderType.wdBorderRight].LineStyle = WdLineStyle.wdLineStyleSingle;
			wordTable.Borders[WdBorderType.wdBorderRight].LineWidth = WdLineWidth.wdLineWidth025pt;
			wordTable.Borders[WdBorderType.wdBorderHorizontal].LineStyle = WdLineStyle.wdLineStyleSingle;
			wordTable.Borders[WdBorderType.wdBorderHorizontal].LineWidth = WdLineWidth.wdLineWidth025pt;
			wordTable.Borders[WdBorderType.wdBorderVertical].LineStyle = WdLineStyle.wdLineStyleSingle;
			wordTable.Borders[WdBorderType.wdBorderVertical].LineWidth = WdLineWidth.wdLineWidth025pt;
			wordTable.AutoFitBehavior(WdAutoFitBehavior.wdAutoFitWindow);

			// Return to the range.
			rUndo.Select();

		}

		/// <summary>
		/// Collects every result item that no map record matches on family, feature (SubFamily),
		/// module (Suite) and a map test name contained case-insensitively in the function name.
		/// These items are written to MissingMods.xml in the user profile as module elements
		/// holding their tests, and nothing is written when every item matches.
		/// </summary>
		private void ExportMissing()
		{
			Hashtable missing = new Hashtable();

			ArrayList keys = new ArrayList();
			foreach ( clsTestResultItem item in _results.Table )
			{
				var mods = from rs in _map.Table where (rs.Family == item.Family && rs.Feature == item.SubFamily && rs.Module == item.Suite && item.Function.ToLower().Contains( rs.Test.ToLower() ) ) select new { rs.Family, rs.Feature, rs.Module, rs.Test };
				var passes = from rec in mods.Distinct() select rec;
				if ( passes.Count() == 0 )
				{
					// The key joins the four fields with no separator. A repeated key makes
					// Hashtable.Add throw, and the empty catch swallows that, so each key is
					// recorded once.
					string key = item.Family + item.SubFamily + item.Suite + item.Function;
					try
					{
						missing.Add( key, item );
						keys.Add( key );
					}
					catch {}
				}
				EchoDot(false);
			}

			if ( missing.Count != 0 )
			{
				XmlDocument xml = new XmlDocument();
				XmlElement root = xml.CreateElement("", "missingMods", "");
				XmlElement modNode = null;
				XmlElement testsNode = null;

				// Sorting brings keys that share the same family, feature and module prefix
				// together, so the loop can start a new module element whenever that triple
				// changes.
				keys.Sort();
				String currentKey = "";
				foreach ( string key in keys )
				{
					clsTestResultItem item = missing[key] as clsTestResultItem;
					if ( currentKey != (item.Family + item.SubFamily + item.Suite) )
					{
						// The previous module element is finished only when the next one starts;
						// the last module is appended after the loop.
						if ( "" != currentKey)
						{
							modNode.AppendChild( testsNode );
							root.AppendChild( modNode );
						}
						currentKey = item.Family + item.SubFamily + item.Suite;
						modNode = xml.CreateElement("module");
						XmlAttribute name = xml.CreateAttribute("name");
						name.Value = item.Suite;
						modNode.Attributes.Append(name);
						XmlAttribute family = xml.CreateAttribute("family");
						family.Value = item.Family;
						modNode.Attributes.Append(family);
						XmlAttribute feature = xml.CreateAttribute("feature");
						feature.Value = item.SubFamily;
						modNode.Attributes.Append(feature);
						testsNode = xml.CreateElement("tests");
					}

					XmlElement node = xml.CreateElement("", "test", "");
					XmlAttribute nodeName = xml.CreateAttribute("name");
					nodeName.Value = item.Function;
					node.Attributes.Append(nodeName);
					testsNode.AppendChild( node );
					EchoDot(false);
				}
				modNode.AppendChild( testsNode );
				root.AppendChild( modNode );

				xml.AppendChild( root );

				string mmFile = Environment.GetEnvironmentVariable("USERPROFILE") + @"\MissingMods.xml";

				xml.Save( mmFile );
				EchoDot(true);
				Gen.Log.WriteLine( missing.Count + " unmapable test results." );
				Gen.Log.WriteLine("Missing Modules noted in '" + mmFile + "'");
			}

		}


		/// <summary>
		/// Writes one comma-separated line per result item (family, subfamily, suite, function,
		/// result text) to results.csv in the user profile, replacing any existing file, then ends
		/// the progress line.
		/// </summary>
		private void DumpResults( )
		{
			string csvFile = Environment.GetEnvironmentVariable("USERPROFILE") + @"\results.csv";
			TextWriter txtWriter = new StreamWriter( csvFile );
			foreach (clsTestResultItem item in _results.Table)
			{
				txtWriter.WriteLine( item.Family + "," + item.SubFamily + "," + item.Suite + "," + item.Function + "," + item.ResultText );
			}
			txtWriter.Close();
			EchoDot(true);
			Gen.Log.WriteLine("Results database saved at '" + csvFile + "'");

		}
	}
}
