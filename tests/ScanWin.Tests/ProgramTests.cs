/*
 * Runs Program.Main end to end against the work folder. Given an input folder of store files and
 * an output folder, it imports them, saves the data store and writes the report files. With fewer
 * than two arguments it prints one usage line per call and imports nothing.
 */
using System;
using System.IO;
using System.Linq;
using WELVAVEX.Utilities.ScanWin;
using WELVAVEX.Utilities.ScanWin.Common;
using Xunit;

namespace ScanWin.Tests
{
    public class ProgramTests : StoreTestBase
    {
        [Fact]
        public void Main_InputAndOutputFolders_ImportsSavesAndWritesReports()
        {
            var input = Directory.CreateDirectory(Path.Combine(Work, "in")).FullName;
            // The output folder is not created here, so Main must create it along with its
            // CollectedFiles subfolders.
            var output = Path.Combine(Work, "out");
            var computer = ReportComputer("PC1");
            WriteXml(Path.Combine(input, "scan.xml"), new DataStoreModel { Computers = { computer } });

            Program.Main(new[] { input, output });

            Assert.Equal("PC1", Assert.Single(Store.Computers).Name);
            Assert.Single(Rows(Store.DATASTORE, "Computer"));
            // Seven XML reports are expected, one of them named *_audit.xml and listing the
            // imported computer, beside the Autodesk workbook.
            Assert.Equal(7, Directory.GetFiles(output, "*.xml").Length);
            Assert.Equal("PC1", Fields(Rows(Directory.GetFiles(output, "*_audit.xml").Single(), "ScanWinComputer").Single(), "Name"));
            Assert.True(File.Exists(Path.Combine(output, "AutodeskProducts.xlsx")));
            // The file collected from the computer must come out below CollectedFiles with its
            // content intact.
            Assert.Equal("x", File.ReadAllText(Path.Combine(output, "CollectedFiles", "CORP", "PC1-v4_10.0.0.1", "lic.dat")));
        }

        [Fact]
        public void Main_FewerThanTwoArguments_PrintsUsage()
        {
            // Console output is redirected to capture the usage text and restored in finally, so a
            // failing call cannot leave later tests writing into the StringWriter.
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                Program.Main(new string[0]);
                Program.Main(new[] { Work });
            }
            finally
            {
                Console.SetOut(previous);
            }

            // Neither an empty argument list nor a single folder is enough. Each call prints the
            // line once and touches no store.
            var usage = "Usage: ScanWin <folder of data store .xml files> <output folder>" + Environment.NewLine;
            Assert.Equal(usage + usage, writer.ToString());
            Assert.Empty(Store.Computers);
        }
    }
}
