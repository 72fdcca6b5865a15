/*
 * Checks the Reports queries that turn computers, and for the MSI reports also database
 * MsiDataRecords, into report rows. The tests cover which records each query keeps, how rows are
 * ordered and how fields print. Each test builds small computers with the helpers below, calls a
 * query and joins the row fields into strings, so one assertion checks order and formatting
 * together. Date is fixed so the expected strings can hold it: date fields print as "2024-05-06"
 * and date-time fields as "2024-05-06T07:08:09".
 */
using System;
using System.Linq;
using WELVAVEX.Common.Xml.AuditData;
using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;
using WELVAVEX.Utilities.ScanWin.Data_Store;
using Xunit;

namespace ScanWin.Tests
{
    public class QueryTests : StoreTestBase
    {
        private static readonly DateTime Date = new DateTime(2024, 5, 6, 7, 8, 9);

        private readonly Reports _reports;

        public QueryTests()
        {
            _reports = new Reports();
        }

        /// <summary>
        /// A nested initializer without new sets properties on the File object the record already
        /// holds, so the record must create it. Every file gets the fixed Date as its modified
        /// date.
        /// </summary>
        private static ExeInventoryRecord Exe(string path, string name, string product = null, SoftwareState state = SoftwareState.WasLaunched)
        {
            return new ExeInventoryRecord { ProductName = product, State = state, File = { Path = path, Name = name, ModifiedDate = Date } };
        }

        /// <summary>
        /// Every file is named a.dll, so the MSI reports can only tell these records apart by path
        /// and hash.
        /// </summary>
        private static MsiDataRecord Msi(string installPath, string path, string hash)
        {
            return new MsiDataRecord { InstallPath = installPath, File = { Path = path, Name = "a.dll", Sha256Hash = hash, ModifiedDate = Date, ModifiedBy = "m" } };
        }

        /// <summary>
        /// The computer's InstallPath is what decides, in the upload and diff reports, whether its
        /// files are skipped as sitting in a Windows folder.
        /// </summary>
        private static Computer MsiPc(string name, string installPath, params MsiDataRecord[] files)
        {
            var computer = Pc(name);
            computer.PdmName = name;
            computer.InstallPath = installPath;
            computer.MsiFiles.AddRange(files);
            return computer;
        }

        [Fact]
        public void GetAntiVirusReportStats_Products_OrderedByDiscoveryNameAndFormatted()
        {
            var b = Pc("B");
            b.AntiVirusProducts.Add(new AntiVirusProduct { ProductName = "Defender", Enabled = true, AgentState = AntiVirusAgentState.Enabled, ScanDate = Date, IsActivated = false });
            var a = Pc("A");
            a.AntiVirusProducts.Add(new AntiVirusProduct { ProductName = "Sophos" });

            var rows = _reports.GetAntiVirusReportStats(new[] { b, a });

            // Rows follow discovery name, so A comes before B though passed second. For Sophos,
            // with nothing set, the agent state prints Unknown and enabled prints false, while
            // activation and scan date stay blank. B's explicit false does print, and Scan_Date
            // keeps only the date.
            Assert.Equal(new[] { "A:Sophos:Unknown:false::", "B:Defender:Enabled:true:false:2024-05-06" }, rows.Select(r => $"{r.PC_Name}:{r.Product_Name}:{r.Agent_State}:{r.Is_Enabled}:{r.Is_Activated}:{r.Scan_Date}"));
        }

        [Fact]
        public void HardwareQueries_SeenComputers_AreListedWithTheirSystem()
        {
            var b = Pc("B");
            b.Hardware.OperatingSystem = "Windows Server 2019";
            b.Hardware.OsArchitecture = "64-bit";
            var a = Pc("A");
            a.Hardware.OperatingSystem = "Windows 11";
            a.Hardware.User = "bob";
            var unseen = Pc("C");
            // With no LastSeenDate, C is left out of all three reports.
            unseen.Hardware.LastSeenDate = null;
            var computers = new[] { b, unseen, a };

            // The summary and OS reports sort by name, while the hardware report keeps input order
            // (B before A). Is_Server is True only for B, whose OS name is a server one.
            Assert.Equal(new[] { "A:Windows 11::False:bob", "B:Windows Server 2019:64-bit:True:" }, _reports.GetHardwareSummaryReport(computers).Select(r => $"{r.PC_Name}:{r.OS_Name}:{r.OS_Architecture}:{r.Is_Server}:{r.Logged_On_User}"));
            Assert.Equal(new[] { "B:64-bit", "A:" }, _reports.GetHardwareReport(computers).Select(r => $"{r.PC_Name}:{r.Architecture}"));
            Assert.Equal(new[] { "A:bob", "B:" }, _reports.GetOsReport(computers).Select(r => $"{r.PC_Name}:{r.Last_Logged_on_User}"));
        }

        [Fact]
        public void GetMsiDiffReport_DifferentHashes_ArePairedByPathThenByNameThenWithDatabase()
        {
            var computers = new[]
            {
                MsiPc("PA", @"C:\Apps", Msi("P", @"%ProgramFiles%\X", "H1")),
                MsiPc("PB", @"C:\Apps", Msi("P", @"%ProgramFiles%\X", "H2")),
                MsiPc("PC", @"C:\Apps", Msi("Q", @"%ProgramFiles%\Y", "H4")),
                MsiPc("PW", @"C:\Windows\Installer", Msi("P", @"%ProgramFiles%\X", "H3"))
            };

            var rows = _reports.GetMsiDiffReport(new[] { Msi("P", @"%ProgramFiles%\X", "H9") }, computers);

            // PW's files are skipped because its InstallPath is the Windows Installer folder.
            // Pairs come in three groups. First, each computer against the database record at the
            // same path (PA, PB), where the database side is named UDM. Next, files at different
            // paths paired on the shared name (PA and PB with PC, both ways). Last, files at the
            // same path with different hashes (PA and PB).
            Assert.Equal(new[] { "PA>UDM", "PB>UDM", "PA>PC", "PB>PC", "PC>PA", "PC>PB", "PA>PB", "PB>PA" }, rows.Select(r => $"{r.Basic_PC_Name}>{r.Analytic_PC_Name}"));
        }

        [Fact]
        public void GetMsiReport_DatabaseRecords_AddedUnlessMatchedOrAdobe()
        {
            var computers = new[] { MsiPc("PA", @"C:\Apps", Msi("P", "p1", "H1")), MsiPc("PB", @"C:\Apps", Msi("P", "p2", "H2")) };
            var database = new[] { Msi("P", "p1", "H1"), Msi("P", "p3", "H3"), Msi("P", @"%LocalAppDataFolder%\Adobe\x", "H3") };

            var rows = _reports.GetMsiReport(database, computers);

            // The computers' rows come first. The database adds only p3: p1 with H1 already
            // appears on PA, and the record under %LocalAppDataFolder%\Adobe is dropped.
            Assert.Equal(new[] { "PA:p1", "PB:p2", "UDM:p3" }, rows.Select(r => $"{r.Basic_PC_Name}:{r.Basic_File_Path}"));
        }

        [Theory]
        [InlineData(@"C:\Program Files\X", false, 1)]
        [InlineData(@"C:\Windows\Installer", false, 0)]
        [InlineData(@"%FontsFolder%\x", false, 0)]
        [InlineData("%System64Folder%", false, 0)]
        [InlineData(@"C:\Program Files\X", true, 0)]
        public void MsiUploadAndSystemReports_WindowsFoldersAndWatermarkedComputers_AreSkipped(string installPath, bool watermarked, int rows)
        {
            var computer = MsiPc("PA", installPath, Msi("P", "p1", "H1"));
            computer.IsWaterMarked = watermarked;
            var computers = new[] { computer };

            // Only a Program Files install path on an unwatermarked computer gives an upload row;
            // the Windows Installer, %FontsFolder% and %System64Folder% paths give none. The
            // system report returns its one row in every case.
            Assert.Equal(rows, _reports.GetMsiUploadReport(computers).Count());
            Assert.Single(_reports.GetMsiSystemReport(new[] { Msi("P", "p1", "H1") }, computers));
        }

        [Fact]
        public void GetMsiStatsReport_UnwatermarkedInstalls_OrderedByProductWithFirstVersionSet()
        {
            var b = Pc("B");
            // Zeta sets both versions and shows 2, so InstalledVersion wins over
            // InstalledMsiVersion; Alpha and Beta show the one version each has. The watermarked
            // Hidden is left out. Rows sort by product name across computers, and Scan_Date comes
            // from the install's LastSuccessfulScan as a date.
            b.MsiInstalls.Add(new MsiInstall { Name = "Zeta", InstalledVersion = "2", InstalledMsiVersion = "9" });
            b.MsiInstalls.Add(new MsiInstall { Name = "Alpha", UpdateVersion = "U1" });
            b.MsiInstalls.Add(new MsiInstall { Name = "Hidden", InstalledVersion = "1", IsWaterMarked = true });
            var a = Pc("A");
            a.MsiInstalls.Add(new MsiInstall { Name = "Beta", InstalledMsiVersion = "3", IsX64 = true, LastSuccessfulScan = Date });

            var rows = _reports.GetMsiStatsReport(new MsiDataRecord[0], new[] { b, a });

            Assert.Equal(new[] { "B:Alpha:U1:false:", "A:Beta:3:true:2024-05-06", "B:Zeta:2:false:" }, rows.Select(r => $"{r.PC_Name}:{r.Product_Name}:{r.Version}:{r.Found_X64}:{r.Scan_Date}"));
        }

        [Fact]
        public void GetMsiGeneralizedHardwareProductReport_AdobeInstallsOfUnwatermarkedComputers()
        {
            var c = Pc("C");
            c.MsiInstalls.Add(new MsiInstall { Vendor = "adobe", Name = "Reader", SerialNumber = "S1" });
            var b = Pc("B");
            b.IsWaterMarked = true;
            b.MsiInstalls.Add(new MsiInstall { Vendor = "Adobe", Name = "Acrobat" });
            var a = Pc("A");
            a.OsSku = "48";
            a.MsiInstalls.Add(new MsiInstall { Vendor = "Adobe", Name = "Acrobat", InstalledVersion = "11" });
            a.MsiInstalls.Add(new MsiInstall { Vendor = "Other", Name = "Tool" });

            // The vendor matches Adobe ignoring case. B is skipped as watermarked and the Other
            // install is dropped. Rows sort by computer name, an unset version or serial stays
            // blank, and SKU_Number carries the computer's OsSku unchanged.
            var rows = _reports.GetMsiGeneralizedHardwareProductReport(new[] { c, b, a });

            Assert.Equal(new[] { "A:Acrobat:11::48", "C:Reader::S1:" }, rows.Select(r => $"{r.PC_Name}:{r.Product_Name}:{r.Version}:{r.Serial_Number}:{r.SKU_Number}"));
        }

        [Fact]
        public void SoftwareInstallationQueries_InstallsOrderedAndProductsDistinctIgnoringCase()
        {
            var computer = Pc("PC1");
            computer.SoftwareInstalls.Add(new SoftwareInstall { Publisher = "Zed", Product = "B" });
            computer.SoftwareInstalls.Add(new SoftwareInstall { Publisher = "Acme", Product = "Y", Source = SoftwareInstallSource.WindowsInstaller, Exists = true, InstallDate = Date });
            computer.SoftwareInstalls.Add(new SoftwareInstall { Publisher = "ACME", Product = "y" });

            // The install report keeps all three rows, with Zed last. The product report collapses
            // Acme/Y and ACME/y into one row, since publisher and product compare ignoring case,
            // leaving two.
            var installs = _reports.GetSoftwareInstallationReport(new[] { computer }).ToList();
            var products = _reports.GetInstalledProductReport(new[] { computer }).Select(r => $"{r.Publisher}:{r.Source}").ToList();

            Assert.Equal(new[] { "Zed", "Zed:Unknown" }, new[] { installs[2].Publisher, products[1] });
            Assert.Equal(new[] { 3, 2 }, new[] { installs.Count, products.Count });
            var acme = installs.Single(r => r.Publisher == "Acme");
            // WindowsInstaller prints as "Windows Installer" and an unset source as Unknown.
            // Exists and Is_Heuristic print lowercase while Is_Vendor_Application prints False,
            // and the installation date keeps only the date.
            Assert.Equal("PC1:CORP:Windows Installer:2024-05-06:true:false:False", $"{acme.PC_Name}:{acme.Domain}:{acme.Source}:{acme.Installation_Date}:{acme.Exists}:{acme.Is_Heuristic}:{acme.Is_Vendor_Application}");
        }

        [Fact]
        public void GetSoftwareUsageReport_SkipsInstallersAndFlagsOpenPrograms()
        {
            var computer = Pc("PC1");
            computer.SoftwareUsages.AddRange(new[] { Exe("p", "acad.exe"), Exe("p", "setup.exe"), Exe("p", "instmsia.exe"), Exe("p", "revit.exe", state: SoftwareState.WasVirtuallyInstalled) });

            var rows = _reports.GetSoftwareUsageReport(new[] { computer });

            // setup.exe and instmsia.exe are dropped. The row whose state is WasVirtuallyInstalled
            // is the one shown as open, and the date comes from the file's modified date.
            Assert.Equal(new[] { "PC1:acad.exe:False:2024-05-06", "PC1:revit.exe:True:2024-05-06" }, rows.Select(r => $"{r.PC_Name}:{r.File_Name}:{r.Is_Open}:{r.Last_Modified_Date}"));
        }

        [Fact]
        public void GetSpecificItem_NamedAdobeAndPatchFiles_AreReturned()
        {
            var computer = Pc("PC1");
            computer.MdmId = "M1";
            computer.ExeInventory.AddRange(new[] { Exe("p", "acrord32.exe", "Reader"), Exe("p", "notepad.exe") });

            // notepad.exe gives no row. The one row for acrord32.exe carries the computer's MdmId
            // as its Name together with the whole inventory record.
            var row = Assert.Single(_reports.GetSpecificItem(new[] { computer }));

            Assert.Equal("M1:Reader:acrord32.exe", $"{row.Name}:{row.ExeInventoryRecord.ProductName}:{row.ExeInventoryRecord.File.Name}");
        }

        [Theory]
        [InlineData(@"C:\Acme", "acme.exe", false, true)]
        [InlineData(@"%LocalAppDataFolder%\Microsoft\x", "acme.exe", false, false)]
        [InlineData(@"C:\Acme", "Microsoft.Photos.exe", false, false)]
        [InlineData(@"C:\Adobe", "AcroRd32.exe", false, false)]
        [InlineData(@"%CommonAppDataFolder%\Microsoft\x", "acme.exe", false, false)]
        [InlineData(@"%CommonAppDataFolder%\USOPrivate\x", "acme.exe", false, false)]
        [InlineData(@"C:\Windows\Microsoft.NET\x", "acme.exe", false, false)]
        [InlineData(@"C:\Acme", "acme.exe", true, false)]
        public void GeneralizedHardwareProductReports_PlatformAndVirtualPrograms_AreSkipped(string path, string name, bool virtualInstall, bool kept)
        {
            var computer = Pc("PC1");
            computer.ExeInventory.Add(Exe(path, name, "Acme", virtualInstall ? SoftwareState.WasVirtuallyInstalled : SoftwareState.WasLaunched));
            // A kept program gives one row. The rows marked false are dropped by folder (the
            // Microsoft folders under %LocalAppDataFolder% and %CommonAppDataFolder%, USOPrivate,
            // Windows\Microsoft.NET), by name (Microsoft.Photos.exe, AcroRd32.exe) or by the
            // WasVirtuallyInstalled state. Both queries must give the same rows.
            var expected = kept ? new[] { "PC1:" + path } : new string[0];

            Assert.Equal(expected, _reports.GetGeneralizedHardwareProductReport(new[] { computer }).Select(r => $"{r.Product_Name}:{r.File_Path}"));
            Assert.Equal(expected, _reports.GetGeneralizedHardwareProductInstallReport(new[] { computer }).Select(r => $"{r.Product_Name}:{r.File_Path}"));
        }

        [Fact]
        public void GetSpecialSoftwareReport_SkipsSystemAndScannerPrograms()
        {
            var b = Pc("B");
            b.PdmName = "PDM-B";
            // Every program here but acad.exe is expected to be dropped: schtask.exe,
            // fntcache.exe, SSPx.exe, tstx.exe, smppdriver.exe, ScanWin.exe, and the one under
            // %LocalAppDataFolder%\Microsoft.
            b.ExeInventory.AddRange(new[] { Exe("p", "acad.exe"), Exe("p", "schtask.exe"), Exe("p", "fntcache.exe"), Exe("p", "SSPx.exe"), Exe("p", "tstx.exe"), Exe("p", "smppdriver.exe"), Exe("p", "ScanWin.exe"), Exe(@"%LocalAppDataFolder%\Microsoft", "x.exe") });
            var a = Pc("A");
            a.MdmId = "MDM-A";
            a.ExeInventory.Add(Exe("p", "revit.exe"));

            var rows = _reports.GetSpecialSoftwareReport(new[] { b, a });

            // Computer_Name takes PdmName for B and MdmId for A, and A's row comes first.
            Assert.Equal(new[] { "MDM-A:A:revit.exe", "PDM-B:B:acad.exe" }, rows.Select(r => $"{r.Computer_Name}:{r.Discovery_Name}:{r.File_Name}"));
        }

        [Fact]
        public void AutodeskInstallAndSerialQueries_AutodeskRowsPerComputerAndForAll()
        {
            var b = Pc("B");
            // Both "Autodesk, Inc." and "autodesk" count as Autodesk installs, while Acme's Tool
            // is dropped.
            b.SoftwareInstalls.Add(new SoftwareInstall { Publisher = "Autodesk, Inc.", Product = "AutoCAD", InstallDate = Date, ScanDate = Date });
            b.SoftwareInstalls.Add(new SoftwareInstall { Publisher = "Acme", Product = "Tool" });
            b.SerialNumbers.Add(new SerialNumberInfo { Publisher = "AUTODESK", Description = "z", Product = "Maya", ProductCode = "PC1", BundleCode = "pc1" });
            b.SerialNumbers.Add(new SerialNumberInfo { Publisher = "Autodesk", Description = "a", Product = "Revit", ProductCode = "P", BundleCode = "B" });
            b.SerialNumbers.Add(new SerialNumberInfo { Publisher = "Autodesk Inc", Product = "Other" });
            var a = Pc("A");
            a.SoftwareInstalls.Add(new SoftwareInstall { Publisher = "autodesk", Product = "Revit" });
            var computers = new[] { b, a };

            // Installed rows sort by computer. Installation_Date keeps only the date while
            // Query_Date keeps the time too, and both stay blank when unset.
            Assert.Equal(new[] { "A:MSI:Revit::", "B:MSI:AutoCAD:2024-05-06:2024-05-06T07:08:09" }, _reports.GetSoftwareInstalledReport(computers).Select(r => $"{r.PC_Name}:{r.Source}:{r.Autodesk_Products}:{r.Installation_Date}:{r.Query_Date}"));
            // Serial rows for B are ordered by Description, a before z, and the "Autodesk Inc"
            // entry gives none. Maya's bundle code, which equals its product code but for case,
            // prints blank, while Revit's differing code is shown.
            Assert.Equal(new[] { "B:Serial:Revit:B", "B:Serial:Maya:" }, _reports.GetSoftwareSerialReport(computers).Select(r => $"{r.PC_Name}:{r.Source}:{r.Autodesk_Products}:{r.Bundle_Code}"));
            // The overloads for a single computer give the same rows as the list form does for
            // that computer.
            Assert.Equal(new[] { "AutoCAD" }, _reports.GetSoftwareInstalledReport(b).Select(r => r.Autodesk_Products));
            Assert.Equal(new[] { "Revit", "Maya" }, _reports.GetSoftwareSerialReport(b).Select(r => r.Autodesk_Products));
        }

        [Fact]
        public void GetSoftwareLogReport_ExecutionsOrderedByPublisher()
        {
            var b = Pc("B");
            b.ExeLogs.Add(new ExeLogRecord { Publisher = "Zed", ExecutionDate = Date, File = { Length = 7 } });
            b.ExeLogs.Add(new ExeLogRecord { Publisher = "Acme" });
            var a = Pc("A");
            a.ExeLogs.Add(new ExeLogRecord { Publisher = "Mid" });

            // Across computers the rows sort by publisher, not by computer.
            Assert.Equal(new[] { "B:Acme", "A:Mid", "B:Zed" }, _reports.GetSoftwareLogReport(new[] { b, a }).Select(r => $"{r.PC_Name}:{r.Publisher}"));
            // For one computer an unset execution date prints blank and an unset length 0, while a
            // set Date keeps its time.
            Assert.Equal(new[] { "Acme::0", "Zed:2024-05-06T07:08:09:7" }, _reports.GetSoftwareLogReport(b).Select(r => $"{r.Publisher}:{r.Date}:{r.Length}"));
        }

        [Fact]
        public void InventoryQueries_NamedExecutablesAndNonProfileFolders_OrderedByComputer()
        {
            var b = Pc("B");
            b.ExeInventory.AddRange(new[] { Exe("p", "a.exe", "A"), Exe("p", "", "X"), Exe("p", "b.exe") });
            b.FolderInventory.AddRange(new[] { Exe(@"C:\Program Files\Acme", "Acme"), Exe(@"C:\Users\bob\AppData", "x"), Exe(@"%AppData%\y", "y") });
            var a = Pc("A");
            a.ExeInventory.Add(Exe("p", "c.exe", "C"));
            a.FolderInventory.Add(Exe(@"D:\Tools", "Tools"));
            var computers = new[] { b, a };

            // The file inventory drops the exe with an empty name and b.exe, which has no product
            // name, then sorts by computer.
            Assert.Equal(new[] { "A:c.exe:C", "B:a.exe:A" }, _reports.GetFileInventoryReport(computers).Select(r => $"{r.PC_Name}:{r.Exe_Name}:{r.Product_Name}"));
            // The folder inventory drops folders under C:\Users and %AppData%, and First_Installed
            // shows the modified date with its time.
            Assert.Equal(new[] { "A:Tools:2024-05-06T07:08:09", "B:Acme:2024-05-06T07:08:09" }, _reports.GetSystemFolderInventoryReport(computers).Select(r => $"{r.PC_Name}:{r.File_Name}:{r.First_Installed}"));
        }
    }
}
