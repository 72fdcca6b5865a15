/*
 * Exercises Reports against the shared DataStore singleton: each test seeds computers through
 * Store, calls SaveReports with the prefix Work/r, then reads the resulting XML files back with
 * Rows and Fields or opens the ClosedXML workbook. Expected strings are built by joining several
 * element values with ":" so that one assertion checks a whole row. The base constructor empties
 * the store and gives a fresh Work folder, so every test starts with no computers and no earlier
 * output.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using WELVAVEX.Utilities.ScanWin;
using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Data_Store;
using Xunit;

namespace ScanWin.Tests
{
    public class ReportsTests : StoreTestBase
    {
        /// <summary>
        /// SaveReports is given the prefix Work/r and the tests find its output as
        /// r_&lt;kind&gt;.xml, e.g. Report("audit") is Work/r_audit.xml.
        /// </summary>
        private string Report(string kind) => Path.Combine(Work, $"r_{kind}.xml");

        [Fact]
        public void SaveReports_Computer_WritesEveryXmlReport()
        {
            // ReportComputer supplies one item of each kind of data, so a single computer fills
            // every report.
            Store.AddComputer(ReportComputer("PC1"));

            new Reports().SaveReports(Path.Combine(Work, "r"));

            var audit = Rows(Report("audit"), "AuditData").Single();
            Assert.Equal(Program.VERSION + ":PC1", Fields(audit, "Version") + ":" + Fields(audit.Descendants("ScanWinComputer").Single(), "Name"));
            // Only lic.dat, setup.log and adlm.xml were added; the SSI.log, SSI.old and adlm.log
            // entries appear in the audit without being added, interleaved in this order.
            Assert.Equal(new[] { "lic.dat", "SSI.log", "SSI.old", "setup.log", "adlm.xml", "adlm.log" }, audit.Descendants("ScanWinComputerFile").Select(f => Fields(f, "FileName")));
            // One row per error (Source:Message as status), then MSI and Serial rows with an empty
            // status.
            Assert.Equal(new[] { "Error:WMI: Access denied", "MSI:", "Serial:" }, Rows(Report("autodesk_scout"), "AutodeskScoutItem").Select(r => Fields(r, "Source", "Query_Status")));
            var collected = Rows(Report("files_collected"), "FilesCollectedItem").Select(r => Fields(r, "FileName", "Size", "Publisher", "CreatedDate", "LastWriteDate")).ToList();
            // The unsized entries report size 0 and empty publisher and dates; setup.log shows its
            // dates in ISO form; lic.dat is not listed here.
            Assert.Equal(new[] { "SSI.log:0:::", "SSI.old:0:::", "adlm.xml:0:::", "adlm.log:0:::", "setup.log:42:Acme:2024-01-02T03:04:05:2024-02-03T04:05:06" }, collected);
            // Row joins computer name, the file Description, and the PublisherFound name,
            // information and count.
            Assert.Equal("PC1:Logs:Acme:Acme Ltd:3", Fields(Rows(Report("publishers_found"), "PublishersFoundItem").Single(), "Name", "Description", "Publisher", "PublishingInformation", "NumberOfFiles"));
            var all = Rows(Report("autodesk_scout.all"), "AutodeskScoutItem").Select(r => Fields(r, "Source", "WMI_Serial_Product_Name", "ADSKFLEX_License_File"));
            // Eight sources per recent computer; two Network License Server rows come from the
            // AutodeskLICPATH decoded content and from the ADSKFLEX_LICENSE_FILE variable value
            // 27000@lic.
            Assert.Equal(new[] { "Status::", "MSI::", "Serial::", "WMI Serial:Autodesk AutoCAD:", "Install Log::", "User License::", "Network License Server::AutodeskLICPATH", "Network License Server::27000@lic" }, all);
            // The AutodeskAdlmLic content type is reported as SECURE_STORE.
            Assert.Equal("Maya:123:SECURE_STORE", Fields(Rows(Report("adlm_report"), "AdlmEntryItem").Single(), "Product", "Serial", "SharedOrPortable"));
            // FilePath in the report is FilePath and FileName combined with Path.Combine.
            Assert.Equal("Revit:" + Path.Combine("C:\\Revit", "revit.exe"), Fields(Rows(Report("software_usage"), "SoftwareUsageItem").Single(), "Action", "FilePath"));

            // Once a real SSI.log entry exists, the second save (same prefix, overwriting the
            // files) drops SSI.old and lists SSI.log after the added files.
            Store.Computers[0].Files.Add(new FileInformation { FileName = "SSI.log", Description = "Get SSI log" });
            new Reports().SaveReports(Path.Combine(Work, "r"));
            Assert.Equal(new[] { "lic.dat", "setup.log", "adlm.xml", "SSI.log", "adlm.log" }, Rows(Report("audit"), "ScanWinComputerFile").Select(f => Fields(f, "FileName")));
        }

        [Fact]
        public void SaveReports_ComputerNotSeenFor90Days_IsOnlyInTheAuditAndScoutReports()
        {
            // OLD was last seen 100 days ago, NEW today.
            Store.AddComputer(ReportComputer("NEW"));
            Store.AddComputer(ReportComputer("OLD", 100));

            new Reports().SaveReports(Path.Combine(Work, "r"));

            Assert.Equal(2, Rows(Report("audit"), "ScanWinComputer").Count);
            // 6 = three rows per computer, so age does not filter this report.
            Assert.Equal(6, Rows(Report("autodesk_scout"), "AutodeskScoutItem").Count);
            var all = Rows(Report("autodesk_scout.all"), "AutodeskScoutItem");
            // The stale computer keeps only its MSI and Serial rows, against NEW's full eight.
            Assert.Equal(new[] { "MSI", "Serial" }, all.Where(r => Fields(r, "PC_Name") == "OLD").Select(r => Fields(r, "Source")));
            Assert.Equal(8, all.Count(r => Fields(r, "PC_Name") == "NEW"));
            Assert.Equal("NEW", Fields(Rows(Report("adlm_report"), "AdlmEntryItem").Single(), "Name"));
            Assert.Equal("NEW", Fields(Rows(Report("software_usage"), "SoftwareUsageItem").Single(), "Name"));
        }

        [Theory]
        [InlineData("AutodeskAdlmData", "NETWORK_LICENSING")]
        [InlineData("AutodeskAdlmPortable", "PORTABLE_LICENSING")]
        [InlineData("AutodeskSidecar", null)]
        public void SaveReports_AdlmContentType_GivesLicensingKindOrNoReport(string type, string kind)
        {
            var computer = Pc("PC1");
            computer.Files.Add(new FileInformation { Description = "ADLM Data", DecodedContents = { Decoded(type, "Maya") } });
            Store.AddComputer(computer);

            new Reports().SaveReports(Path.Combine(Work, "r"));

            // When no kind is expected, the comparison is null against null, so the missing file
            // is never loaded.
            Assert.Equal(kind, kind == null ? null : Fields(Rows(Report("adlm_report"), "AdlmEntryItem").Single(), "SharedOrPortable"));
            // No empty adlm_report file is written when there are no rows.
            Assert.Equal(kind != null, File.Exists(Report("adlm_report")));
            // Pc adds no last-used software, so no usage report appears.
            Assert.False(File.Exists(Report("software_usage")));
        }

        [Fact]
        public void SaveReports_AutodeskData_WritesProtectedAutodeskProductsWorkbook()
        {
            var computer = Pc("PC1");
            computer.Hardware.User = "bob";
            computer.Applications.Add(new AutodeskApplication { UserName = "amy", AutodeskInfo = { AutodeskProducts = "A,B" } });
            computer.ServiceReports.Add(new AutodeskServiceReport { SerialNumber = "S1" });
            computer.Products.Add(new AutodeskProduct { Version = "2024", LastInstallTime = DateTime.Now });
            computer.AutodeskSubscriptions.Add(new FileDecodedContents { DecodedContentType = "AutodeskSidecar", Product = "carl", Serial = "ID" });
            computer.AutodeskSubscriptions.Add(new FileDecodedContents { DecodedContentType = "Other", Product = "x" });
            // The duplicate and blank server, the plugin without a version, the second ADLM entry
            // and the "Other" subscription are all absent from the expected rows: each source
            // yields exactly one row.
            computer.AutodeskLicenseServers.AddRange(new[] { Decoded("t", "27000@a"), Decoded("t", "27000@a"), Decoded("t", " ") });
            computer.AutodeskPlugins.AddRange(new[] { new AutodeskPlugin { Version = "1" }, new AutodeskPlugin() });
            computer.AdlmData.AddRange(new[] { Decoded("t", "Maya", "123"), Decoded("t", "Maya") });
            computer.AutodeskLastUsed.Add(new LastUsedSoftware { Product = "Revit" });
            Store.AddComputer(computer);

            new Reports().SaveReports(Path.Combine(Work, "r"));

            using (var workbook = new XLWorkbook(Path.Combine(Work, "AutodeskProducts.xlsx")))
            {
                var sheet = workbook.Worksheet("AutodeskProducts");
                Assert.Equal(new[] { "PC_Name", "Machine_Location", "Notes" }, new[] { 1, 22, 24 }.Select(c => sheet.Cell(1, c).GetString()));
                var rows = sheet.RowsUsed().Skip(1).Select(r => r.Cell(17).GetString() + "/" + r.Cell(12).GetString());
                // Column 17 is the source, column 12 the user; the order matches sorting by user
                // first (empty, amy, bob, carl), then by source.
                Assert.Equal(new[] { "ADLM Data/", "Last Used/", "Network License Server/", "Plugin/", "Product Data/", "Service Report/", "Product Cat/amy", "Install Data/bob", "Subscription Data/carl" }, rows);
                // Row 8 is the seventh data row, Product Cat; column 29 shows "A,B" as "A -,B -".
                Assert.Equal("A -,B -", sheet.Cell(8, 29).GetString());
                Assert.True(sheet.IsProtected);
                // Data cells in columns 22 to 24 are unlocked for editing while columns 21 and 25
                // and the header row V1 stay locked.
                Assert.Equal(new[] { true, false, false, false, true, true }, new[] { sheet.Cell(2, 21), sheet.Cell(2, 22), sheet.Cell(5, 23), sheet.Cell(10, 24), sheet.Cell(2, 25), sheet.Cell("V1") }.Select(c => c.Style.Protection.Locked));
            }
        }

        [Fact]
        public void SaveReports_NoComputers_LogsNoDataAndWritesNoWorkbook()
        {
            using (var log = new LogCapture())
            {
                new Reports().SaveReports(Path.Combine(Work, "r"));

                // With no computers, a "No data" message is logged, yet the audit file is still
                // written, with no computer rows.
                Assert.Contains("[WMI_Inventory] No data to save...", log.Messages);
            }
            Assert.False(File.Exists(Path.Combine(Work, "AutodeskProducts.xlsx")));
            Assert.Empty(Rows(Report("audit"), "ScanWinComputer"));
        }

        [Fact]
        public void SaveCollectedFiles_CollectedFiles_WrittenPerDomainAndComputerWithUniqueNames()
        {
            // Folder names are domain, then name plus "-v4_" and the IP when an IP is known.
            var computer = Pc("PC1", ip: "10.0.0.5");
            computer.Files.Add(new FileInformation { FileName = "lic.dat", FileCollected = true, Content = "one" });
            computer.Files.Add(new FileInformation { FileName = "lic.dat", FileCollected = true, Content = "two" });
            computer.Files.Add(new FileInformation { FileName = "skip.dat", Content = "three" });
            // A null domain puts files under WORKGROUP, and with no IP the folder is just the
            // name.
            var workgroup = Pc("PC2", null);
            workgroup.Files.Add(new FileInformation { FileName = "notes", FileCollected = true, Content = "same" });
            workgroup.Files.Add(new FileInformation { FileName = "notes", FileCollected = true, Content = "same" });
            Store.Computers.AddRange(new[] { computer, workgroup });

            new Reports().SaveCollectedFiles(Work);

            var folder = Path.Combine(Work, "CORP", "PC1-v4_10.0.0.5");
            // skip.dat is absent because it was not collected; the second lic.dat with different
            // content gets "-1" before the extension.
            Assert.Equal(new[] { "lic-1.dat", "lic.dat" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("two", File.ReadAllText(Path.Combine(folder, "lic-1.dat")));
            // Two files with the same name and identical content yield one file, and a name
            // without an extension gets ".txt".
            Assert.Equal("same", File.ReadAllText(Directory.GetFiles(Path.Combine(Work, "WORKGROUP", "PC2")).Single()));
            Assert.True(File.Exists(Path.Combine(Work, "WORKGROUP", "PC2", "notes.txt")));
        }

        [Fact]
        public void SiemensLicenseBorrowing_ClientKeysAndServerLmutilContents_AreCheckedAndCounted()
        {
            var client = Pc("C1");
            client.RegistryKeys.Add(new RegistryKeyValue { Name = "License Borrow", Value = "x" });
            var server = Pc("S1");
            server.RegistryKeys.Add(new RegistryKeyValue { Name = "License Borrow", Value = "" });
            server.Files.Add(new FileInformation { Description = "Get LMUTIL", DecodedContents = { Decoded("FlexLMUTIL", "NX"), Decoded("FlexLMUTIL", "CAD"), Decoded("Other", "X") } });
            server.Files.Add(new FileInformation { Description = "Other", DecodedContents = { Decoded("FlexLMUTIL", "NX") } });
            var plain = Pc("P1");

            // A client counts as borrowing only when a "License Borrow" key has a non-empty value.
            Assert.Equal(new[] { true, false }, new[] { client, server }.Select(c => c.HasSiemensClientLicenseBorrowing()));
            Assert.Equal(new[] { true, false }, new[] { server, plain }.Select(c => c.HasSiemensServerLicenseBorrowing()));
            // Only FlexLMUTIL contents of the "Get LMUTIL" file count, giving 2; the same type
            // under another description is ignored.
            Assert.Equal(new[] { 2, 0 }, new[] { server, plain }.Select(c => c.CountSiemensServerLicenseBorrowed()));
            // The array form sums per computer (2 + 0 + 2 = 4) and returns 0 for a null array.
            Assert.Equal(4, new[] { server, plain, server }.CountSiemensServerLicenseBorrowed());
            Assert.Equal(0, ((Computer[])null).CountSiemensServerLicenseBorrowed());
        }
    }
}
