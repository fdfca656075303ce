/*
 * Checks how class support is worked out from a catalog of class IDs (AllBMPIDs.xml) and a device
 * report given as CSV or XML. The first test runs ClassSupportReport through Helpers.Run and
 * compares its .csv and .doc outputs. The second test loads clsSupportedClasses directly from CSV
 * and XML and checks that other formats and missing files are refused.
 */
using System;
using System.IO;
using System.Linq;
using ReportGen.DataClasses;
using Xunit;

namespace ReportGen.Tests
{
    public class ClassSupportTests
    {
        [Fact]
        public void ReportListsSupportedAndOtherClassesPerFamilyFromACsvOrXmlDeviceReport()
        {
            Helpers.NewHome();
            // The catalog lists six classes under three family/subfamily pairs. Classes in it that
            // are missing from the device report still appear in the last column of the report.
            File.WriteAllText("AllBMPIDs.xml", "<BMPIDs><classes>" +
                "<class family=\"IBase64\" subfamily=\"Encode\" id=\"Enc\" value=\"0x01\"/><class family=\"IBase64\" subfamily=\"Encode\" id=\"Enc2\" value=\"0x02\"/>" +
                "<class family=\"IBase64\" subfamily=\"Decode\" id=\"Dec\" value=\"0x03\"/><class family=\"IFile\" subfamily=\"FS\" id=\"File\" value=\"0x10\"/>" +
                "<class family=\"IFile\" subfamily=\"FS\" id=\"File2\" value=\"0x11\"/><class family=\"IFile\" subfamily=\"FS\" id=\"File3\" value=\"0x12\"/></classes></BMPIDs>");
            // The File row writes "0X10" with a capital X, and the expected output still shows
            // File as supported. Dec is marked No and ends up beside Enc2 and File2 in the last
            // column.
            File.WriteAllText("device.csv", "Enc,IBase64,0x01,Yes,1\nDec,IBase64,0x03,No,1\nFile,IFile,0X10,Yes,1\nFile3,IFile,0x12,Yes,1\n");
            File.WriteAllText("device.xml", "<BMPINFO><BrewHeaderDataList>" +
                "<BMPId name=\"Enc\" family=\"IBase64\" subfamily=\"Encode\" path=\"Yes\" value=\"0x01\"/><BMPId name=\"Dec\" family=\"IBase64\" subfamily=\"Decode\" path=\"No\" value=\"0x03\"/>" +
                "<BMPId name=\"File\" family=\"IFile\" subfamily=\"FS\" path=\"Yes\" value=\"0X10\"/><BMPId name=\"File3\" family=\"IFile\" subfamily=\"FS\" path=\"Yes\" value=\"0x12\"/>" +
                "</BrewHeaderDataList></BMPINFO>");

            // The outfile has no extension, and the report writes both rpt.csv and rpt.doc next to
            // it.
            Helpers.Run("-report", "ClassSupportReport", "-devrpt", "device.csv", "-allbmpids", "AllBMPIDs.xml", "-outfile", Path.Combine("csv", "rpt"));
            Helpers.Run("-report", "ClassSupportReport", "-devrpt", "device.xml", "-allbmpids", "AllBMPIDs.xml", "-outfile", Path.Combine("xml", "rpt"));

            // Family and subfamily appear in upper case, sorted DECODE before ENCODE. A second
            // supported class in the same pair (File3) goes on its own row with empty family and
            // subfamily cells. Only the tail of the CSV is matched.
            Assert.EndsWith("IFILE,FS,0x12\nFamily,Subfamily,Supported Classes,Unverified Classes\nIBASE64,DECODE,,,Dec\n" +
                "IBASE64,ENCODE,Enc,,Enc2\nIFILE,FS,File,,File2\n,,File3,,\n", File.ReadAllText(Path.Combine("csv", "rpt.csv")).Replace("\r\n", "\n"));
            string doc = "Family\tSubfamily\tSupported Classes\tUnsupported Classes\tUnverified Classes\nIBASE64\tDECODE\t\t\tDec\n" +
                "IBASE64\tENCODE\tEnc\t\tEnc2\nIFILE\tFS\tFile\t\tFile2\n\t\tFile3\t\t\n";
            // The CSV and XML device reports are expected to give the identical .doc text.
            Assert.Equal(doc, File.ReadAllText(Path.Combine("csv", "rpt.doc")));
            Assert.Equal(doc, File.ReadAllText(Path.Combine("xml", "rpt.doc")));

            Assert.Contains("Error: File specified for -devrpt does not exist.", Helpers.Run("-report", "ClassSupportReport", "-devrpt", "none.csv"));
        }

        [Fact]
        public void SupportedClassesLoadFromCsvOrXmlAndRefuseOtherFormats()
        {
            Helpers.NewHome();
            // In the expected values, "deprecated" becomes "Deprecated", the unrecognised "other"
            // becomes "Unknown" for Primary, and the last field maps 1 to true and 0 to false.
            File.WriteAllText("classes.csv", "Base64,0x01,IBase64,Encode,Active,AEEBase64.h,x,Primary,1\nOld,0x02,IBase64,Decode,deprecated,h,x,other,0\n");
            // The path attribute decides IsSupported regardless of case ("YES" is true). XML rows
            // leave Active and Primary as Unknown and Header empty.
            File.WriteAllText("classes.xml", "<BMPINFO><BMPId name=\"File\" value=\"0x10\" family=\"IFile\" subfamily=\"FS\" path=\"YES\"/>" +
                "<BMPId name=\"Net\" value=\"0x20\" family=\"INet\" subfamily=\"Sock\" path=\"no\"/></BMPINFO>");
            File.WriteAllText("classes.txt", "");

            Assert.Equal(new[] { "Base64/0x01/IBase64/Encode/Active/AEEBase64.h/Primary/True", "Old/0x02/IBase64/Decode/Deprecated/h/Unknown/False" },
                new clsSupportedClasses("classes.csv").Table.Select(c => string.Join("/", c.Name, c.ClassId, c.Family, c.SubFamily, c.Active, c.Header, c.Primary, c.IsSupported)));
            Assert.Equal(new[] { "File/0x10/IFile/FS/Unknown//Unknown/True", "Net/0x20/INet/Sock/Unknown//Unknown/False" },
                new clsSupportedClasses("classes.xml").Table.Select(c => string.Join("/", c.Name, c.ClassId, c.Family, c.SubFamily, c.Active, c.Header, c.Primary, c.IsSupported)));
            // The empty .txt file is refused by its extension alone.
            Assert.Equal("Error: File format '.txt' is not supported.", Assert.Throws<Exception>(() => new clsSupportedClasses("classes.txt")).Message);
            Assert.Equal("Error: File 'none.csv' not found.", Assert.Throws<Exception>(() => new clsSupportedClasses("none.csv")).Message);
        }
    }
}
