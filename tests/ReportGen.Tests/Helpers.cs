using System;
using System.IO;
using Xunit;

// The tests change the process's console and environment, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReportGen.Tests
{
    static class Helpers
    {
        /// <summary>
        /// A new empty folder, made the working folder, USERPROFILE and TEMP for the run. Paths are
        /// given relative to it, since an argument starting with '/' opens a command.
        /// </summary>
        public static string NewHome()
        {
            string dir = Path.Combine(Path.GetTempPath(), "rg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("USERPROFILE", dir);
            Environment.SetEnvironmentVariable("TEMP", dir);
            Environment.CurrentDirectory = dir;
            return dir;
        }

        /// <summary>
        /// Runs ReportGen as Main does, but returns what it printed followed by the message of
        /// any exception Execute threw.
        /// </summary>
        public static string Run(params string[] args)
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            global::ReportGen.ReportGen rg = new global::ReportGen.ReportGen(args);
            try
            {
                rg.Execute();
            }
            catch (Exception ex)
            {
                output.WriteLine(ex.Message);
            }
            finally
            {
                Console.SetOut(console);
                if (rg.Log != null)
                    rg.Log.CloseLog();
            }
            return output.ToString();
        }
    }
}
