/*
 * Drives ReportGen's command-line handling through Helpers.Run: help sections, report selection
 * errors, ini files whose commands the command line overrides, and verbose, silent and log
 * options. It also runs a shell command through clsCLExec to check that both output streams are
 * captured whole. Finally, it round-trips clsIniParser through SaveAs, a reload and Save.
 */
using System;
using System.IO;
using WelvoFen;
using Xunit;

namespace ReportGen.Tests
{
    public class CommandTests
    {
        [Fact]
        public void HelpPrintsAllSectionsOrOnlyTheNamedOnes()
        {
            // With no section named, help shows the general options such as -log and -ini but not
            // the report-only -plr option.
            string all = Helpers.Run("-h");
            Assert.Contains("-log <file> [append]", all);
            Assert.Contains("-ini <file>", all);
            Assert.DoesNotContain("-plr <file>", all);

            string log = Helpers.Run("-help", "log");
            Assert.Contains("-log <file> [append]", log);
            Assert.DoesNotContain("-ini <file>", log);

            string report = Helpers.Run("-h", "CertificationReport");
            Assert.Contains("-plr <file>", report);
            Assert.DoesNotContain("-log <file>", report);
        }

        [Fact]
        public void ExecuteRefusesAMissingEmptyOrUnknownReport()
        {
            Assert.Contains("Error: You must specify a -report command.", Helpers.Run("-v"));
            Assert.Contains("Error: You must specify a report for -report command.", Helpers.Run("-report"));
            Assert.Contains("Error: Unknown -report specified.", Helpers.Run("-report", "NoSuchReport"));
        }

        [Fact]
        public void IniCommandsAreUsedButTheCommandLineWins()
        {
            string home = Helpers.NewHome();
            // The log path is absolute and quoted, so the log file lands in the home folder.
            File.WriteAllText("reportgen.ini", "[REPORTGEN]\nreport=NoSuchReport\nlog=\"" + Path.Combine(home, "ini.log") + "\"\n");

            Assert.Contains("Error: Unknown -report specified.", Helpers.Run("-ini", "reportgen.ini"));
            // The ini log command takes effect even though the run then fails on the unknown
            // report.
            Assert.True(File.Exists("ini.log"));
            // A bare -report on the command line replaces the ini report and gives the
            // empty-report error instead.
            Assert.Contains("Error: You must specify a report for -report command.", Helpers.Run("-ini", "reportgen.ini", "-report"));
            Assert.Contains("Error: [-ini] ", Helpers.Run("-ini", "missing.ini"));
        }

        [Fact]
        public void VerboseMessagesGoToTheLogUnlessSilentAndAppendKeepsIt()
        {
            string home = Helpers.NewHome();
            string plr = "plr.xml";
            File.WriteAllText(plr, "<?xml version=\"1.0\"?><PLR name=\"p\"><classes/></PLR>");
            string log = Path.Combine("logs", "run.log");
            // The message uses the full path, so the relative PLR name is resolved against the
            // working folder.
            string used = "PLR '" + Path.Combine(home, plr) + "' will be used.";

            Assert.Contains(used, Helpers.Run("-report", "CertificationReport", "-plr", plr, "-v", "-log", log));
            Assert.Contains(used, File.ReadAllText(log));

            // With append and -s, the log keeps its earlier content and gains nothing, leaving
            // exactly one line.
            Helpers.Run("-report", "CertificationReport", "-plr", plr, "-v", "-s", "-log", log, "append");
            Assert.Single(File.ReadAllLines(log));

            // Without append, the log is recreated, and without -v nothing is written to it.
            Helpers.Run("-report", "CertificationReport", "-plr", plr, "-log", log);
            Assert.Empty(File.ReadAllText(log));

            Assert.DoesNotContain("will be used", Helpers.Run("-report", "CertificationReport", "-plr", plr, "-v", "-s"));
        }

        [Fact]
        public void ExecKeepsEveryLineTheCommandWritesToBothStreams()
        {
            clsCLExec cl = new clsCLExec(null);
            // The two seq commands run at once, one writing to stdout and one to stderr. Getting
            // 5000 + 5000 lines back shows that neither stream loses output when they interleave.
            cl.Exec("sh", "-c \"seq 1 5000 & seq 1 5000 >&2; wait\"");
            Assert.Equal(10000, cl.Output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length);
        }

        [Fact]
        public void IniParserRoundTripsAddRemoveSaveAndSaveAs()
        {
            string file = Path.Combine(Helpers.NewHome(), "round.ini");
            clsIniParser parser = new clsIniParser();
            // A parser that was not loaded from a file has no path, so Save must throw.
            Assert.Throws<Exception>(() => parser.Save());

            parser.Add("REPORTGEN", "report", "ClassSupportReport");
            // Adding the same key again keeps the later value, as the check at 253 shows.
            parser.Add("REPORTGEN", "report", "CertificationReport");
            parser.Add("REPORTGEN", "v", null);
            parser.Add("OTHER", "gone", "1");
            // Removing the only key in OTHER means no OTHER section survives, so GetSections
            // returns just REPORTGEN.
            parser.Remove("OTHER", "gone");
            parser.SaveAs(file);

            clsIniParser loaded = new clsIniParser(file);
            Assert.Equal("CertificationReport", loaded.Get("REPORTGEN", "report"));
            Assert.Contains("v", loaded.GetKeys("REPORTGEN"));
            Assert.Null(loaded.Get("REPORTGEN", "v"));
            Assert.Equal(new[] { "REPORTGEN" }, loaded.GetSections());

            loaded.Add("REPORTGEN", "s", "yes");
            // Save writes back to the file the parser was loaded from.
            loaded.Save();
            Assert.Equal("yes", new clsIniParser(file).Get("REPORTGEN", "s"));
        }
    }
}
