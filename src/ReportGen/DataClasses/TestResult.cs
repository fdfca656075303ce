/*
 * Possible outcomes recorded for a single test case result.
 */
namespace ReportGen.DataClasses
{
    public enum TestResult
    {
        Unexecuted,
        Pass,
        Fail,
        Incomplete,
        Unsupported
        
    }
}
