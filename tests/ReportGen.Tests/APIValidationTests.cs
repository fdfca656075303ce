/*
 * Tests the API validation report end to end, along with the module map and result import it
 * builds on. WriteKit lays out a three-module kit, the manifest pvstestbot genmanifest would write
 * for it plus a custom module, and two module maps; WriteResults adds one result file in each of
 * three formats. Each fact calls Helpers.NewHome first and then uses relative paths, which the
 * error check shows resolve under that home. WriteKit must run before a clsPVSModMap is built,
 * since the map reads manifest.xml, the module map and the kit's module files.
 */
using System.IO;
using System.Linq;
using ReportGen.DataClasses;
using Xunit;

namespace ReportGen.Tests
{
    public class APIValidationTests
    {
        /// <summary>
        /// ModOne maps to FeatA and ModTwo to FeatB; map.xml adds ModThree under FeatC, while
        /// partial.xml leaves it out, so the map test expects Unknown as ModThree's feature.
        /// </summary>
        const string ModuleMap = "<moduleMap><module name=\"ModOne\" feature=\"FeatA\"/><module name=\"ModTwo\" feature=\"FeatB\"/></moduleMap>";

        /// <summary>
        /// A kit of families FamA (ModOne, OAT; ModTwo, CTF) and FamB (ModThree, UITF), each module's
        /// first test case its keystone; the module map (map.xml; partial.xml lacks ModThree); and
        /// the manifest that pvstestbot would write for the kit, with a custom module ModFour added.
        /// </summary>
        static void WriteKit()
        {
            string manifest = WriteModule("FamA/ModOne", "OAT", "OATModule.xml", "PVSITEMS", "ModOne_Init", "ModOne_Read", "ModOne_Write", "ModOne_Close") +
                WriteModule("FamA/ModTwo", "CTF", "CTFModule.xml", "PVSITEMS", "ModTwo_Start", "ModTwo_Run", "ModTwo_Stop") +
                WriteModule("FamB/ModThree", "UITF", "UTModule.xml", "UTITEMS", "Test1", "Test2");
            // ModFour is listed with Custom true but has no folder in the kit; no expected row
            // names it, and the report's Test Module Count of 3 leaves it out.
            File.WriteAllText("manifest.xml", "<TestKit Path=\"" + Path.GetFullPath("kit") + "\">" + manifest +
                "<TestModule Family=\"FamB\" DisplayName=\"ModFour\" Path=\"FamB/ModFour\" Framework=\"OAT\" Custom=\"true\">" +
                "<TestCaseList><TestCase Name=\"Four\"/></TestCaseList></TestModule></TestKit>");
            File.WriteAllText("partial.xml", ModuleMap);
            File.WriteAllText("map.xml", ModuleMap.Replace("</moduleMap>", "<module name=\"ModThree\" feature=\"FeatC\"/></moduleMap>"));
        }

        static string WriteModule(string path, string framework, string file, string root, params string[] tests)
        {
            Directory.CreateDirectory(Path.Combine("kit", path));
            File.WriteAllText(Path.Combine("kit", path, file), "<" + root + "><SUITE>" +
                string.Concat(tests.Select((test, i) => "<TESTCASE NAME=\"" + test + "\" KEYSTONE=\"" + (i == 0 ? 1 : 0) + "\"/>")) +
                "</SUITE></" + root + ">");
            return "<TestModule Family=\"" + path.Split('/')[0] + "\" DisplayName=\"" + path.Split('/')[1] + "\" Path=\"" + path +
                "\" Framework=\"" + framework + "\" Custom=\"false\"><TestCaseList>" +
                string.Concat(tests.Select(test => "<TestCase Name=\"" + test + "\"/>")) + "</TestCaseList></TestModule>";
        }

        static string Rows(clsTestResults results)
        {
            return string.Join("\n", results.Table.Select(r => r.Family + "/" + r.SubFamily + "/" + r.Suite + "/" + r.Function + "=" + r.ResultText));
        }

        static void WriteResults()
        {
            Directory.CreateDirectory(Path.Combine("results", "sub"));
            // ModOne_Bogus is not in the kit, so it has no map entry; ModOne_Close is absent, and
            // with ModTwo_Stop, missing from ModTwo.xml, it makes the two unexecuted tests the
            // report expects.
            File.WriteAllText(Path.Combine("results", "ModOne.log"), "Suite: ModOne\nTime: 2026-01-01 10:00:00\n" +
                "Test: ModOne_Init\nResult: Pass\nTest: ModOne_Read\nResult: Fail\nTest: ModOne_Write\nResult: Unsupported\n" +
                "Test: ModOne_Bogus\nResult: Pass\n");
            // Kept in a subfolder; the report still shows ModTwo_Run as failed, so result files
            // below the top of -results are read.
            File.WriteAllText(Path.Combine("results", "sub", "ModTwo.xml"), "<TestRunLog><TestSuite name=\"ModTwo\">" +
                "<TestFunction name=\"ModTwo_Start\"><TestFunctionStatus status=\"passed\"/></TestFunction>" +
                "<TestFunction name=\"ModTwo_Run\"><TestFunctionStatus status=\"failed\"/></TestFunction></TestSuite></TestRunLog>");
            File.WriteAllText(Path.Combine("results", "ModThree.oat"), "@#ModThree\n@#ModThree: Test1\nSTATUS: SUCCESS\n@#ModThree: Test2\nSTATUS: FAILED\n");
        }

        [Fact]
        public void ReportShowsSummaryAndEachFamilysFailedAndUnexecutedTests()
        {
            string home = Helpers.NewHome();
            WriteKit();
            WriteResults();

            Helpers.Run("-report", "APIValidationResults", "-results", "results", "-kit", "kit", "-modmap", "map.xml", "-outfile", "r.doc");

            string report = File.ReadAllText("r.doc");
            // Passed 4 is ModOne_Init, ModOne_Bogus, ModTwo_Start and ModThree_Test1, so an
            // unmapped result still counts; Failed 3 is ModOne_Read, ModTwo_Run and
            // ModThree_Test2; Unsupported 1 is ModOne_Write; Unexecuted 2 is ModOne_Close and
            // ModTwo_Stop.
            Assert.Contains("Test Module Count\t3\nTest Modules Executed\t3\nTotal Tests Passed\t4\nTotal Tests Failed\t3\n" +
                "Total Features Unsupported\t1\nTotal Tests Unexecuted\t2\n", report);
            Assert.Contains("Issue Severity\tHigh\tMedium\tLow\tTotal\nTotals\t0\t0\t0\t0\n", report);
            // Each unexecuted test is listed with its module's keystone as Depends On; FamB's
            // unexecuted table is header only, since both ModThree tests ran.
            Assert.Contains("FamA\n\nTest Module\tTest\tResult\nModOne\tModOne_Read\tFailed\nModTwo\tModTwo_Run\tFailed\n\n" +
                "Test Module\tTest\tDepends On\nModOne\tModOne_Close\tModOne_Init\nModTwo\tModTwo_Stop\tModTwo_Start\n", report);
            Assert.Contains("FamB\n\nTest Module\tTest\tResult\nModThree\tModThree_Test2\tFailed\n\nTest Module\tTest\tDepends On\n", report);
            // A field left in the document is saved as { CODE }, so no brace means every template
            // field was filled.
            Assert.DoesNotContain("{", report);

            Assert.Contains("FamA,FeatA,ModOne,ModOne_Write,Unsupported", File.ReadAllLines(Path.Combine(home, "results.csv")));
            Assert.Contains("<module name=\"ModOne\" family=\"FamA\" feature=\"FeatA\">", File.ReadAllText(Path.Combine(home, "MissingMods.xml")));

            Assert.Contains("Error: Directory '" + Path.Combine(home, "none") + "' for -results does not exist.",
                Helpers.Run("-report", "APIValidationResults", "-results", "none", "-kit", "kit", "-modmap", "map.xml"));
        }

        [Fact]
        public void ResultsImportEachFormatAndARepeatedTestKeepsTheBetterResult()
        {
            Helpers.NewHome();
            WriteKit();
            clsPVSModMap map = new clsPVSModMap("manifest.xml", "map.xml");
            // Both files give each ModOne test a result in the same line format; the expected rows
            // keep Passed over Failed (Init, Read) and Unsupported over Failed (Write, Close),
            // whichever file gave it first.
            File.WriteAllText("run1.log", "Suite: ModOne\nTest: ModOne_Init\nResult: Pass\nTest: ModOne_Read\nResult: Fail\n" +
                "Test: ModOne_Write\nResult: Fail\nTest: ModOne_Close\nResult: Unsupported\n");
            File.WriteAllText("run2.ctf", "Suite: ModOne\nTest: ModOne_Init\nResult: Fail\nTest: ModOne_Read\nResult: Pass\n" +
                "Test: ModOne_Write\nResult: Unsupported\nTest: ModOne_Close\nResult: Fail\n");
            // ModTwo_Run has no status element here and fails in run2.xml; the expected Failed
            // shows a failure outranks a test with no status.
            File.WriteAllText("run1.xml", "<TestRunLog><TestSuite name=\"ModTwo\"><TestFunction name=\"ModTwo_Start\">" +
                "<TestFunctionStatus status=\"passed\"/></TestFunction><TestFunction name=\"ModTwo_Run\"/></TestSuite></TestRunLog>");
            File.WriteAllText("run2.xml", "<TestRunLog><TestSuite name=\"ModTwo\"><TestFunction name=\"ModTwo_Run\">" +
                "<TestFunctionStatus status=\"failed\"/></TestFunction></TestSuite></TestRunLog>");
            File.WriteAllText("run.oat", "@#ModThree\nTimeStamp: 2026-01-01 12:00:00\n@#ModThree: Test1\nSTATUS: UNSUPPORTED\n@#ModThree: Test2\n");
            // Two root elements make this malformed XML; the expected last summary entry, ModTwo
            // crashed 1, shows it counted as one crash of the suite named by the file.
            File.WriteAllText("ModTwo.xml", "<TestRunLog/><TestRunLog/>");

            clsTestResults results = new clsTestResults("run1.log", ref map);
            foreach (string file in new[] { "run2.ctf", "run1.xml", "run2.xml", "run.oat", "ModTwo.xml" })
                results.Import(file);

            Assert.Equal("FamA/FeatA/ModOne/ModOne_Init=Passed\nFamA/FeatA/ModOne/ModOne_Read=Passed\n" +
                "FamA/FeatA/ModOne/ModOne_Write=Unsupported\nFamA/FeatA/ModOne/ModOne_Close=Unsupported\n" +
                "FamA/FeatB/ModTwo/ModTwo_Start=Passed\nFamA/FeatB/ModTwo/ModTwo_Run=Failed\n" +
                "FamB/FeatC/ModThree/ModThree_Test1=Unsupported\nFamB/FeatC/ModThree/ModThree_Test2=Incomplete", Rows(results));
            Assert.Equal("ModTwo crashed 1", results.SummaryTable.Last().Suite + " crashed " + results.SummaryTable.Last().Crashed);
            Assert.Throws<System.Exception>(() => results.Import("run.txt"));
        }

        [Fact]
        public void OatTestWithoutStatusIsIncompleteAndTheNextTestKeepsItsStatusAndALogSuiteIsTrimmed()
        {
            Helpers.NewHome();
            WriteKit();
            clsPVSModMap map = new clsPVSModMap("manifest.xml", "map.xml");
            // oatmod is not in the map, so its rows fall under Unknown; Check1 has output but no
            // STATUS line and comes out Incomplete, while Check2 keeps its own SUCCESS.
            File.WriteAllText("crash.oat", "@#oatmod\nTimeStamp: 2026-12-01 12:00:00\n@#oatmod:Check1\nsome output\n" +
                "@#oatmod:Check2\nSTATUS: SUCCESS\n@#oatmod:Check3\nSTATUS: FAILED\n");
            // No space after the colon still parses, and RESULT: FAILED is not a status line, so
            // Test2 is Incomplete, not Failed.
            File.WriteAllText("result.oat", "@#ModThree\n@#ModThree:Test1\nSTATUS: SUCCESS\n@#ModThree:Test2\nsome text\nRESULT: FAILED\n");
            // A .log test keeps its name as written, One rather than Zeta_One.
            File.WriteAllText("Zeta.log", "Suite: Zeta\nTest: One\nResult: Pass\n");
            // A test line names its own suite: @#ModTwo: Go under the ModOne header is filed as
            // ModTwo_Go in FamA/FeatB, and ModOne_Check, with no status, is Incomplete.
            File.WriteAllText("modules.oat", "@#ModOne\n@#ModOne: Check\nsome output\n@#ModTwo: Go\nSTATUS: SUCCESS\n" +
                "@#ModThree\n@#ModThree: Test9\nSTATUS: FAILED\n");

            clsTestResults results = new clsTestResults("crash.oat", ref map);
            results.Import("result.oat");
            results.Import("Zeta.log");
            results.Import("modules.oat");

            Assert.Equal("Unknown/Unknown/oatmod/oatmod_Check1=Incomplete\nUnknown/Unknown/oatmod/oatmod_Check2=Passed\n" +
                "Unknown/Unknown/oatmod/oatmod_Check3=Failed\nFamB/FeatC/ModThree/ModThree_Test1=Passed\n" +
                "FamB/FeatC/ModThree/ModThree_Test2=Incomplete\nUnknown/Unknown/Zeta/One=Passed\nFamA/FeatA/ModOne/ModOne_Check=Incomplete\n" +
                "FamA/FeatB/ModTwo/ModTwo_Go=Passed\nFamB/FeatC/ModThree/ModThree_Test9=Failed", Rows(results));
        }

        [Fact]
        public void MapGivesEachModulesFeatureAndKeystoneDependency()
        {
            Helpers.NewHome();
            WriteKit();

            // The map keeps kit test names unprefixed (Test1), and a keystone has no DependsOn
            // while each other test of its module names it.
            clsPVSModMap map = new clsPVSModMap("manifest.xml", "partial.xml");

            Assert.Equal(new[] { "FamA/FeatA/ModOne/ModOne_Init<", "FamA/FeatA/ModOne/ModOne_Read<ModOne_Init",
                "FamA/FeatA/ModOne/ModOne_Write<ModOne_Init", "FamA/FeatA/ModOne/ModOne_Close<ModOne_Init",
                "FamA/FeatB/ModTwo/ModTwo_Start<", "FamA/FeatB/ModTwo/ModTwo_Run<ModTwo_Start", "FamA/FeatB/ModTwo/ModTwo_Stop<ModTwo_Start",
                "FamB/Unknown/ModThree/Test1<", "FamB/Unknown/ModThree/Test2<Test1" },
                map.Table.Select(m => m.Family + "/" + m.Feature + "/" + m.Module + "/" + m.Test + "<" + m.DependsOn));
            // For ModThree's Test2 the sort key is ModThree_Test000002, the number padded here to
            // six digits.
            Assert.Equal("ModThree_Test000002", map.Table.Last().SortName);

            string ctf = Path.Combine("kit", "FamA", "ModTwo", "CTFModule.xml");
            // With no KEYSTONE 1 in ModTwo's module file no test gets a dependency; a new map is
            // built so the changed file is read.
            File.WriteAllText(ctf, File.ReadAllText(ctf).Replace("KEYSTONE=\"1\"", "KEYSTONE=\"0\""));
            Assert.Equal(new[] { "ModTwo_Start<", "ModTwo_Run<", "ModTwo_Stop<" },
                new clsPVSModMap("manifest.xml", "partial.xml").Table.Where(m => m.Module == "ModTwo").Select(m => m.Test + "<" + m.DependsOn));
        }

        [Fact]
        public void UnmappableResultsAreExportedByModuleOnlyWhenThereAreAny()
        {
            string home = Helpers.NewHome();
            WriteKit();
            WriteResults();
            File.WriteAllText(Path.Combine("results", "ModX.oat"), "@#ModX\n@#ModX: T1\nSTATUS: SUCCESS\n");
            string missing = Path.Combine(home, "MissingMods.xml");

            string output = Helpers.Run("-report", "APIValidationResults", "-results", "results", "-kit", "kit", "-modmap", "map.xml", "-outfile", "r.doc");

            // ModOne_Bogus and ModX_T1 are the two results without a map entry, exported per
            // module with family and feature, Unknown for ModX.
            Assert.Contains("2 unmapable test results.", output);
            Assert.Equal("<missingMods><module name=\"ModOne\" family=\"FamA\" feature=\"FeatA\"><tests><test name=\"ModOne_Bogus\" /></tests></module>" +
                "<module name=\"ModX\" family=\"Unknown\" feature=\"Unknown\"><tests><test name=\"ModX_T1\" /></tests></module></missingMods>",
                string.Concat(File.ReadAllLines(missing).Select(line => line.Trim())));

            // Deleting the export first makes the last check meaningful: a rerun whose every
            // result matches the map writes no MissingMods.xml.
            File.Delete(missing);
            Directory.Delete("results", true);
            Directory.CreateDirectory("results");
            File.WriteAllText(Path.Combine("results", "ModThree.oat"), "@#ModThree\n@#ModThree: Test1\nSTATUS: SUCCESS\n");
            Helpers.Run("-report", "APIValidationResults", "-results", "results", "-kit", "kit", "-modmap", "map.xml", "-outfile", "r.doc");
            Assert.False(File.Exists(missing));
        }
    }
}
