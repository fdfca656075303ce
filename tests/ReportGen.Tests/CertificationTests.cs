/*
 * Builds a sample PLR file from nested XML string helpers, writes result files in three formats,
 * and checks what the CertificationReport and the PLR and result readers make of them. Feature
 * output goes inside Class output, which goes to WritePlr. Each test calls Helpers.NewHome first
 * so that plr.xml and the results folder land in a fresh working folder. The last two tests use
 * clsPLR and clsTestResults directly.
 */
using System;
using System.IO;
using System.Linq;
using ReportGen.DataClasses;
using Xunit;

namespace ReportGen.Tests
{
    public class CertificationTests
    {
        /// <summary>
        /// Makes one feature with a single subfeature named "Sub" plus the feature value, one
        /// method, and one testcase element per name in cases. Arguments are pasted in without
        /// escaping, so they must not hold quotes or '&lt;'.
        /// </summary>
        static string Feature(string value, string module, string method, params string[] cases)
        {
            return "<feature value=\"" + value + "\" testModule=\"" + module + "\"><subfeatures><subfeature name=\"Sub" + value +
                "\"><methods><method name=\"" + method + "\"><testcases>" + string.Concat(cases.Select(c => "<testcase name=\"" + c + "\"/>")) +
                "</testcases></method></methods></subfeature></subfeatures></feature>";
        }

        /// <summary>
        /// The id is "0x" plus the family and the subfamily is the family plus "Sub". The test at
        /// 59 shows both of these in each flattened row.
        /// </summary>
        static string Class(string name, string family, params string[] features)
        {
            return "<class id=\"0x" + family + "\" name=\"" + name + "\" family=\"" + family + "\" subfamily=\"" + family +
                "Sub\"><options><option name=\"Opt\"><features>" + string.Concat(features) + "</features></option></options></class>";
        }

        /// <summary>
        /// Writes plr.xml to the current working folder, which NewHome has just set, with the PLR
        /// name "Sample".
        /// </summary>
        static void WritePlr(params string[] classes)
        {
            File.WriteAllText("plr.xml", "<?xml version=\"1.0\"?><PLR name=\"Sample\"><classes>" + string.Concat(classes) + "</classes></PLR>");
        }

        [Fact]
        public void ReportShowsFeatureSummaryCountedAgainstThePlrAndFeatureDetails()
        {
            Helpers.NewHome();
            // E2 spells its module "base64", but the report at 50 lists it as Base64.
            WritePlr(Class("Base64 Encode", "IBase64", Feature("E1", "Base64", "Encode()", "NullPtr", "Short"), Feature("E2", "base64", "Decode()", "Decode1", "Decode2")),
                Class("File System", "IFile", Feature("F1", "FileMod", "Open()", "OpenRead", "OpenWrite", "OpenMissing"), Feature("F2", "FsOat", "Read()", "FsOat_Read1", "FsOat_Read2")));
            Directory.CreateDirectory("results");
            // The text after "| - " on the Decode1 line reappears in the details at 53, split at
            // '~' and ':' into KI-7, Wrong and more. The summary counts 1 pass and 2 fails.
            File.WriteAllText(Path.Combine("results", "Base64.log"), "Suite: Base64\nTest: NullPtr\nResult: Pass\nTest: Short\nResult: Fail\n" +
                "Test: Decode1| - KI-7~Wrong:more\nResult: Fail\nBase64 Result Summary:\nBase64 # Pass: 1\nBase64 # Fail: 2\n\n");
            // The counts for F1 at 50 (1 pass, 1 fail, 1 unsupported) match the TestSuiteStatus
            // totals. Each TestFunctionStatus gives the per-case status shown at 53.
            File.WriteAllText(Path.Combine("results", "FileMod.xml"), "<TestRunLog><TestSuite name=\"FileMod\">" +
                "<TestFunction name=\"OpenRead\"><TestFunctionStatus status=\"passed\"/></TestFunction>" +
                "<TestFunction name=\"OpenWrite\"><TestFunctionStatus status=\"unsupported\"/></TestFunction>" +
                "<TestFunction name=\"OpenMissing\"><TestFunctionStatus status=\"failed\"/></TestFunction>" +
                "<TestSuiteStatus passed=\"1\" failed=\"1\" known=\"0\" unsupported=\"1\"/></TestSuite></TestRunLog>");
            // Only Read1 has a result here, and the details name it FsOat_Read1. The F2 summary
            // row leaves pass, fail and unsupported empty and shows 2 unexecuted, the number of
            // PLR cases for F2.
            File.WriteAllText(Path.Combine("results", "FsOat.oat"), "@#FsOat\n@#FsOat: Read1\nSTATUS: SUCCESS\n");

            string output = Helpers.Run("-report", "CertificationReport", "-plr", "plr.xml", "-results", "results", "-outfile", "c.doc");

            // The PLR lists two cases for E1, while the Base64 results count 1 + 2 = 3, so a
            // mismatch warning is expected.
            Assert.Contains("Warning: Totals for Test Cases in PLR and Results [Base64 Encode/E1/Base64] do not agree.", output);
            string report = File.ReadAllText("c.doc");
            // The match is exact, so it includes which empty cells hold a single space and which
            // hold nothing.
            Assert.Contains("Feature\tModule\tClass\tPass\tFail\tUnsupported\tUnexecuted\tCrash\tKnown Issues\tComment\n" +
                "E1\tBase64\tBase64 Encode\t1\t2\t \t \t \t1\t \nE2\tBase64\tBase64 Encode\t1\t2\t \t \t \t1\t \n" +
                "F1\tFileMod\tFile System\t1\t1\t1\t \t \t \t \nF2\tFsOat\tFile System\t\t\t\t2\t \t\t \n", report);
            // Cases are listed alphabetically within each module, in PLR order. Decode2 has no
            // result and does not appear.
            Assert.Contains("Feature Details\n\n" +
                "Decode1\tFAIL\t \tDecode()\tKI-7\tWrong\t   \t \t \t \tmore\nNullPtr\tPASS\t \tEncode()\t\t   \nShort\tFAIL\t \tEncode()\t\t   \n" +
                "OpenMissing\tFAIL\t \tOpen()\t\t   \nOpenRead\tPASS\t \tOpen()\t\t   \nOpenWrite\tUNSUPPORTED\t \tOpen()\t\t   \n" +
                "FsOat_Read1\tPASS\t \tRead()\t\t   \n", report);
        }

        [Fact]
        public void PlrFlattensToTestCasesWithTheFirstModuleSpellingOrRefusesAMissingAttribute()
        {
            Helpers.NewHome();
            // E2 spells the module "BASE64", yet every flattened row at 68 carries "Base64", the
            // spelling first seen.
            WritePlr(Class("Base64 Encode", "IBase64", Feature("E1", "Base64", "Encode()", "NullPtr"), Feature("E2", "BASE64", "Decode()", "Decode1", "Decode2")));

            clsPLR plr = new clsPLR("plr.xml");

            Assert.Equal("Sample", plr.Name);
            // Each PLR test case becomes one Table row. The ten fields are joined in the order of
            // the selector.
            Assert.Equal(new[] { "0xIBase64/Base64 Encode/IBase64/IBase64Sub/Opt/E1/Base64/SubE1/Encode()/NullPtr",
                "0xIBase64/Base64 Encode/IBase64/IBase64Sub/Opt/E2/Base64/SubE2/Decode()/Decode1",
                "0xIBase64/Base64 Encode/IBase64/IBase64Sub/Opt/E2/Base64/SubE2/Decode()/Decode2" },
                plr.Table.Select(p => string.Join("/", p.ClassId, p.Class, p.Family, p.SubFamily, p.Option, p.Feature, p.TestModule, p.SubFeature, p.Method, p.TestCase)));

            // Removing the testModule attribute must make the constructor throw a plain Exception
            // with the message at 75.
            WritePlr(Class("Base64 Encode", "IBase64", Feature("E1", "Base64", "Encode()", "NullPtr").Replace(" testModule=\"Base64\"", "")));
            Exception ex = Assert.Throws<Exception>(() => new clsPLR("plr.xml"));
            Assert.Equal("Error: PLR XML node 'feature' is missing 'testModule' attribute.", ex.Message);
        }

        [Fact]
        public void LogReaderTakesKnownIssuesAndTheSummaryOrCountsACrashedRun()
        {
            Helpers.NewHome();
            WritePlr(Class("Base64 Encode", "IBase64", Feature("E1", "Base64", "Encode()", "Decode1", "Short")));
            clsPLR plr = new clsPLR("plr.xml");
            // "Short|x y" becomes the function "Short_x y" with no issue. The summary's "# Tests"
            // value becomes Total (5).
            File.WriteAllText("done.log", "Suite: Base64\nTime: 2026-01-01 10:00:00\nTest: Decode1| - KI-7~Wrong\nResult: Fail\nTest: Short|x y\nResult: Pass\n" +
                "Base64 Result Summary:\nBase64 # Tests: 5\nBase64 # Pass: 3\nBase64 # Fail: 1\nBase64 # Unsupported: 1\nend\n");
            // There is no summary, and the last Test line has no Result. The crash.log summary at
            // 97 therefore shows Extra as Incomplete, counted as one failure, with Crashed 1 and
            // Completed false.
            File.WriteAllText("crash.log", "Suite: Base64\nTest: Short\nResult: Pass\nTest: Extra\n");
            File.WriteAllText("two.log", "Suite: Other\nTest: X1| - KI-9\nResult: Fail\nOther Result Summary:\nOther # Fail: 1\n" +
                "Suite: Base64\nTest: Decode1\nResult: Pass\n");
            Func<clsTestResultSummaryItem, string> summary = s => s.Suite + " " + s.Total + " " + s.Passed + "/" + s.Failed + "/" + s.Unsupported +
                " known " + s.Known + " crashed " + s.Crashed + " " + s.Completed;

            clsTestResults results = new clsTestResults("done.log", ref plr);
            // Import appends to the Table and SummaryTable that the constructor filled from
            // done.log.
            results.Import("crash.log");

            Assert.Equal(new[] { "Decode1=Failed,known KI-7~Wrong", "Short_x y=Passed,", "Short=Passed,", "Extra=Incomplete," },
                results.Table.Select(r => r.Function + "=" + r.ResultText + "," + (r.IsKnown ? "known " : "") + r.Issue));
            Assert.Equal(new[] { "Base64 5 3/1/1 known 1 crashed 0 True", "Base64 0 1/1/0 known 0 crashed 1 False" },
                results.SummaryTable.Select(summary));

            clsTestResults two = new clsTestResults("two.log", ref plr);
            Assert.Equal(new[] { "Other/X1", "Base64/Decode1" }, two.Table.Select(r => r.Suite + "/" + r.Function));
            // A single log holds two suites. Other has a summary and is complete. Base64 has none,
            // so it counts as crashed even though Decode1 has a Result line.
            Assert.Equal(new[] { "Other 0 0/1/0 known 1 crashed 0 True", "Base64 0 1/0/0 known 0 crashed 1 False" }, two.SummaryTable.Select(summary));
        }
    }
}
