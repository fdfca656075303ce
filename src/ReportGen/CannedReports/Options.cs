/*
 * Holds default input paths built from environment variables; device_report starts as null.
 */
using System;

namespace ReportGen.CannedReports
{
    /// <summary>
    /// Generic options class
    /// </summary>
    public class Options
    {
        public string device_report;
        public string class_support;
        public string all_bmp_ids;

        public Options()
        {
            device_report = null;
            class_support = null;
            all_bmp_ids = null;

            try
            {
                // The ID list is looked for in the bin folder under the BREWMP_TOOLSET directory.
                all_bmp_ids = Environment.GetEnvironmentVariable("BREWMP_TOOLSET") + "\\bin\\AllBMPIDs.xml";
                // The class-support folder sits directly under the user's profile directory.
                class_support = Environment.GetEnvironmentVariable("USERPROFILE") + "\\ClsSupRpt";
            }
            catch
            {
                Exception ex = new Exception("Error: Environment variable BREWMP_TOOLSET does not exist.");
                throw ex;
            }
        }
    }
}
