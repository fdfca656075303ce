/*
 * Stand-in for the toolset's test bot, pvstestbot.exe, which belongs to the toolset and can't be had
 * here. It does only what ReportGen's APIValidationResults report asks of it:
 *
 *   pvstestbot genmanifest [-kit="<kit>"] -outfile="<file>"
 *
 * scans a test kit and writes the manifest that clsPVSModMap reads: <TestKit Path> with one
 * <TestModule Family DisplayName Path Framework Custom="false"> per module, each with its
 * <TestCaseList><TestCase Name/>.
 *
 * The kit's layout is this stand-in's own: <kit>/<Family>/<Module>/ holds one of OATModule.xml or
 * CTFModule.xml (root PVSITEMS) or UTModule.xml (root UTITEMS), whose SUITE/TESTCASE elements give
 * the module's test cases (NAME; KEYSTONE="1" marks the keystone). Without -kit the kit is the
 * folder PVS beside this program.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace pvstestbot
{
    class Program
    {
        // Each framework with the module file that holds its test cases.
        static readonly string[,] Frameworks = { { "OAT", "OATModule.xml" }, { "CTF", "CTFModule.xml" }, { "UITF", "UTModule.xml" } };

        static int Main(string[] args)
        {
            // ReportGen starts this program as BREWMP_TOOLSET\bin\pvstestbot.exe; under Mono, FileInfo
            // maps those backslashes where the domain's base directory does not.
            string kit = Path.Combine(new FileInfo(typeof(Program).Assembly.Location).DirectoryName, "PVS");
            string outfile = null;
            foreach (string arg in args)
            {
                if (arg.StartsWith("-kit="))
                    kit = arg.Substring(5).Trim('"');
                else if (arg.StartsWith("-outfile="))
                    outfile = arg.Substring(9).Trim('"');
            }

            if (args.Length == 0 || args[0] != "genmanifest" || outfile == null)
            {
                Console.Error.WriteLine("Usage: pvstestbot genmanifest [-kit=\"<kit>\"] -outfile=\"<file>\"");
                return 1;
            }
            DirectoryInfo kitDir = new DirectoryInfo(kit);
            if (!kitDir.Exists)
            {
                Console.Error.WriteLine("Error: Test kit '" + kitDir.FullName + "' does not exist.");
                return 1;
            }

            XmlDocument manifest = new XmlDocument();
            XmlElement root = manifest.CreateElement("TestKit");
            root.SetAttribute("Path", kitDir.FullName);
            manifest.AppendChild(root);

            foreach (DirectoryInfo family in kitDir.GetDirectories().OrderBy(dir => dir.Name))
            {
                foreach (DirectoryInfo module in family.GetDirectories().OrderBy(dir => dir.Name))
                {
                    for (int i = 0; i < Frameworks.GetLength(0); i++)
                    {
                        string moduleFile = Path.Combine(module.FullName, Frameworks[i, 1]);
                        if (!File.Exists(moduleFile))
                            continue;

                        XmlDocument moduleXml = new XmlDocument();
                        moduleXml.Load(moduleFile);

                        XmlElement node = manifest.CreateElement("TestModule");
                        node.SetAttribute("Family", family.Name);
                        node.SetAttribute("DisplayName", module.Name);
                        node.SetAttribute("Path", family.Name + "/" + module.Name);
                        node.SetAttribute("Framework", Frameworks[i, 0]);
                        node.SetAttribute("Custom", "false");
                        XmlElement list = manifest.CreateElement("TestCaseList");
                        foreach (XmlElement testcase in moduleXml.SelectNodes("/*/SUITE/TESTCASE"))
                        {
                            XmlElement entry = manifest.CreateElement("TestCase");
                            entry.SetAttribute("Name", testcase.GetAttribute("NAME"));
                            list.AppendChild(entry);
                        }
                        node.AppendChild(list);
                        root.AppendChild(node);
                        break;
                    }
                }
            }

            manifest.Save(outfile);
            return 0;
        }
    }
}
