/*
 * Entry point that turns command-line and INI options into report runs. Main builds a ReportGen,
 * whose constructor parses the arguments into a clsCmdParser. Execute then merges commands from an
 * optional INI file and handles help. It sets verbose, silent and logging state, creates the
 * shared clsLog and clsCLExec, and runs every named canned report, passing itself so the report
 * can reach CP, Log and CL. Any exception stops the run and prints its message and the full help
 * text, and the log is closed at the end if one was created.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using WelvoFen;
using System.Text.RegularExpressions;

namespace ReportGen
{
    public class ReportGen
    {
        /// <summary>
        /// Null until Execute has set up the log; it is built around that same log.
        /// </summary>
        private clsCLExec _cl;
        private clsCmdParser _cp;
        private clsLog _log;
        private string _logFile;
        private bool _bSilent;
        private bool _bVerbose;

        static void Main(string[] args)
        {
            ReportGen rg = new ReportGen(args);
            try
            {
                rg.Execute();
            }
            catch (Exception ex)
            {
                // An empty parameter list selects every section in DoHelpCommand, so any failure,
                // including the usage errors Execute throws, shows the message followed by the
                // complete help.
                string[] parms = new string[] {};
                Console.WriteLine(ex.Message);
                Console.WriteLine("");
                rg.DoHelpCommand(parms);
            }
            
            // Log stays null when Execute returns early for help or throws before logging is set
            // up, hence the check.
            if( rg.Log != null )
                rg.Log.CloseLog();
        }

        // Instance

        public ReportGen(string[] args)
        {
            // All command-line parsing happens here; INI commands are merged in later by Execute.
            _cp = new clsCmdParser(ref args);
        }
        public clsCLExec CL
        {
            get { return _cl; }
        }
        public clsCmdParser CP
        {
            get { return _cp; }
        }
        public clsLog Log
        {
            get { return _log; }
        }
        public bool SilentMode
        {
            get { return _bSilent; }
            // Turning silent on also turns verbose off, which is how -s overrides -v; turning it
            // off leaves verbose unchanged.
            set { if (value) VerboseMode = false; _bSilent = value; }
        }
        public bool VerboseMode
        {
            get { return _bVerbose; }
            set { _bVerbose = value; }
        }
        public string LogFile
        {
            get { return _logFile; }
            set { _logFile = value; }
        }
        public void Execute( )
        {
            Array parms;
            
            // The INI file is read first so its commands are seen by every check below. The parser
            // keeps the first entry for a name, so a command given on the command line wins over
            // the same key in the INI file.
            if( CP.GetCommamd("ini", out parms) == 0 )
                DoIniCommand(parms);

            // Help wins over everything else and returns before any log is created.
            if( CP.GetCommamd("help", out parms) == 0 ||
                CP.GetCommamd("h", out parms) == 0 )
            {
                DoHelpCommand(parms);
                return;
            }

            if( CP.GetCommamd("verbose", out parms) == 0 ||
                CP.GetCommamd("v", out parms) == 0 )
                VerboseMode = true;

            // Silent must be applied after verbose: SilentMode clears VerboseMode, so the reverse
            // order would let -v undo -s.
            if( CP.GetCommamd("silent", out parms) == 0 ||
                CP.GetCommamd("s", out parms) == 0 )
                SilentMode = true;

            if( CP.GetCommamd( "log", out parms ) == 0 )
            {
                bool bAppend = false;
                if (parms != null && parms.Length > 0)
                {
                    // The first parameter is the log path, and its directory is created when
                    // missing.
                    FileInfo fi = new FileInfo(parms.GetValue(0).ToString());
                    if (!fi.Directory.Exists)
                        Directory.CreateDirectory(fi.DirectoryName);

                    // Only an exact 'append', ignoring case and surrounding spaces, as the second
                    // parameter keeps earlier log content; any other word overwrites it.
                    if (parms.Length > 1)
                        bAppend = ("append" == parms.GetValue(1).ToString().Trim().ToLower());

                    _log = new clsLog(fi.FullName, bAppend, VerboseMode);
                }
                else
                    throw new Exception("Error: You must specify an output file for -log command.");
            }
            else
                _log = new clsLog(SilentMode, VerboseMode);

            _cl = new clsCLExec( Log );

            if( CP.GetCommamd( "report", out parms ) == 0 )
            {
                // Names match exactly and case-sensitively. Several reports can run in one call,
                // always in the fixed order below rather than the order given. Example: -report
                // APIValidationResults CertificationReport runs the certification report first.
                ArrayList list = new ArrayList(parms);
                bool bRepActionExecuted = false;
                if (list.Count == 0)
                    throw new Exception("Error: You must specify a report for -report command.");

                if (list.Contains("CertificationReport"))
                {
                    global::ReportGen.CannedReports.clsCertificationReport rg =
                        new global::ReportGen.CannedReports.clsCertificationReport(this);
                    rg.Execute();
                    bRepActionExecuted = true;
                }
                if (list.Contains("ClassSupportReport"))
                {
                    global::ReportGen.CannedReports.clsClassSupportReport rg =
                        new global::ReportGen.CannedReports.clsClassSupportReport(this);
                    rg.Execute();
                    bRepActionExecuted = true;
                }
                if (list.Contains("APIValidationResults"))
                {
                    global::ReportGen.CannedReports.clsAPIValidationReport rg =
                        new global::ReportGen.CannedReports.clsAPIValidationReport(this);
                    rg.Execute();
                    bRepActionExecuted = true;
                }

                // An error is raised only when no name matched; unknown names listed beside a
                // known one are ignored.
                if (!bRepActionExecuted)
                    throw new Exception("Error: Unknown -report specified.");
            }
            else
                throw new Exception("Error: You must specify a -report command.");
        }

        // Command Handlers

        private void DoIniCommand(Array parms)
        {
            clsIniParser ip;
            // Only the first parameter is used as the INI path; a missing or unreadable file is
            // rethrown with an [-ini] prefix.
            if (parms != null && parms.Length > 0)
            {
                try
                {
                    ip = new clsIniParser(parms.GetValue(0).ToString());
                }
                catch (Exception ex)
                {
                    throw new Exception("Error: [-ini] " + ex.Message);
                }
                ImportIniCommands(ref ip, ref _cp);
            }
            else
                throw new Exception("Error: No INI file specified for -ini command.");
        }

        private void DoHelpCommand(Array parms)
        {
            // With no parameters every general section is printed; named commands print only their
            // own section, and report names also print that report's own help.
            ArrayList list = new ArrayList(parms);
            Console.WriteLine("Usage: reportgen -report <report> [option]...");
            Console.WriteLine("");
            if (list.Count == 0 || list.Contains("help") || list.Contains("h"))
            {
                Console.WriteLine("  -help or -h [command] : Displays utility help in the command window.");
                Console.WriteLine("                          Note: Nothing else will be performed.");
            }

            if (list.Count == 0 || list.Contains("verbose") || list.Contains("v"))
            {
                Console.WriteLine("  -v or -verbose        : (Optional) Enables verbose messages from the");
                Console.WriteLine("                          project creation process.");
            }


            if (list.Count == 0 || list.Contains("silent") || list.Contains("s"))
            {
                Console.WriteLine("                          Note: if -v and -s are used at the same time -s");
                Console.WriteLine("                          overrides -v.");
            }

            if (list.Count == 0 || list.Contains("log"))
            {
                Console.WriteLine("  -log <file> [append]  : (Optional) Write all status messages, errors, etc.");
                Console.WriteLine("                          to a log file where <file> is the full path to the");
                Console.WriteLine("                          file where logging output is to be stored.");
                Console.WriteLine("                          Note: Specify 'append' if the logging output from");
                Console.WriteLine("                          previous runs is to be preserved.");
            }
            if (list.Count == 0 || list.Contains("ini"))
            {
                Console.WriteLine("  -ini <file>           : (Optional) Allows for the specification of an ini");
                Console.WriteLine("                          file which contains commands to be passed to");
                Console.WriteLine("                          reportgen where <file> is the full path to the");
                Console.WriteLine("                          ini file to be used.");
            }

            if (list.Count == 0 || list.Contains("report"))
            {
                Console.WriteLine("  -report <report>      : Report for reportgen to generate. Where <report> is");
                Console.WriteLine("                          one of the following:");
                Console.WriteLine("  CertificationReport  - BL1/BL2 Certification report.");
                Console.WriteLine("  ClassSupportReport   - List supported, unsupported, & unverified classes.");
                Console.WriteLine("  APIValidationResults - PVS API Validation Results report.");
            }

            if (list.Count != 0 && list.Contains("CertificationReport"))
            {
                global::ReportGen.CannedReports.clsCertificationReport rg =
                    new global::ReportGen.CannedReports.clsCertificationReport(this);
                rg.DoHelpCommand();
            }
            if (list.Count != 0 && list.Contains("ClassSupportReport"))
            {
                global::ReportGen.CannedReports.clsClassSupportReport rg =
                    new global::ReportGen.CannedReports.clsClassSupportReport(this);
                rg.DoHelpCommand();
            }
            if (list.Count != 0 && list.Contains("APIValidationResults"))
            {
                global::ReportGen.CannedReports.clsAPIValidationReport rg =
                    new global::ReportGen.CannedReports.clsAPIValidationReport(this);
                rg.DoHelpCommand();
            }
        }

        /// <summary>
        /// Each key in the [REPORTGEN] section becomes a command of the same name, written without
        /// a leading dash, and its value is split into parameters.
        /// </summary>
        private void ImportIniCommands(ref clsIniParser ip, ref clsCmdParser cp)
        {
            RegexOptions regexOptions = RegexOptions.None;
            // A token is either a double-quoted string with the quotes removed, where a quote
            // preceded by a backslash does not close it, or a run of word characters; anything
            // else is skipped. Example: CertificationReport "C:\out dir\r.doc" gives
            // CertificationReport and C:\out dir\r.doc, while an unquoted C:\r.doc gives C, r and
            // doc.
            Regex regex = new Regex(@"((""((?<token>.*?)(?<!\\)"")|(?<token>[\w]+))(\s)*)", regexOptions);

            foreach (string key in ip.GetKeys("REPORTGEN"))
            {
                string cmdStr = ip.Get("REPORTGEN",key);
                List<String> parms = regex.Matches(cmdStr).Cast<Match>()
                    .Where(m => m.Groups["token"].Success)
                    .Select(m => m.Groups["token"].Value).ToList();

                // AddCommand ignores duplicates, so a key already given on the command line keeps
                // its command-line parameters.
                cp.AddCommand(key, parms.ToArray());
            }
        }
    }
}
